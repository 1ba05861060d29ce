using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Astronomy;

/// <summary>
/// Service for calculating imaging possibilities based on observer data and moon avoidance profiles
/// </summary>
public interface IImagingPossibilitiesService
{
    /// <summary>
    /// Calculate detailed imaging possibilities with enhanced filter-specific information
    /// </summary>
    /// <param name="dso">The DSO to calculate for</param>
    /// <param name="observatory">The observatory location</param>
    /// <param name="startDate">Start date for calculation</param>
    /// <param name="endDate">End date for calculation</param>
    /// <param name="filterAssignments">The filter moon avoidance profiles</param>
    /// <returns>Enhanced daily possibilities with filter breakdowns</returns>
    public Task<List<DailyImagingPossibility>> CalculateImagingPossibilitiesAsync(
        DeepSkyObjectDto dso,
        ObservatoryDto observatory,
        DateTime startDate,
        DateTime endDate,
        Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> filterAssignments,
        List<MoonAvoidanceProfileDto> moonAvoidanceProfiles);

    /// <summary>
    /// Variant keyed by filter name, taking the profile directly rather than a per-user assignment.
    /// </summary>
    Task<List<DailyImagingPossibility>> CalculateImagingPossibilitiesAsync(
        DeepSkyObjectDto dso,
        ObservatoryDto observatory,
        DateTime startDate,
        DateTime endDate,
        Dictionary<string, MoonAvoidanceProfileDto> filterAssignmentsByName);

    /// <summary>
    /// Calculates observable minutes for a DSO within a given observation window
    /// </summary>
    /// <param name="observationStart">Observation start time</param>
    /// <param name="observationEnd">Observation end time</param>
    /// <param name="timeStep">Time resolution for calculation</param>
    /// <param name="moonAvoidanceProfile">The moon avoidance profile for this filter</param>
    /// <param name="stopAtObservableMinutes">Minimum minutes required for early termination</param>
    /// <param name="dso">The DSO to calculate for</param>
    /// <param name="observatory">The observatory location</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Observable minutes</returns>
    public Task<int> CalculateObservableMinutes(
        DateTime observationStart,
        DateTime observationEnd,
        TimeSpan timeStep,
        MoonAvoidanceProfileDto moonAvoidanceProfile,
        int? stopAtObservableMinutes,
        DeepSkyObjectDto dso,
        ObservatoryDto observatory,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Variant taking raw RA and Dec instead of a DSO; the remaining arguments mirror the overload
    /// above, with an optional precision in degrees.
    /// </summary>
    Task<int> CalculateObservableMinutes(
        DateTime observationStart,
        DateTime observationEnd,
        TimeSpan timeStep,
        MoonAvoidanceProfileDto moonAvoidanceProfile,
        int? stopAtObservableMinutes,
        double dsoRA,
        double dsoDEC,
        ObservatoryDto observatory,
        CancellationToken cancellationToken = default,
        double? precisionDegrees = null);
}
