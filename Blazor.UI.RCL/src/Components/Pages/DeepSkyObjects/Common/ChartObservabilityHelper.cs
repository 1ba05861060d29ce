using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

/// <summary>
/// Shared helper class for chart observability calculations and color functions
/// </summary>
public static class ChartObservabilityHelper
{
    /// <summary>
    /// Calculates detailed observability information for a specific time.
    /// </summary>
    /// <param name="altitude">The object's altitude in degrees.</param>
    /// <param name="azimuth">The object's azimuth in degrees.</param>
    /// <param name="moonDistance">The angular distance between the object and the moon in degrees.</param>
    /// <param name="moonAltitude">The moon's altitude in degrees.</param>
    /// <param name="moonIlluminationFraction">The moon's illumination fraction (0.0 to 1.0).</param>
    /// <param name="localTime">The local time for the calculation.</param>
    /// <param name="observatory">The observatory settings.</param>
    /// <param name="astronomicalData">The astronomical data for twilight calculations (optional).</param>
    /// <param name="filterMoonAvoidanceProfiles">Dictionary mapping filters to their moon avoidance profiles (optional).</param>
    /// <returns>Detailed observability information.</returns>
    public static ObservabilityResult CalculateDetailedObservability( double altitude,
                                                                      double azimuth,
                                                                      double moonDistance,
                                                                      double moonAltitude,
                                                                      double moonIlluminationFraction,
                                                                      DateTime localTime,
                                                                      ObservatoryDto observatory,
                                                                      AstronomicalData astronomicalData,
                                                                      Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? filterMoonAvoidanceProfiles )
    {
        Dictionary<string, MoonAvoidanceProfileDto>? typedFilterMoonAvoidanceProfiles = null;
        if(filterMoonAvoidanceProfiles != null)
        {
            // Enum keys become their names, compared ignoring case. A null profile value stays
            // null and is later handled by the unmapped-filter rule.
            typedFilterMoonAvoidanceProfiles   = filterMoonAvoidanceProfiles.ToDictionary( kvp => kvp.Key.ToString(),
                                                                                           kvp => kvp.Value?.MoonAvoidanceProfile,
                                                                                           StringComparer.OrdinalIgnoreCase );
        }

        // This overload always keeps the legacy rule, so filters without a profile count as
        // observable.
        return CalculateDetailedObservability( altitude,
                                               azimuth,
                                               moonDistance,
                                               moonAltitude,
                                               moonIlluminationFraction,
                                               localTime,
                                               observatory,
                                               astronomicalData,
                                               typedFilterMoonAvoidanceProfiles,
                                               excludeUnmappedFilters: false );
    }

    /// <summary>
    /// Calculates detailed observability information for a specific time.
    /// </summary>
    /// <param name="altitude">The object's altitude in degrees.</param>
    /// <param name="azimuth">The object's azimuth in degrees.</param>
    /// <param name="moonDistance">The angular distance between the object and the moon in degrees.</param>
    /// <param name="moonAltitude">The moon's altitude in degrees.</param>
    /// <param name="moonIlluminationFraction">The moon's illumination fraction (0.0 to 1.0).</param>
    /// <param name="localTime">The local time for the calculation.</param>
    /// <param name="observatory">The observatory settings.</param>
    /// <param name="astronomicalData">The astronomical data for twilight calculations (optional).</param>
    /// <param name="filterMoonAvoidanceProfiles">Dictionary mapping filter names to their moon avoidance profiles (optional)</param>
    /// <param name="excludeUnmappedFilters">If true, filters without a profile are blocked; otherwise legacy all/default behavior applies.</param>
    /// <returns>Detailed observability information.</returns>
    public static ObservabilityResult CalculateDetailedObservability( double altitude,
                                                                      double azimuth,
                                                                      double moonDistance,
                                                                      double moonAltitude,
                                                                      double moonIlluminationFraction,
                                                                      DateTime localTime,
                                                                      ObservatoryDto observatory,
                                                                      AstronomicalData astronomicalData,
                                                                      Dictionary<string, MoonAvoidanceProfileDto>? filterMoonAvoidanceProfiles,
                                                                      bool excludeUnmappedFilters )
    {
        // Every flag starts false. Without twilight data IsWithinAstronomicalTwilight stays false,
        // and nothing can be observable.
        var result = new ObservabilityResult();

        // Basic observability checks
        double horizonAltitude = observatory.GetHorizonAltitudeForAzimuth( azimuth );
        // This is a strict comparison: an altitude exactly at the horizon counts as below it.
        result.IsAboveHorizon = altitude > horizonAltitude;

        // Check astronomical twilight
        if(astronomicalData is not null)
        {
            if(astronomicalData.AstronomicalBegin.HasValue && astronomicalData is not null &&
               astronomicalData.AstronomicalEnd.HasValue)
            {
                try
                {
                    System.TimeZoneInfo.FindSystemTimeZoneById(observatory.Timezone ?? "UTC");
                }
                catch
                {
                    var _ = TimeZoneInfo.Utc;
                }

                var observatoryTwilightStart = observatory.ConvertUtcToObservatoryTime(astronomicalData.AstronomicalBegin.Value);
                var observatoryTwilightEnd = observatory.ConvertUtcToObservatoryTime(astronomicalData.AstronomicalEnd.Value);

                // An end time of day earlier than the start means the dark window crosses
                // midnight, so either side of midnight counts. For example, start 21:30 and end
                // 04:15 match both 23:00 and 03:00. Only times of day are compared and the date of
                // localTime is ignored.
                if(observatoryTwilightEnd.TimeOfDay < observatoryTwilightStart.TimeOfDay)
                {
                    result.IsWithinAstronomicalTwilight = localTime.TimeOfDay >= observatoryTwilightStart.TimeOfDay ||
                                                          localTime.TimeOfDay <= observatoryTwilightEnd.TimeOfDay;
                }
                else
                {
                    // When the window does not cross midnight, both ends are inclusive.
                    result.IsWithinAstronomicalTwilight = localTime.TimeOfDay >= observatoryTwilightStart.TimeOfDay &&
                                                          localTime.TimeOfDay <= observatoryTwilightEnd.TimeOfDay;
                }
            }
        }

        // Calculate observable and blocked filters if moon avoidance profiles are provided
        if(filterMoonAvoidanceProfiles != null && filterMoonAvoidanceProfiles.Any())
        {
            foreach(KeyValuePair<string, MoonAvoidanceProfileDto?> filterEntry in filterMoonAvoidanceProfiles)
            {
                string filterName = filterEntry.Key;

                // Check horizon and twilight constraints first
                bool otherConstraintsMet = result.IsAboveHorizon && result.IsWithinAstronomicalTwilight;

                if(!otherConstraintsMet)
                {
                    result.BlockedFilters.Add(filterName);
                    continue;
                }

                MoonAvoidanceProfileDto? moonProfile = filterEntry.Value;

                // Handle filter with null moon avoidance profile
                if(moonProfile is null)
                {
                    // With exclusion on, a filter with no profile is blocked even in full darkness
                    // above the horizon.
                    if(excludeUnmappedFilters)
                    {
                        result.BlockedFilters.Add(filterName);
                    }
                    else
                    {
                        // Backward-compatible behavior: filters without profile default to observable.
                        result.ObservableFilters.Add(filterName);
                    }

                    continue;
                }

                // Check moon avoidance constraints for this filter
                bool moonAltitudeOk = moonAltitude < moonProfile.MinMoonAltitudeDegrees;
                // The required separation depends on the moon's illumination, so each filter can
                // need a different distance on the same night.
                double avoidanceDistance = moonProfile.CalculateAvoidanceDistance(moonIlluminationFraction);
                // The boundary is inclusive: a distance equal to the avoidance distance passes.
                bool moonDistanceOk = moonDistance >= avoidanceDistance;

                // Filter is observable if either moon constraint is met
                bool filterObservable = moonAltitudeOk || moonDistanceOk;

                if(filterObservable)
                {
                    result.ObservableFilters.Add(filterName);
                }
                else
                {
                    result.BlockedFilters.Add(filterName);
                }
            }
        }
        else
        {
            // Fallback: if no filter profiles available, use legacy behavior
            if(result.IsAboveHorizon && result.IsWithinAstronomicalTwilight)
            {
                // An empty dictionary is treated like null. The single "All" entry then stands in
                // for every filter.
                result.ObservableFilters.Add("All");
            }
        }

        // At least one observable filter is required, so a target whose filters are all blocked by
        // the moon is not observable.
        result.IsOverallObservable = result.IsAboveHorizon && result.IsWithinAstronomicalTwilight && result.ObservableFilters.Any();

        return result;
    }

    /// <summary>
    /// Get color based on filter availability - Green=all, Red=none, Yellow=some, with shading patterns
    /// </summary>
    public static string GetFilterBasedColor( ObservabilityResult result, DateTime time, bool useColorVariation = false )
    {
        // Horizon and darkness failures take precedence over every filter-based colour.
        if(!result.IsAboveHorizon || !result.IsWithinAstronomicalTwilight)
        {
            // Grey for not observable due to twilight/horizon - never affect others
            return ApplyVariation( "#6b7280", time, useColorVariation );
        }

        List<string> observableFilters = result.ObservableFilters;
        int totalFilters = observableFilters.Count + result.BlockedFilters.Count;

        // A result with no filter entries at all gets green only if it is marked observable.
        // Otherwise it falls through to red.
        if(totalFilters == 0 && result.IsOverallObservable)
        {
            return ApplyVariation( "#22c55e", time, useColorVariation ); // Bright green - observable without filter profiles
        }

        if(!observableFilters.Any())
        {
            return ApplyVariation( "#ef4444", time, useColorVariation ); // Bright red - no filters observable
        }

        // The "All" placeholder alone lands here, since one observable out of one total counts as
        // complete.
        if(observableFilters.Count == totalFilters)
        {
            return ApplyVariation( "#00ff00", time, useColorVariation ); // Pure green - all filters observable
        }

        // Special cases for narrowband filters
        var narrowbandFilters = new[] { "Ha", "Sii", "Oiii" };
        // Matching is exact and case-sensitive against the filter names held in the lists.
        int observableNarrowbandCount = observableFilters.Where( f => narrowbandFilters.Contains( f ) ).ToList().Count();

        // This check runs before the count checks, so two observable narrowband filters give
        // yellow whatever the total.
        if(observableNarrowbandCount >= 2) // At least 2 out of 3 narrowband filters
        {
            return ApplyVariation( "#ffff00", time, useColorVariation ); // Yellow
        }

        if(observableFilters.Count == 1 && observableFilters.Contains( "Oiii" ))
        {
            return ApplyVariation( "#00aaff", time, useColorVariation ); // Blue for Oiii only
        }

        // Together with the next check, one, two, or four or more observable filters all give
        // yellow-green. Only exactly three, with fewer than two narrowband among them, reach the
        // final red.
        if(observableFilters.Count >= 4) // 4 or more filters
        {
            return ApplyVariation( "#aaff00", time, useColorVariation ); // Yellow-green
        }

        if(observableFilters.Count <= 2) // Very few filters (1-2 filters)
        {
            return ApplyVariation( "#aaff00", time, useColorVariation ); // Yellow-green
        }

        return ApplyVariation( "#ff0000", time, useColorVariation ); // Pure red - some filters observable but incomplete
    }

    /// <summary>
    /// Build twilight striplines for the common twilight/astronomical phases
    /// </summary>
    public static List<TwilightStripline> BuildTwilightStriplines( AstronomicalData? astronomicalData, ObservatoryDto? observatory,
                                                                   DateTime chartStart, DateTime chartEnd )
    {
        var striplines = new List<TwilightStripline>();

        // Define colors for each twilight phase (from lightest to darkest)
        string dayColor = "#585961";       // Day time
        string civilColor = "#303030";     // Civil twilight 
        string nauticalColor = "#101010";  // Nautical twilight
        string astroColor = "#000000";     // Astronomical twilight (darkest)

        // Without data, a single day band covers the whole chart range.
        if(astronomicalData == null || observatory == null)
        {
            // Add default day coloring if no astronomical data
            striplines.Add( new TwilightStripline
            {
                Start = chartStart,
                End = chartEnd,
                Color = dayColor
            } );
            return striplines;
        }

        // Check that all twilight times are available
        if( !astronomicalData.CivilBegin.HasValue || !astronomicalData.CivilEnd.HasValue ||
            !astronomicalData.NauticalBegin.HasValue || !astronomicalData.NauticalEnd.HasValue ||
            !astronomicalData.AstronomicalBegin.HasValue || !astronomicalData.AstronomicalEnd.HasValue )
        {
            // Add default day coloring if missing twilight data
            striplines.Add( new TwilightStripline
            {
                Start = chartStart,
                End = chartEnd,
                Color = dayColor
            } );
            return striplines;
        }

        // Convert all twilight times to observatory time
        var civilBegin = observatory.ConvertUtcToObservatoryTime( astronomicalData.CivilBegin.Value );
        var civilEnd = observatory.ConvertUtcToObservatoryTime( astronomicalData.CivilEnd.Value );
        var nauticalBegin = observatory.ConvertUtcToObservatoryTime( astronomicalData.NauticalBegin.Value );
        var nauticalEnd = observatory.ConvertUtcToObservatoryTime( astronomicalData.NauticalEnd.Value );
        var astronomicalBegin = observatory.ConvertUtcToObservatoryTime( astronomicalData.AstronomicalBegin.Value );
        var astronomicalEnd = observatory.ConvertUtcToObservatoryTime( astronomicalData.AstronomicalEnd.Value );

        // Handle cross-midnight scenarios - ensure proper chronological ordering
        if(civilEnd < civilBegin)
            civilEnd = civilEnd.AddDays( 1 );
        if(nauticalEnd < nauticalBegin)
            nauticalEnd = nauticalEnd.AddDays( 1 );
        if(astronomicalEnd < astronomicalBegin)
            astronomicalEnd = astronomicalEnd.AddDays( 1 );

        // Create striplines for each twilight phase
        // Day time (chart start to civil twilight)
        if(civilBegin > chartStart)
        {
            striplines.Add( new TwilightStripline
            {
                Start = chartStart,
                End = civilBegin,
                Color = dayColor
            } );
        }

        // Civil twilight
        if(nauticalBegin > civilBegin)
        {
            striplines.Add( new TwilightStripline
            {
                Start = civilBegin,
                End = nauticalBegin,
                Color = civilColor
            } );
        }

        // Nautical twilight
        if(astronomicalBegin > nauticalBegin)
        {
            striplines.Add( new TwilightStripline
            {
                Start = nauticalBegin,
                End = astronomicalBegin,
                Color = nauticalColor
            } );
        }

        // Astronomical twilight (darkest)
        if(astronomicalEnd > astronomicalBegin)
        {
            // The darkest band runs from the start to the end of astronomical darkness, after any
            // next-day shift.
            striplines.Add( new TwilightStripline
            {
                Start = astronomicalBegin,
                End = astronomicalEnd,
                Color = astroColor
            } );
        }

        // Nautical twilight (end)
        if(nauticalEnd > astronomicalEnd)
        {
            striplines.Add( new TwilightStripline
            {
                Start = astronomicalEnd,
                End = nauticalEnd,
                Color = nauticalColor
            } );
        }

        // Civil twilight (end)
        if(civilEnd > nauticalEnd)
        {
            striplines.Add( new TwilightStripline
            {
                Start = nauticalEnd,
                End = civilEnd,
                Color = civilColor
            } );
        }

        // Day time (rest of the day)
        if(chartEnd > civilEnd)
        {
            striplines.Add( new TwilightStripline
            {
                Start = civilEnd,
                End = chartEnd,
                Color = dayColor
            } );
        }

        return striplines;
    }


    #region Private Methods

    /// <summary>
    /// The base colour must be in the form "#RRGGBB". The output is uppercase hex. For example,
    /// "#22c55e" at minute 7 gives variation 1 and returns "#21C55E".
    /// </summary>
    private static string ApplyVariation( string baseColor, DateTime time, bool useVariation )
    {
        if(!useVariation)
            return baseColor;

        // Create 3 color variations based on the minute
        int variation = time.Minute % 3;

        // Parse the base color
        int r = Convert.ToInt32( baseColor.Substring( 1, 2 ), 16 );
        int g = Convert.ToInt32( baseColor.Substring( 3, 2 ), 16 );
        int b = Convert.ToInt32( baseColor.Substring( 5, 2 ), 16 );

        // Apply variation: red -1, blue +1, green 0
        switch(variation)
        {
            case 1: // Red -1
                // The clamp keeps channels in 0–255. For example, red 0 stays 0, so "#00ff00" is
                // unchanged apart from case.
                r = Math.Max( 0, Math.Min( 255, r - 1 ) );
                break;
            case 2: // Blue +1
                // A blue channel already at 255 stays 255.
                b = Math.Max( 0, Math.Min( 255, b + 1 ) );
                break;
                // Case 0: No change (minute % 3 == 0)
        }

        // Return the modified color
        return $"#{r:X2}{g:X2}{b:X2}";
    }
    #endregion

    /// <summary>
    /// Observability calculation result containing observable and blocked filters
    /// </summary>
    public class ObservabilityResult
    {
        public bool IsOverallObservable { get; set; }
        public bool IsAboveHorizon { get; set; }
        public bool IsWithinAstronomicalTwilight { get; set; }
        public List<string> ObservableFilters { get; set; } = new();
        public List<string> BlockedFilters { get; set; } = new();
    }

    /// <summary>
    /// Represents a twilight stripline for chart backgrounds
    /// </summary>
    public class TwilightStripline
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>
        /// The default matches the day colour used for bands.
        /// </summary>
        public string Color { get; set; } = "#585961";
    }

}
