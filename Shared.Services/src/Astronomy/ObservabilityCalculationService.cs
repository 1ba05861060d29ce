using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;

namespace Shared.Services.Astronomy;

/// <summary>
/// Service for calculating detailed observability information including filter-specific moon avoidance
/// </summary>
public class ObservabilityCalculationService : IObservabilityCalculationService
{
    private readonly IAstronomyService _astronomyService;

    public ObservabilityCalculationService(IAstronomyService astronomyService)
    {
        _astronomyService = astronomyService;
    }

    /// <summary>
    /// Calculates detailed observability for all filters (Cameras, Filters, Software , ...)
    /// </summary>
    public ObservabilityResult CalculateDetailedObservabilityForDataPoint(
        double altitude,
        double azimuth,
        double moonDistance,
        double altitudeMoon,
        DateTime localTime,
        ObservatoryDto observatory,
        AstronomicalData astronomicalData,
        List<string> requiredFilters,
        Dictionary<string, UserFilterMoonAvoidanceProfileDto> filterMoonAvoidanceProfiles)
    {
        var result = new ObservabilityResult();
        
        try
        {
            // Check horizon altitude first
            var horizonAltitude = observatory.GetHorizonAltitudeForAzimuth(azimuth);
            // A target exactly at the horizon altitude counts as below it.
            result.IsAboveHorizon = altitude > horizonAltitude;
            
            if (!result.IsAboveHorizon)
            {
                result.IsOverallObservable = false;
                // Below the horizon both filter lists stay empty.
                return result;
            }
         
            // If no moon avoidance profiles, all filters are observable
        
            if (filterMoonAvoidanceProfiles == null || !filterMoonAvoidanceProfiles.Any())
            {
                // With no profiles the fixed seven-filter list is returned regardless of
                // requiredFilters.
                result.ObservableFilters.AddRange(new[] { "L", "R", "G", "B", "Ha", "OIII", "SII" });
                result.IsOverallObservable = true;
                return result;
            }

            // Calculate observability for each filter
            var moonIlluminatedFraction = astronomicalData?.MoonIlluminatedFraction ?? 0;
                
            // A filter with no profile entry, or whose profile is null, is always observable.
            foreach (var filter in requiredFilters)
            {
                filterMoonAvoidanceProfiles.TryGetValue(filter, out var profileAssignment);
                var moonAvoidanceProfile = profileAssignment?.MoonAvoidanceProfile;
                
                if (moonAvoidanceProfile == null)
                {
                    result.ObservableFilters.Add(filter);
                    continue;
                }

                // A moon at or below the profile's minimum altitude never blocks that filter.
                if (altitudeMoon <= moonAvoidanceProfile.MinMoonAltitudeDegrees)
                {
                    result.ObservableFilters.Add(filter);
                    continue;
                }

                // Calculate required distance for this filter's moon avoidance profile
                var requiredDistance = moonAvoidanceProfile.CalculateAvoidanceDistance(moonIlluminatedFraction);
                
                // Check if this filter meets moon avoidance requirements
                if (moonDistance < requiredDistance)
                {
                    result.BlockedFilters.Add(filter);
                    continue;
                }
                result.ObservableFilters.Add(filter);
            }

            // Overall observability is true if at least one filter is observable
            result.IsOverallObservable = result.ObservableFilters.Count > 0;
        }
        catch (Exception)
        {

            // error handled by return of no visibility possible
            result.IsOverallObservable = false;
        }

        return result;
    }

    /// <summary>
    /// Determines whether a DSO is observable at the given time
    /// </summary>
    private async Task<bool> IsObservableAtTimeAsync(
        DeepSkyObjectDto deepSkyObject,
        ObservatoryDto observatory,
        DateTime time,
        List<string> requiredFilters,
        CancellationToken cancellationToken)
    {
        return await Task.FromResult(true);
    }
}
