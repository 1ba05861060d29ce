using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Astronomy.Interfaces;

/// <summary>
/// Service interface for calculating observability based on moon avoidance profiles and duration
/// </summary>
public interface IObservabilityCalculationService
{
    /// <summary>
    /// Calculates detailed observability status for all filters (Cameras, Filters, Software , ...)
    /// </summary>
    /// <param name="altitude">Current altitude of the DSO</param>
    /// <param name="azimuth">Current azimuth of the DSO</param>
    /// <param name="moonDistance">Distance to moon in degrees</param>
    /// <param name="localTime">Local time for the calculation</param>
    /// <param name="observatory">Observatory configuration</param>
    /// <param name="astronomicalData">Astronomical data including moon information</param>
    /// <param name="requiredFilters">List of required filters</param>
    /// <param name="filterMoonAvoidanceProfiles">Dictionary of filter moon avoidance profiles</param>
    /// <returns>Detailed observability result</returns>
    ObservabilityResult CalculateDetailedObservabilityForDataPoint(
        double altitude,
        double azimuth,
        double moonDistance,
        double altitudeMoon,
        DateTime localTime,
        ObservatoryDto observatory,
        AstronomicalData astronomicalData,
        List<string> requiredFilters,
        Dictionary<string, UserFilterMoonAvoidanceProfileDto> filterMoonAvoidanceProfiles);
}
