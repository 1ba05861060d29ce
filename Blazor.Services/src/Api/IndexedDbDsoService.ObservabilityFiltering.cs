using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Blazor.Model.SessionData;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using System.Text.Json;
using Blazor.Services.Api.Settings.Interfaces;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <summary>
    /// Applies observability filtering to the query results
    /// This method now properly applies the observability filters based on time window and altitude constraints
    /// </summary>
    private async Task<IQueryable<OfflineDeepSkyObjectQueryWrapper>> ApplyObservabilityFilteringAsync(
        IQueryable<OfflineDeepSkyObjectQueryWrapper> query,
        DeepSkyObjectSearchFilterDto filterDto,
        CancellationToken cancellationToken = default)
    {
        // Materialize the database-filtered results into memory for observability calculation
        var allResults = query.ToList();

        // Use reasonable parallelism
        var degreeOfParallelism = GetEffectiveObservabilityParallelism();

        var (startTime, endTime) = GetObservationStartEnd(filterDto);
        var timeStep = TimeSpan.FromMinutes(15);

        var requiredFilters = filterDto.RequiredObservabilityFilters?.ToList() ?? new List<string>();
        // Only the first required filter selects the moon profile; any other required filters do
        // not affect observability. With no filters, a null profile is passed.
        var moonProfile = requiredFilters.Any()
            ? await ResolveMoonAvoidanceProfileForFilterAsync(requiredFilters.First(), cancellationToken)
            : null;

        try
        {
            // Every row of the query is already in memory at this point, so this cost scales with
            // the database-filtered result count. GetResult() blocks a PLINQ worker for each object
            // until the calculation finishes.
            return allResults.AsParallel()
                      .WithDegreeOfParallelism(degreeOfParallelism)
                      .WithCancellation(cancellationToken)
                      .Select(w => new
                      {
                          Wrapper = w,
                          ObservableMinutes = _imagingPossibilitiesService.CalculateObservableMinutes(
                              startTime,
                              endTime,
                              timeStep,
                              moonProfile,
                              null,
                              w.DeepSkyObject.RightAscension,
                              w.DeepSkyObject.Declination,
                              _sessionData.SelectedObservatory,
                              cancellationToken,
                              filterDto.UseFastObservabilitySearch ? 0.5 : null).GetAwaiter().GetResult()
                      })
                      .Where(x =>
                      {
                          // A null minimum counts as 0, so every object passes but still carries
                          // its computed ObservableMinutes.
                          return x.ObservableMinutes >= filterDto.MinObservabilityDurationMinutes.GetValueOrDefault();
                      })
                      .Select(x => new OfflineDeepSkyObjectQueryWrapper
                      {
                          DeepSkyObject = x.Wrapper.DeepSkyObject,
                          Name = x.Wrapper.Name,
                          ExactMatchRank = x.Wrapper.ExactMatchRank,
                          RelevanceScore = x.Wrapper.RelevanceScore,
                          ObservableMinutes = x.ObservableMinutes
                      })
                      .ToList()
                      .AsQueryable();
        }
        catch (OperationCanceledException)
        {
            // Cancellation yields an empty result instead of propagating, so callers cannot tell a
            // cancelled search from one with no matches.
            return Enumerable.Empty<OfflineDeepSkyObjectQueryWrapper>().AsQueryable();
        }
    }

    private async Task<MoonAvoidanceProfileDto?> ResolveMoonAvoidanceProfileForFilterAsync(
        string filterName,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(filterName))
        {
            return null;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // The session assignment for a parsed ECameraFilter wins. The merged lookup is only
        // consulted for names that do not parse or have no session entry.
        if (Enum.TryParse<ECameraFilter>(filterName, ignoreCase: true, out var cameraFilter) &&
            _sessionData.FilterMoonAvoidanceProfiles.TryGetValue(cameraFilter, out var assignmentProfile))
        {
            return assignmentProfile.MoonAvoidanceProfile;
        }

        var lookup = await GetMoonAvoidanceProfilesByFilterNameAsync(cancellationToken);
        return lookup.TryGetValue(filterName, out var profile) ? profile : null;
    }

    private async Task<Dictionary<string, MoonAvoidanceProfileDto>> GetMoonAvoidanceProfilesByFilterNameAsync(
        CancellationToken cancellationToken)
    {
        // The lookup is reused for 5 minutes. This also holds after an API failure, so a
        // session-only lookup stays in effect until the time expires.
        if (_moonAvoidanceProfilesByFilterNameCache != null &&
            DateTime.UtcNow - _lastMoonAvoidanceProfileLookupUtc < TimeSpan.FromMinutes(5))
        {
            return _moonAvoidanceProfilesByFilterNameCache;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Keys are case-insensitive, so "Ha" and "HA" map to the same entry.
        var lookup = new Dictionary<string, MoonAvoidanceProfileDto>(StringComparer.OrdinalIgnoreCase);

        foreach (var sessionAssignment in _sessionData.FilterMoonAvoidanceProfiles)
        {
            if (sessionAssignment.Value.MoonAvoidanceProfile == null)
            {
                continue;
            }

            // Session entries are written first, so API assignments with the same key overwrite
            // them.
            lookup[sessionAssignment.Key.ToString()] = sessionAssignment.Value.MoonAvoidanceProfile;
        }

        try
        {
            var assignments = await _moonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
            foreach (var assignment in assignments)
            {
                if (assignment.MoonAvoidanceProfile == null)
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(assignment.FilterName))
                {
                    lookup[assignment.FilterName] = assignment.MoonAvoidanceProfile;
                }

                if (assignment.StandardFilter.HasValue)
                {
                    // When FilterName and StandardFilter name the same key, the StandardFilter
                    // entry is written last and wins.
                    lookup[assignment.StandardFilter.Value.ToString()] = assignment.MoonAvoidanceProfile;
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the search proceeds with session assignments
            // only.
            _logger.LogWarning(ex, "Failed to load moon avoidance filter assignments v2 for offline DSO observability search");
        }

        _moonAvoidanceProfilesByFilterNameCache = lookup;
        _lastMoonAvoidanceProfileLookupUtc = DateTime.UtcNow;
        return lookup;
    }

    /// <summary>
    /// Calculate declination-dependent RA/DEC filter ranges for the selected observatory
    /// This creates precise RA ranges for each DEC band based on hour angle calculations for actual visibility
    /// </summary>
    private List<DeclinationDependentRADecRange> CalculateDeclinationDependentRADecRanges(DeepSkyObjectSearchFilterDto filterDto)
    {
        var ranges = new List<DeclinationDependentRADecRange>();
        var observatory = _sessionData.SelectedObservatory;

        var (observationStart, observationEnd) = GetObservationStartEnd(filterDto);

        try
        {
            var minAltitude = observatory.GetEffectiveMinimumAltitude();
            // This gives the declination limits that can reach minAltitude at transit. For
            // example, latitude 50 and minimum altitude 20 give maxDec min(120, 90) = 90 and
            // minDec max(-20, -90) = -20.
            var maxDec = Math.Min(observatory.Latitude + (90.0 - minAltitude), 90.0);
            var minDec = Math.Max(observatory.Latitude - (90.0 - minAltitude), -90.0);

            // Calculate LST range for the observation period
            var startLST = CalculateLocalSiderealTime(observationStart);
            var endLST = CalculateLocalSiderealTime(observationEnd);

            // Create declination-dependent ranges based on actual hour angle calculations
            var exactRanges = CalculateExactObservableRegions(filterDto, observationStart, observationEnd, minDec, maxDec, startLST, endLST);
            ranges.AddRange(exactRanges);

            Console.WriteLine($"Generated {ranges.Count} declination-dependent RA/DEC ranges for observatory at {observatory.Latitude:F1}°N");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error calculating declination-dependent ranges: " + ex.Message);
        }

        return ranges;
    }

    /// <summary>
    /// Calculate precise RA ranges for each declination band based on hour angle calculations
    /// This creates the exact observable regions by computing when each DEC band is visible
    /// </summary>
    private List<DeclinationDependentRADecRange> CalculateExactObservableRegions(DeepSkyObjectSearchFilterDto filterDto, 
        DateTime observationStart, DateTime observationEnd, double minDec, double maxDec, 
        double startLST, double endLST)
    {
        try
        {
            var ranges = new List<DeclinationDependentRADecRange>();

            // Get EXACT selection criteria from the filter
            var requiredHours = filterDto.MinObservabilityDurationMinutes / 60.0; // Convert min duration to hours
            
            // STRICT: Each DSO must be observable for AT LEAST the requested observatory hours

            // Create ranges with higher precision for better results
            var decStep = 5.0; // Smaller steps = more precise ranges

            // Step 2: For each declination band, calculate the exact RA range that satisfies observation requirements
            for (double dec = minDec; dec <= maxDec; dec += decStep)
            {
                // The last band is clipped to maxDec. When the span is a multiple of 5, the loop
                // also runs once at dec == maxDec, producing a zero-height band.
                var bandMax = Math.Min(dec + decStep, maxDec);

                // Calculate LST range for objects at this declination that meet the observation criteria
                var decLSTRange = CalculateExactRARange(dec, observationStart, observationEnd, 
                    requiredHours ?? 1.0, startLST, endLST);

                if (decLSTRange.HasValue)
                {
                    var (minRA, maxRA) = decLSTRange.Value;
                    
                    // Convert LST hours to RA degrees (LST in hours * 15 = RA in degrees)
                    var raMinDegrees = minRA * 15.0;
                    var raMaxDegrees = maxRA * 15.0;


                    var range = new DeclinationDependentRADecRange
                    {
                        MinDec = dec,
                        MaxDec = bandMax,
                        MinRA = raMinDegrees,
                        MaxRA = raMaxDegrees
                    };

                    ranges.Add(range);
                }
            }

            return ranges;
        }
        catch (Exception)
        {
            return new List<DeclinationDependentRADecRange>();
        }
    }

    /// <summary>
    /// Calculate the exact RA range for a specific declination that satisfies observation criteria
    /// This performs the mathematical calculation to find when this DEC is visible for the required duration
    /// </summary>
    private (double minRA, double maxRA)? CalculateExactRARange(double declination, DateTime observationStart, 
        DateTime observationEnd, double requiredHours, double startLST, double endLST)
    {
        try
        {
            var observatory = _sessionData.SelectedObservatory;
            var minAltitude = observatory.GetEffectiveMinimumAltitude();
            
            // Calculate if this declination can reach the minimum altitude at all
            var maxPossibleAltitude = CalculateMaximumAltitude(declination, observatory.Latitude);
            if (maxPossibleAltitude < minAltitude)
            {
                // Declination can never reach minimum altitude from this latitude
                return null;
            }

            // Calculate hour angle range for this declination
            var hourAngleRange = CalculateHourAngleRange(declination, observatory.Latitude, minAltitude);
            if (!hourAngleRange.HasValue)
            {
                return null;
            }

            var (minHourAngle, maxHourAngle) = hourAngleRange.Value;
            
            // Calculate observation duration available for this declination
            var availableHours = (maxHourAngle - minHourAngle) / 15.0; // Convert degrees to hours

            // Check if this declination allows observation for required duration
            if (requiredHours > 0 && availableHours < requiredHours)
            {
                // A requiredHours of 0 or less skips this duration check entirely.
                return null; // Declination doesn't meet minimum duration requirement
            }
            
            // Calculate RA margin based on observation requirements
            // The observation period already provides natural temporal boundaries through LST calculation
            var maxAllowedMargin = availableHours - requiredHours;

            // Use half of the spare time as margin, at least one hour
            var raMarginHours = Math.Max(1.0, maxAllowedMargin / 2.0);

            // Calculate final RA range in LST space
            var minRA = startLST - raMarginHours;
            var maxRA = endLST + raMarginHours;
            
            // Handle wrap-around at 0/24 hours
            if (minRA < 0) minRA += 24;
            // After wrapping, minRA can be larger than maxRA. For example, startLST 0.5 h with a 1
            // h margin gives minRA 23.5 h while maxRA stays near endLST + 1. Any consumer of the
            // range must read that as a span crossing 0 h, not as an empty range.
            if (maxRA > 24) maxRA -= 24;

            return (minRA, maxRA);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Calculate maximum altitude a declination can reach from a given latitude
    /// </summary>
    private double CalculateMaximumAltitude(double declination, double observatoryLatitude)
    {
        // This is the altitude at meridian transit. For example, latitude 50 and declination 20
        // give 60°, and latitude 50 and declination -50 give -10°.
        return 90.0 - Math.Abs(observatoryLatitude - declination);
    }

    /// <summary>
    /// Calculate hour angle range for a declination based on minimum altitude constraint
    /// </summary>
    private (double minHA, double maxHA)? CalculateHourAngleRange(double declination, double observatoryLatitude, double minAltitude)
    {
        try
        {
            var latRad = observatoryLatitude * Math.PI / 180.0;
            var decRad = declination * Math.PI / 180.0;
            var minAltRad = minAltitude * Math.PI / 180.0;

            // Calculate maximum hour angle using the rise/set equation
            var cosH = (Math.Sin(minAltRad) - Math.Sin(latRad) * Math.Sin(decRad)) / 
                      (Math.Cos(latRad) * Math.Cos(decRad));

            // cosH is the cosine of the hour angle at which the object crosses minAltitude. Values
            // outside -1..1 mean no crossing, so Acos is only called inside that range.
            if (cosH > 1.0)
            {
                // Object never rises above minimum altitude
                return null;
            }
            
            if (cosH < -1.0)
            {
                // Object is circumpolar - always above minimum altitude
                return (-180.0, 180.0);
            }

            var maxHA = Math.Acos(cosH) * 180.0 / Math.PI;

            // Hour angle ranges from -maxHA to +maxHA (in degrees)
            return (-maxHA, maxHA);
        }
        catch
        {
            return null;
        }
    }

    private double CalculateLocalSiderealTime(DateTime utcTime)
    {
        return CalculateLocalSiderealTime(_sessionData.SelectedObservatory.Longitude, utcTime);
    }

    private static double CalculateLocalSiderealTime(double longitude, DateTime utcTime)
    {
        try
        {
            // Convert to Julian day
            var julianDay = utcTime.ToOADate() + 2415018.5 - 2451545.0;

            // Calculate Greenwich siderealTime Time
            var t = julianDay / 36525.0;
            // Greenwich sidereal angle in degrees as a polynomial in Julian centuries since J2000.
            // At t = 0 it is 100.46061837°, which the normalization below leaves unchanged.
            var gst = 100.46061837 + 36000.770053608 * t + 0.000387933 * t * t - t * t * t / 38710000.0;

            // Normalize to 0-360 degrees
            gst = gst % 360.0;
            if (gst < 0) gst += 360.0;
            
            // Calculate UTC time as decimal hours
            var utcHours = utcTime.Hour + utcTime.Minute / 60.0 + utcTime.Second / 3600.0;
            
            // Calculate local sidereal time using timezone-aware UTC time
            var lst = gst + 15.0 * utcHours + longitude;

            // Normalize to 0-360 degrees, then convert to 0-24 hours
            lst = lst % 360.0;
            // The % operator keeps the sign of the dividend, so a negative result needs 360 added
            // back to land in 0..360.
            if (lst < 0) lst += 360.0;

            // For example, 330° becomes 22 h.
            return lst / 15.0; // Convert to hours
        }
        catch (Exception)
        {
            // Very simple fallback calculation
            var utcHours = utcTime.Hour + utcTime.Minute / 60.0;
            // The fallback ignores longitude and the date, returning only UTC hours of the day.
            return utcHours; // Just return UTC time as rough LST approximation
        }
    }


    private double ToJulianDay(DateTime dateTime)
    {
        // Convert DateTime to Julian Day for astronomical calculations
        var a = (14 - dateTime.Month) / SeasonalNextObservableDebugMaxEntries;
        var y = dateTime.Year + 4800 - a;
        var m = dateTime.Month + SeasonalNextObservableDebugMaxEntries * a - 3;

        var jdn = dateTime.Day + (153 * m + 2) / 5 + SeasonalObservabilityMaxQueryDays * y + y / 4 - y / 100 + y / 400 - 32045;
        
        // Add time of day as fraction
        var timeOfDay = (dateTime.Hour - SeasonalNextObservableDebugMaxEntries) / 24.0 + dateTime.Minute / 1440.0 + dateTime.Second / 86400.0;
        
        return jdn + timeOfDay;
    }

    /// <summary>
    /// Generates a signature for the search to detect when filters change
    /// </summary>
    /// <param name="filterDto">The search filter parameters</param>
    /// <returns>A string uniquely identifying the search criteria</returns>
    private string GenerateSearchSignature(DeepSkyObjectSearchFilterDto filterDto)
    {
        // Create a comprehensive search signature from all filter parameters
        var observatory = _sessionData.SelectedObservatory;
        // Horizon points are ordered by azimuth before hashing, so the same horizon entered in a
        // different order gives the same signature. Any change to the location, minimum altitude
        // or horizon changes the signature.
        var observatorySnapshot = observatory == null
            ? "no-observatory"
            : string.Join("|",
                observatory.Id,
                observatory.Latitude.ToString("F6"),
                observatory.Longitude.ToString("F6"),
                observatory.Elevation.ToString("F1"),
                observatory.Timezone,
                observatory.MinAltitude.ToString("F2"),
                observatory.HasCustomHorizon(),
                ComputeHashHex(string.Join("|",
                    observatory.CustomHorizonPoints
                        .OrderBy(point => point.Azimuth)
                        .Select(point => $"{point.Azimuth:F3}:{point.Altitude:F3}"))));

        // Times use the round-trip "O" format, so differences below a second still change the
        // signature. A missing start, end or override becomes an empty segment, not the
        // "no-observation-window" marker.
        var windowSnapshot = filterDto.ObservationWindow == null
            ? "no-observation-window"
            : string.Join("|",
                filterDto.ObservationWindow.StartTime?.ToString("O") ?? string.Empty,
                filterDto.ObservationWindow.EndTime?.ToString("O") ?? string.Empty,
                filterDto.ObservationWindow.MinAltitudeOverride?.ToString("F2") ?? string.Empty);
        // The cache coverage and update time are included, so a refreshed seasonal cache changes
        // the signature even when the filters are unchanged.
        var cacheStatus = _sessionData.SeasonalObservabilityCacheStatus;
        var cacheStatusSnapshot = string.Join("|",
            cacheStatus.CoverageStartDate?.ToString("yyyy-MM-dd") ?? string.Empty,
            cacheStatus.CoverageEndDate?.ToString("yyyy-MM-dd") ?? string.Empty,
            cacheStatus.UsesCustomHorizon,
            cacheStatus.UsesPreciseSteppedEvaluation,
            cacheStatus.UpdatedAtUtc?.ToString("O") ?? string.Empty);

        // List values are joined in their given order, so the same catalogs in a different order
        // produce a different signature. Nullable numbers render as an empty string when null.
        // Components are not escaped, so a "|" or "," inside a value could make two different
        // inputs join to the same text.
        var signatureComponents = new[]
        {
            filterDto.SearchTerm,
            string.Join(",", filterDto.Catalogs ?? new List<string>()),
            string.Join(",", filterDto.ObjectTypes ?? new List<string>()),
            string.Join(",", filterDto.Constellations ?? new List<string>()),
            filterDto.MinMagnitude.ToString(),
            filterDto.MaxMagnitude.ToString(),
            filterDto.MinSize.ToString(),
            filterDto.MaxSize.ToString(),
            string.Join(",", filterDto.RequiredObservabilityFilters ?? new List<string>()),
            filterDto.MinObservabilityDurationMinutes.ToString(),
            windowSnapshot,
            filterDto.SeasonalObservabilityStartDate?.Date.ToString("yyyy-MM-dd") ?? string.Empty,
            filterDto.SeasonalObservabilityEndDate?.Date.ToString("yyyy-MM-dd") ?? string.Empty,
            filterDto.MinSeasonalObservabilityHours.ToString(),
            observatorySnapshot,
            cacheStatusSnapshot,
            SeasonalNextObservableSignatureVersion
        };

        // Changing SeasonalNextObservableSignatureVersion changes every signature at once.
        return string.Join("|", signatureComponents);
    }
}
