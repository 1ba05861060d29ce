using Blazor.Model.SessionData;
using Blazor.Services.Api.DSO;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.UI.RCL.Services.Interfaces;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Services.Astronomy.Interfaces;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Service for target search and filtering operations with advanced observability filtering
/// </summary>
public class TargetSearchService : ITargetSearchService
{
    private readonly SessionData _sessionData;
    private readonly IDeepSkyObjectSearchApiService _dsoSearchService;
    private readonly IAstronomyService _astronomyService;

    public TargetSearchService(
        SessionData sessionData,
        IDeepSkyObjectSearchApiService dsoSearchService,
        IAstronomyService astronomyService)
    {
        _sessionData = sessionData;
        _dsoSearchService = dsoSearchService;
        _astronomyService = astronomyService;
    }

    /// <summary>
    /// Search and filter targets based on criteria including observability filtering
    /// </summary>
    public async Task<IEnumerable<TargetListItemDto>> SearchAndFilterTargetsAsync(
        IEnumerable<TargetListItemDto> allTargets,
        TargetSearchFilterDto searchFilter)
    {
        // Yield to UI before CPU-intensive filtering
        await Task.Yield();

        // Filters are chained lazily; nothing is evaluated until the result is enumerated, except
        // the observability step, which materializes lists.
        var filteredTargets = allTargets.AsEnumerable();

        // Apply basic search filters
        if (!string.IsNullOrWhiteSpace(searchFilter.SearchTerm))
        {
            // Both sides are lowercased with the current culture, so the match is
            // case-insensitive; a null Name or Description never matches.
            var searchLower = searchFilter.SearchTerm.ToLower();
            filteredTargets = filteredTargets.Where(item =>
                (item.Name?.ToLower().Contains(searchLower) ?? false) ||
                (item.Description?.ToLower().Contains(searchLower) ?? false));
        }

        // Apply target list filter
        if (searchFilter.TargetListIds?.Any() == true)
        {
            // Targets whose list id is not in the selection are dropped; an empty or null
            // selection skips this filter entirely.
            filteredTargets = filteredTargets.Where(item =>
                searchFilter.TargetListIds.Contains(item.TargetListId));
        }

        // Apply observatory filter
        if (searchFilter.ObservatoryIds?.Any() == true)
        {
            // A target matches if it shares at least one observatory with the selection; targets
            // with null ObservatoryIds are excluded whenever the filter is active.
            filteredTargets = filteredTargets.Where(item =>
                item.ObservatoryIds != null && 
                item.ObservatoryIds.Any(obsId => searchFilter.ObservatoryIds.Contains(obsId)));
        }

        // Apply equipment filter
        if (searchFilter.EquipmentIds?.Any() == true)
        {
            // Same any-overlap rule as observatories: one shared equipment id is enough, and null
            // EquipmentIds never match.
            filteredTargets = filteredTargets.Where(item =>
                item.EquipmentIds != null && 
                item.EquipmentIds.Any(eqId => searchFilter.EquipmentIds.Contains(eqId)));
        }

        // Apply priority filters
        if (searchFilter.MinPriority.HasValue || searchFilter.MaxPriority.HasValue)
        {
            if (searchFilter.MinPriority.HasValue)
            {
                // Bounds are inclusive; with only one bound set the other side is open. A Min
                // above Max leaves nothing.
                filteredTargets = filteredTargets.Where(item => item.Priority >= searchFilter.MinPriority.Value);
            }
            if (searchFilter.MaxPriority.HasValue)
            {
                filteredTargets = filteredTargets.Where(item => item.Priority <= searchFilter.MaxPriority.Value);
            }
        }

        // Apply object type filter
        if (searchFilter.ObjectTypes?.Any() == true)
        {
            // Type matching is exact and case-sensitive via Contains; targets with no type are
            // excluded while the filter is active.
            filteredTargets = filteredTargets.Where(item =>
                !string.IsNullOrEmpty(item.ObjectType) &&
                searchFilter.ObjectTypes.Contains(item.ObjectType));
        }

        // Apply camera filter
        if (searchFilter.CameraFilters?.Any() == true)
        {
            // One shared camera filter is enough; targets without RelevantFilters are excluded.
            filteredTargets = filteredTargets.Where(item =>
                item.RelevantFilters != null &&
                item.RelevantFilters.Any(filter => searchFilter.CameraFilters.Contains(filter)));
        }

        // Apply magnitude filters
        if (searchFilter.MinMagnitude.HasValue)
        {
            // Targets without a V magnitude are excluded whenever either magnitude bound is set,
            // not treated as passing.
            filteredTargets = filteredTargets.Where(item =>
                item.MagnitudeV.HasValue && item.MagnitudeV.Value >= searchFilter.MinMagnitude.Value);
        }

        if (searchFilter.MaxMagnitude.HasValue)
        {
            filteredTargets = filteredTargets.Where(item =>
                item.MagnitudeV.HasValue && item.MagnitudeV.Value <= searchFilter.MaxMagnitude.Value);
        }

        // Apply observability filtering
        if (HasObservabilityFilters(searchFilter))
        {
            // Runs last so the costly astronomy checks only see targets that survived every
            // cheaper filter.
            filteredTargets = await ApplyObservabilityFilteringAsync(filteredTargets, searchFilter);
        }

        return filteredTargets;
    }

    /// <summary>
    /// Check if observability filters are active
    /// </summary>
    public bool HasObservabilityFilters(TargetSearchFilterDto filter)
    {
        return filter.MinObservabilityDurationMinutes.HasValue || 
               filter.RequiredObservabilityFilters?.Any() == true;
    }

    /// <summary>
    /// Apply observability filtering to targets
    /// </summary>
    public async Task<IEnumerable<TargetListItemDto>> ApplyObservabilityFilteringAsync(
        IEnumerable<TargetListItemDto> targets, 
        TargetSearchFilterDto filter)
    {
        try
        {
            // Count() enumerates the lazy chain; the three Where calls below enumerate it again,
            // so every earlier predicate runs several times.
            Console.WriteLine($"Applying observability filtering to {targets.Count()} remaining targets (after all other filters)");

            var targetsWithDSO = targets.Where(t => t.DeepSkyObject != null).ToList();
            // A coordinate of exactly zero counts as missing, so a target sitting on RA 0 or Dec 0
            // falls into the unchecked group and is always kept.
            var targetsWithCoordinatesOnly = targets.Where(t => t.DeepSkyObject == null && t.RightAscension != 0 && t.Declination != 0).ToList();
            var targetsWithoutCoordinates = targets.Where(t => t.DeepSkyObject == null && (t.RightAscension == 0 || t.Declination == 0)).ToList();

            var observableTargets = new List<TargetListItemDto>();

            // Process targets with DSO references
            if (targetsWithDSO.Any())
            {
                Console.WriteLine($"Checking observability for {targetsWithDSO.Count} targets with DSO references");

                var dsoObservabilityResults = await FilterTargetsWithDSOReferences(targetsWithDSO, filter);
                observableTargets.AddRange(dsoObservabilityResults);
            }

            // Process targets with coordinates only
            if (targetsWithCoordinatesOnly.Any())
            {
                Console.WriteLine($"Checking observability for {targetsWithCoordinatesOnly.Count} targets with coordinates only");

                var coordinateObservabilityResults = await FilterTargetsWithCoordinatesOnly(targetsWithCoordinatesOnly, filter);
                observableTargets.AddRange(coordinateObservabilityResults);
            }

            // Include targets without coordinates (can't check observability)
            if (targetsWithoutCoordinates.Any())
            {
                Console.WriteLine($"Including {targetsWithoutCoordinates.Count} targets without coordinates (can't check observability)");
                // These bypass the observability check and are always returned.
                observableTargets.AddRange(targetsWithoutCoordinates);
            }

            Console.WriteLine($"Observability filtering complete: {observableTargets.Count} total observable targets");
            // Result order is DSO targets, then coordinate targets, then unchecked ones, not the
            // input order.
            return observableTargets;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error applying observability filtering: {ex.Message}");
            // If observability filtering fails, return original targets
            return targets;
        }
    }

    /// <summary>
    /// Filter targets that have DSO references using DTO-based observability search
    /// </summary>
    private async Task<List<TargetListItemDto>> FilterTargetsWithDSOReferences(
        List<TargetListItemDto> targetsWithDSO, 
        TargetSearchFilterDto filter)
    {
        // Create DSO search filter with observability criteria from target filter
        var dsoFilter = new DeepSkyObjectSearchFilterDto
        {
            // Copy observability-related filters from target filter
            ObservationWindow = filter.ObservationWindow?.DeepCopy() ?? new ObservationWindowDto(),
            MinObservabilityDurationMinutes = filter.MinObservabilityDurationMinutes,
            SeasonalObservabilityPeriod = filter.SeasonalObservabilityPeriod,
            SeasonalObservabilityDays = filter.GetSeasonalObservabilityDays(),
            MinSeasonalObservabilityHours = filter.MinSeasonalObservabilityHours,
            SeasonalObservabilityStartDate = filter.SeasonalObservabilityStartDate,
            SeasonalObservabilityEndDate = filter.SeasonalObservabilityEndDate,
            RequiredObservabilityFilters = filter.RequiredObservabilityFilters?.ToList() ?? new List<string>(),
            UseFastObservabilitySearch = filter.UseFastObservabilitySearch,
            
            // Load specific DSOs by their IDs
            LoadByDsoIds = targetsWithDSO.Select(t => t.DeepSkyObject.Id).ToList(),
            
            // Override pagination and metadata settings
            RequireTotalCount = false,
            PageSize = targetsWithDSO.Count,
            Page = 1,
            IncludeChartData = false, // Not needed for observability check
            IncludeImageData = false  // Not needed for observability check
        };

        // Execute DSO search
        var dsoResults = await _dsoSearchService.SearchDeepSkyObjectsAsync(dsoFilter);
        
        // An empty or null response drops every DSO-backed target, since none can be confirmed
        // observable.
        if (dsoResults?.Results?.Any() == true)
        {
            // Create lookup of observable DSO IDs
            var observableDsoIds = dsoResults.Results.Select(r => r.Object.Id).ToHashSet();
            
            // Filter original targets to only observable ones
            var observableTargets = targetsWithDSO.Where(t => observableDsoIds.Contains(t.DeepSkyObject.Id)).ToList();
            
            Console.WriteLine($"Found {observableTargets.Count}/{targetsWithDSO.Count} observable targets with DSO references");
            return observableTargets;
        }
        else
        {
            Console.WriteLine("No observable DSOs found for targets with DSO references");
            return new List<TargetListItemDto>();
        }
    }

    /// <summary>
    /// Filter targets that have coordinates but no DSO references
    /// </summary>
    private async Task<List<TargetListItemDto>> FilterTargetsWithCoordinatesOnly(
        List<TargetListItemDto> targetsWithCoordinates,
        TargetSearchFilterDto filter)
    {
        var observableTargets = new List<TargetListItemDto>();
        
        // Get current observatory for calculations
        var observatory = _sessionData.SelectedObservatory;
        // Both are needed: the observatory for location and horizon, the astronomical data for the
        // default night window.
        var astronomicalData = _sessionData.CurrentAstronomicalData;
        
        if (observatory == null || astronomicalData == null)
        {
            Console.WriteLine("Missing observatory or astronomical data - including all coordinate targets");
            // Without session context nothing can be checked, so all coordinate targets are kept.
            return targetsWithCoordinates;
        }

        // Calculate observation window
        var (observationStart, observationEnd) = CalculateObservationWindow(astronomicalData, filter);
        
        // Zero disables the duration threshold; only some visibility is then required.
        var minObservabilityMinutes = filter.MinObservabilityDurationMinutes ?? 0;
        
        Console.WriteLine($"Checking observability from {observationStart:HH:mm} to {observationEnd:HH:mm} (min duration: {minObservabilityMinutes} min)");

        // Check observability for each target
        var processedCount = 0;
        foreach (var target in targetsWithCoordinates)
        {
            processedCount++;
            
            // Yield to UI every 10 targets (processing includes async astronomy calculations)
            if (processedCount % 10 == 0)
            {
                // Yields every tenth target so long lists do not block the UI thread.
                await Task.Yield();
            }
            
            try
            {
                if (await CheckCoordinateObservability(
                    target.RightAscension, 
                    target.Declination, 
                    observatory, 
                    observationStart, 
                    observationEnd, 
                    minObservabilityMinutes,
                    filter))
                {
                    observableTargets.Add(target);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error checking observability for target {target.Name}: {ex.Message}");
                // On error, include the target (graceful degradation)
                observableTargets.Add(target);
            }
        }

        Console.WriteLine($"Found {observableTargets.Count}/{targetsWithCoordinates.Count} observable coordinate-only targets");
        return observableTargets;
    }

    /// <summary>
    /// Calculate observation window for targets
    /// </summary>
    private (DateTime start, DateTime end) CalculateObservationWindow(AstronomicalData astronomicalData, TargetSearchFilterDto filter)
    {
        // Use filter window times if available, otherwise use astronomical data
        var start = filter.ObservationWindow?.StartTime ?? 
                   _sessionData.SelectedObservatory!.ConvertUtcToObservatoryTime(astronomicalData.AstronomicalBegin!.Value);
        
        // Each end falls back independently, so a filter window with only one time set mixes with
        // astronomical twilight.
        var end = filter.ObservationWindow?.EndTime ?? 
                 _sessionData.SelectedObservatory!.ConvertUtcToObservatoryTime(astronomicalData.AstronomicalEnd!.Value);
        
        // Handle cross-midnight windows
        if (end <= start)
        {
            // A window like 22:00 to 04:00 becomes 22:00 to 04:00 next day, giving 6 hours; equal
            // times become a full 24 hours.
            end = end.AddDays(1);
        }
        
        return (start, end);
    }

    /// <summary>
    /// Check if a coordinate target meets observability criteria using observatory's horizon profile
    /// </summary>
    private async Task<bool> CheckCoordinateObservability(
        double rightAscension, 
        double declination, 
        Shared.Model.DTO.Settings.ObservatoryDto observatory, 
        DateTime observationStart, 
        DateTime observationEnd, 
        double minObservabilityMinutes,
        TargetSearchFilterDto filter)
    {
        // Sample the observation window at regular intervals
        var sampleTimes = new List<DateTime>();
        var totalDuration = observationEnd - observationStart;
        
        // Take 10 evenly spaced samples, including both ends of the window
        for (int i = 0; i < 10; i++)
        {
            // i/9 spans 0..1 inclusive, so 10 samples cover 9 equal gaps, first at start and last
            // at end.
            var fraction = i / 9.0;
            var sampleTime = observationStart.Add(TimeSpan.FromTicks((long)(totalDuration.Ticks * fraction)));
            sampleTimes.Add(sampleTime);
        }

        // Calculate altitude/azimuth for each sample time in parallel
        var samples = await Task.WhenAll(sampleTimes.Select(async time =>
        {
            var (altitude, azimuth) = await _astronomyService.CalculateAltitudeAzimuthAsync(
                rightAscension, 
                declination, 
                observatory.Latitude, 
                observatory.Longitude, 
                time);
            
            // Task.WhenAll returns results in input order, so samples stay time-sorted for the
            // run-length count below.
            return new { Time = time, Altitude = altitude, Azimuth = azimuth };
        }));
        
        // Check how long the object is above the effective horizon
        var observableMinutes = 0;
        var continuousMinutes = 0;
        var maxContinuousMinutes = 0;
        
        for (int i = 0; i < samples.Length; i++)
        {
            var sample = samples[i];
            
            // Get effective horizon altitude for this azimuth direction
            var effectiveHorizonAltitude = observatory.GetHorizonAltitudeForAzimuth(sample.Azimuth);
            
            // Check if object is above the effective horizon for this direction
            if (sample.Altitude > effectiveHorizonAltitude)
            {
                // Each visible sample credits one gap length, truncated to whole minutes; for a 6
                // h window that is 40 min per sample, so 10 visible samples give 400, more than
                // the window.
                var minutesForThisSample = (int)(totalDuration.TotalMinutes / 9.0);
                observableMinutes += minutesForThisSample;
                continuousMinutes += minutesForThisSample;
                maxContinuousMinutes = Math.Max(maxContinuousMinutes, continuousMinutes);
            }
            else
            {
                // A sample below the local horizon breaks the run, so the duration rule needs
                // consecutive visible samples.
                continuousMinutes = 0;
            }
        }
        
        // Apply minimum observability filter
        if (minObservabilityMinutes > 0 && maxContinuousMinutes < minObservabilityMinutes)
        {
            // Duration is judged on the longest unbroken visible run, not the total.
            return false;
        }
        
        // With 10 samples, visibility shorter than one gap can be missed entirely.
        return observableMinutes > 0; // Must be observable for at least some time
    }
}
