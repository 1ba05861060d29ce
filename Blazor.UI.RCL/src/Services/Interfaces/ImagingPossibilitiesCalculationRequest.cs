using System;
using System.Collections.Generic;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Services.Interfaces
{
    /// <summary>
    /// Represents the request data for calculating imaging possibilities for a Deep Sky Object.
    /// </summary>
    /// <param name="Dso">The Deep Sky Object to calculate imaging possibilities for.</param>
    /// <param name="Observatory">The observatory location used for the calculations.</param>
    /// <param name="StartDate">The start date of the calculation period.</param>
    /// <param name="EndDate">The end date of the calculation period.</param>
    /// <param name="FilterAssignments">User filter to moon avoidance profile assignments keyed by ECameraFilter enum.</param>
    /// <param name="MoonAvoidanceProfiles">Available moon avoidance profiles for moon distance validation.</param>
    /// <param name="NamedFilterAssignments">Dictionary mapping named filter keys to their assigned moon avoidance profiles.</param>
    public sealed record ImagingPossibilitiesCalculationRequest(
        DeepSkyObjectDto Dso,
        ObservatoryDto Observatory,
        DateTime StartDate,
        DateTime EndDate,
        Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> FilterAssignments,
        List<MoonAvoidanceProfileDto> MoonAvoidanceProfiles,
        Dictionary<string, MoonAvoidanceProfileDto>? NamedFilterAssignments = null);
}
