/*
 * Filters, sorts and pages the scheduled targets through a projection service, then fills
 * per-target caches for the rows on the current page: sky charts, captured-image history and a
 * year of imaging possibilities. It also handles the view menu. FilterAndSortTargetsAsync writes
 * _pagedTargets, and every page loader reads it, so the loaders only make sense after a projection
 * has run. The projection and chart loads use a cancellation source plus a version counter, so a
 * run that a newer call has replaced drops its results. Year-overview work is tracked in keyed
 * maps: one marks ready targets, one marks targets in flight, one marks targets needing a "load
 * full year" button. Loaders finish with RequestBackgroundUiRefresh rather than rendering per
 * target.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.SplitButtons;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using System.Collections.Concurrent;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection : IDisposable
{

    private async Task FilterAndSortTargetsAsync()
    {
        // Cancelling and replacing the source before starting means at most one projection is
        // meant to be live; older awaits see their token cancelled.
        _targetProjectionCts?.Cancel();
        _targetProjectionCts?.Dispose();
        _targetProjectionCts = new CancellationTokenSource();
        CancellationToken token = _targetProjectionCts.Token;
        // Each call takes a new version number, which is checked after the await so that only the
        // newest call writes its results.
        int version = Interlocked.Increment(ref _targetProjectionVersion);

        // ToList gives the service its own list of the current targets, so later edits to
        // _scheduledTargets do not alter a projection in progress.
        var request = new SchedulerTargetProjectionRequest(
            _scheduledTargets.ToList(),
            _targetSearchText,
            _targetStatusFilter,
            _currentSortField.ToString(),
            _sortAscending,
            _currentPage,
            _pageSize);

        try
        {
            SchedulerTargetProjectionResult result = await SchedulerTargetProjectionExecutionService.ExecuteAsync(request, token);
            // Both checks are needed: the token covers cancellation seen by this call, and the
            // version comparison catches a newer call that finished its setup after this service
            // call returned.
            if (token.IsCancellationRequested || version != _targetProjectionVersion)
            {
                return;
            }

            _displayedTargets = result.DisplayedTargets;
            _pagedTargets = result.PagedTargets;
            _totalPages = result.TotalPages;
            // The page number comes back from the service and replaces the requested one, so the
            // component follows the page the service settled on.
            _currentPage = result.CurrentPage;
        }
        catch (OperationCanceledException)
        {
            // A newer filter/sort has superseded this projection.
        }
    }

    private void PopulateDSOData()
    {
        // The map is rebuilt from scratch, so targets removed from _scheduledTargets lose their
        // entries.
        _dsoData.Clear();

        foreach (var target in _scheduledTargets)
        {
            _dsoData[target.Id] = new DeepSkyObjectDto
            {
                Id = target.Id,
                PrimaryName = target.Name,
                DisplayName = target.Name,
                RightAscension = target.RightAscension * 15,
                Declination = target.Declination,
                MagnitudeV = target.MagnitudeV,
                SizeMinArcmin = target.SizeMinArcmin,
                SizeMaxArcmin = target.SizeMaxArcmin
            };
        }
    }

    private void StartChartLoadForCurrentPage()
    {
        _chartLoadCts?.Cancel();
        _chartLoadCts?.Dispose();
        _chartLoadCts = new CancellationTokenSource();
        // The version is handed to the loader, which compares it with _chartLoadVersion before
        // publishing, so a page change during loading discards the old batch.
        int version = Interlocked.Increment(ref _chartLoadVersion);

        // The load runs on the thread pool and is not awaited; errors are caught and logged inside
        // the loader.
        _ = Task.Run(async () =>
        {
            await LoadChartDataForTargets(version, _chartLoadCts.Token);
        });
    }

    private void StartImageHistoryLoadForCurrentPage()
    {
        _ = Task.Run(LoadImageHistoryForTargets);
    }

    private void StartCapturedSummaryLoadForCurrentPage()
    {
        _summaryLoadCts?.Cancel();
        _summaryLoadCts?.Dispose();
        _summaryLoadCts = new CancellationTokenSource();
        int version = Interlocked.Increment(ref _summaryLoadVersion);

        _ = Task.Run(async () =>
        {
            await LoadCapturedSummariesForTargets(version, _summaryLoadCts.Token);
        });
    }

    private async Task LoadCapturedSummariesForTargets(int version, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
    }

    private async Task LoadChartDataForTargets(int version, CancellationToken cancellationToken)
    {
        // Without an observatory there is nothing to compute against; an empty page means no work.
        if (SelectedObservatory == null || !_pagedTargets.Any()) return;

        try
        {
            // The page is copied first, so a projection that swaps _pagedTargets mid-load does not
            // change the set being loaded.
            List<ScheduledTargetDto> targetsToLoad = [.. _pagedTargets];
            // At most three chart calculations run at once; the remaining targets wait on the
            // semaphore.
            var semaphore = new SemaphoreSlim(3);
            var results = new List<(Guid TargetId, BatchChartDataResponseDto Data)>();
            // The lambdas can finish on different threads, so appends to the plain list are
            // serialized by this lock.
            var resultsLock = new object();

            // Load charts in parallel for viewport targets with a concurrency limit
            await Task.WhenAll(targetsToLoad.Select(async target =>
            {
                // If an individual chart fails, only that target is skipped: it is logged at debug
                // level, and the finally block still frees its slot.
                await semaphore.WaitAsync();
                try
                {
                    var request = new ChartDataRequestDto
                    {
                        TargetId = target.Id,
                        ObservatoryId = SelectedObservatory.Id,
                        Date = DateTime.Today,
                        IntervalMinutes = 30,
                        IncludeDSOPoints = true
                    };

                    BatchChartDataResponseDto? chartResult = await SchedulerChartGenerationService.CalculateAsync(request);
                    if (chartResult != null)
                    {
                        lock (resultsLock)
                        {
                            results.Add((target.Id, chartResult));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Viewport/page change superseded this task.
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(ex, "Error generating chart task for target {TargetId}", target.Id);
                }
                finally
                {
                    semaphore.Release();
                }
            }));

            // Results are published only if this batch is still the newest; otherwise all gathered
            // charts are thrown away.
            if (cancellationToken.IsCancellationRequested || version != _chartLoadVersion)
            {
                return;
            }

            // Populate the dictionary with results
            foreach (var (targetId, chartResult) in results)
            {
                // Charts are written in one pass after all tasks complete, followed by a single UI
                // refresh.
                _chartDataByTarget[targetId] = chartResult;
            }

            // Refresh UI once all charts are loaded
            await RequestBackgroundUiRefresh();
        }
        catch (OperationCanceledException)
        {
            // Viewport/page change cancelled background loading.
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading chart data in SchedulerTargetsSection");
        }
    }

    private async Task LoadImageHistoryForTargets()
    {
        // Image-history loading has no cancellation or version check; its guard against repeat
        // work is the cache test below.
        if (!_pagedTargets.Any()) return;

        try
        {
            // Filter targets that need loading
            var targetsToLoad = _pagedTargets
                .Where(t => !_imageHistoryCache.ContainsKey(t.Id) && (t.CapturedImagesSummary?.TotalImages ?? 0) > 0)
                .ToList();

            if (!targetsToLoad.Any()) return;

            // At most two history requests run at once.
            var semaphore = new SemaphoreSlim(2);

            await Task.WhenAll(targetsToLoad.Select(async target =>
            {
                await semaphore.WaitAsync();
                try
                {
                    // The service is called with the arguments 0, 200 and false. Only non-empty
                    // results are cached, so a target whose request returns nothing stays eligible
                    // on the next load.
                    var capturedImages = await CapturedImageService.GetCapturedImagesAsync(target.Id, 0, 200, false);
                    if (capturedImages != null && capturedImages.Any())
                    {
                        _imageHistoryCache[target.Id] = capturedImages.ToImageHistoryItems();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(ex, "Error loading image history for target {TargetId}", target.Id);
                }
                finally
                {
                    semaphore.Release();
                }
            }));

            await RequestBackgroundUiRefresh();
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Error loading image history in SchedulerTargetsSection");
        }
    }

    // 🎯 INITIAL DEMAND LOADING - Calculate year overview for visible rows
    private async Task LoadInitialImagingPossibilitiesForTargets()
    {
        if (SelectedObservatory == null || !_pagedTargets.Any()) return;

        // Parallel loading for faster initial load - limited for performance
        var semaphore = new SemaphoreSlim(Math.Max(1, Math.Min(Environment.ProcessorCount / 2, 4)));
        await Task.WhenAll(_pagedTargets.Select(async target =>
        {
            await semaphore.WaitAsync();
            try
            {
                // The loading flag is cleared in the finally block, which also runs when the early
                // return below is taken.
                _imagingLoadingStates[target.Id] = true;

                // Check if year overview is already available from background loading
                if (_yearOverviewReadyTargets.ContainsKey(target.Id) && _imagingPossibilitiesData.TryGetValue(target.Id, out var existingData) && existingData.Any())
                {
                    // Data is already available and ready, no need to recalculate
                    return;
                }

                var dso = _dsoData.GetValueOrDefault(target.Id);

                // When no object data exists for the target, nothing is calculated and the loading
                // flag is simply cleared.
                if (dso != null)
                {
                    // Load one year starting with the current month
                    var startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    // The range runs from the first of this month to the first of the same month a
                    // year later.
                    var endDate = startDate.AddYears(1);

                    var imagingData = await ImagingPossibilitiesExecutionService.CalculateAsync(
                        CreateImagingCalculationRequest(target, dso, startDate, endDate));

                    _imagingPossibilitiesData[target.Id] = imagingData;
                    // The ready map is used as a set; the stored 0 carries no meaning.
                    _yearOverviewReadyTargets[target.Id] = 0;
                    // Once year data is present, the target no longer needs the "load full year"
                    // button.
                    _showLoadFullYearButtons.TryRemove(target.Id, out _);
                }
            }
            catch
            {
                // Handle silently
                _imagingPossibilitiesData[target.Id] = [];
            }
            finally
            {
                _imagingLoadingStates[target.Id] = false;
                semaphore.Release();
            }
        }));

        // Batched UI refresh
        await RequestBackgroundUiRefresh();
    }

    // 🚀 Load year overview in background
    private async Task LoadYearOverviewInBackground(ScheduledTargetDto target, DeepSkyObjectDto dso)
    {
        if (SelectedObservatory == null)
        {
            return;
        }

        // Targets already marked ready are skipped without a calculation.
        if (_yearOverviewReadyTargets.ContainsKey(target.Id))
        {
            return;
        }

        // TryAdd fails if another load for this target is already in flight, so duplicate requests
        // return here without computing.
        if (!_yearOverviewLoadingTargets.TryAdd(target.Id, 0))
        {
            return;
        }

        try
        {
            var startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The end is the last day before the same month next year. Starting on the 1st of
            // month M, the range ends on the final day of month M−1 a year later.
            var endDate = startDate.AddMonths(12).AddDays(-1);

            var imagingData = await ImagingPossibilitiesExecutionService.CalculateAsync(
                CreateImagingCalculationRequest(target, dso, startDate, endDate));

            // An empty result does not mark the target ready, so a later call can try again.
            if (imagingData.Any())
            {
                _imagingPossibilitiesData[target.Id] = imagingData;
                _yearOverviewReadyTargets[target.Id] = 0;
                _showLoadFullYearButtons.TryRemove(target.Id, out _);
            }
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Background year overview loading failed for target {TargetId}", target.Id);
        }
        finally
        {
            // The in-flight marker is removed and the UI refreshed even when the calculation
            // throws.
            _yearOverviewLoadingTargets.TryRemove(target.Id, out _);
            await RequestBackgroundUiRefresh();
        }
    }

    private static bool IsYearOverviewDataReady(List<DailyImagingPossibility>? data)
    {
        if (data == null || data.Count == 0)
        {
            return false;
        }

        // Each entry is reduced to the first day of its month, and the distinct months are
        // counted.
        var distinctMonthCount = data
            .Select(d => new DateTime(d.Date.Year, d.Date.Month, 1))
            .Distinct()
            .Count();

        // Data counts as a year overview once it covers at least 10 calendar months. Entries
        // spread over 9 months give false; 10 or more give true.
        return distinctMonthCount >= 10;
    }

    // 🔄 HANDLE LOAD FULL YEAR - Triggered by UI buttons
    private async Task HandleLoadFullYear(Guid targetId)
    {
        var target = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        // Unknown ids and a missing observatory are ignored without changing any loading state.
        if (target == null || SelectedObservatory == null) return;

        try
        {
            // Show loading state
            _imagingLoadingStates[targetId] = true;
            _showLoadFullYearButtons.TryRemove(targetId, out _);
            _loadingImagingPossibilities.TryAdd(targetId, 0);
            // The render before the calculation shows the spinner and hides the button while the
            // calculation runs.
            await InvokeAsync(StateHasChanged);

            // Without object data, no calculation is made, but the finally block still clears the
            // loading markers and re-renders.
            var dso = _dsoData.GetValueOrDefault(targetId);
            if (dso != null)
            {
                // Load full year data
                var startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // The range matches the initial loader: the first of this month up to the same day
                // a year later.
                var endDate = startDate.AddYears(1);

                var imagingData = await ImagingPossibilitiesExecutionService.CalculateAsync(
                    CreateImagingCalculationRequest(target, dso, startDate, endDate));

                // Update data
                _imagingPossibilitiesData[targetId] = imagingData;
                _yearOverviewReadyTargets[targetId] = 0;
                _showLoadFullYearButtons.TryRemove(targetId, out _);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading full year imaging possibilities for target {TargetId}", targetId);
        }
        finally
        {
            _imagingLoadingStates[targetId] = false;
            _loadingImagingPossibilities.TryRemove(targetId, out _);
            await InvokeAsync(StateHasChanged);
        }
    }

    // Helper methods
    private Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetFilterAssignmentsForTarget(List<ECameraFilter> relevantFilters)
    {
        // With no stored profiles, an empty dictionary is used, so the method never returns null.
        var allAssignments = SessionData.FilterMoonAvoidanceProfiles ?? [];
        var allowedStandardFilters = Blazor.UI.RCL.Helpers.EquipmentFilterContextHelper
            .GetRelevantAssignments(SelectedEquipment, relevantFilters)
            .Where(a => a.StandardFilter.HasValue)
            .Select(a => a.StandardFilter!.Value)
            .ToHashSet();

        // If the equipment helper yields no standard filters, the result falls back to the
        // target's own filters. When those are null or empty, all assignments are returned.
        if (allowedStandardFilters.Count == 0)
        {
            return relevantFilters != null && relevantFilters.Any()
                ? allAssignments
                    .Where(kvp => relevantFilters.Contains(kvp.Key))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                : allAssignments;
        }

        // Otherwise only assignments whose filter the helper allowed for the selected equipment
        // are kept.
        return allAssignments
            .Where(kvp => allowedStandardFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    private Dictionary<string, MoonAvoidanceProfileDto> GetNamedFilterAssignmentsForTarget(List<ECameraFilter> relevantFilters)
    {
        return Blazor.UI.RCL.Helpers.EquipmentFilterContextHelper.GetMappedProfilesByName(
            SelectedEquipment,
            _moonAvoidanceAssignmentsV2,
            SessionData.FilterMoonAvoidanceProfiles,
            relevantFilters);
    }

    private Dictionary<string, MoonAvoidanceProfileDto> GetChartFilterProfilesForTarget(ScheduledTargetDto target)
    {
        // The named profiles are copied into a dictionary keyed case-insensitively, so chart
        // lookups by filter name ignore letter case.
        return GetNamedFilterAssignmentsForTarget(target.RelevantFilters)
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
    }

    private ImagingPossibilitiesCalculationRequest CreateImagingCalculationRequest(ScheduledTargetDto target, DeepSkyObjectDto dso, DateTime startDate, DateTime endDate)
    {
        // Both the standard-filter map and the name-keyed map are built from the same relevant
        // filters of the target.
        return new ImagingPossibilitiesCalculationRequest(
            dso,
            SelectedObservatory,
            startDate,
            endDate,
            GetFilterAssignmentsForTarget(target.RelevantFilters),
            SessionData.AvailableMoonAvoidanceProfiles ?? [],
            GetNamedFilterAssignmentsForTarget(target.RelevantFilters));
    }

    private async Task EnsureMoonAvoidanceAssignmentsLoadedAsync()
    {
        // A non-empty list counts as loaded. After a failure, the list is reset to empty, so the
        // next call will fetch again.
        if (_moonAvoidanceAssignmentsV2.Count > 0)
            return;

        try
        {
            _moonAvoidanceAssignmentsV2 = await MoonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Unable to load v2 moon avoidance assignments for scheduler targets");
            _moonAvoidanceAssignmentsV2 = new List<UserFilterMoonAvoidanceAssignmentDto>();
        }
    }

    // Menu event handlers
    private async Task SetViewModeAsync(string mode)
    {
        // Mobile hosts cannot use tree mode; a tree request becomes compact.
        if (_isMobilePlatform && mode == "tree")
            mode = "compact";
        _targetViewMode = mode;
        if (_targetViewMode == "tree")
            _focusedTargetId = null;
        // The chosen mode is stored as a user preference under a key from
        // GetTargetViewModePreferenceKey before the re-render.
        await UserPreferenceService.SetPreferenceAsync(GetTargetViewModePreferenceKey(), _targetViewMode, true);
        StateHasChanged();
    }

    private string GetViewMenuLabel()
    {
        // Any mode other than compact or tree is labelled Normal.
        return _targetViewMode switch
        {
            "compact" => $"View: {localizer["Compact"]}",
            "tree" => $"View: {localizer["Tree"]}",
            _ => $"View: {localizer["Normal"]}",
        };
    }

    private string GetViewMenuItemText(string mode, string text)
    {
        // The active mode's menu text gets a trailing check mark.
        return _targetViewMode == mode ? text + " ✓" : text;
    }

    private static string GetMenuToggleText(bool isEnabled, string label)
    {
        return isEnabled ? label + " ✓" : label;
    }

    private bool IsDesktopMauiHost()
    {
        // A desktop host here means neither a mobile platform nor running in the browser.
        return !_isMobilePlatform && !System.OperatingSystem.IsBrowser();
    }

    private bool ShouldShowDesktopMauiAutoExpandOptions()
    {
        // Auto-expand options apply only in normal or compact view, not in tree view.
        return IsDesktopMauiHost() && (_targetViewMode == "normal" || _targetViewMode == "compact");
    }

    private Task OnViewMenuSelected(MenuEventArgs args)
    {
        // Each menu item id maps to a handler. The toggles pass the negation of the current flag.
        // Ids not listed fall through to a completed task.
        switch (args.Item.Id)
        {
            case "view-normal":
                return SetViewModeAsync("normal");
            case "view-compact":
                return SetViewModeAsync("compact");
            case "view-tree":
                return SetViewModeAsync("tree");
            case "toggle-images":
                // Image toggling is synchronous, so the re-render is requested here and the method
                // returns a completed task.
                ToggleImagesVisibility();
                StateHasChanged();
                break;
            case "toggle-charts":
                return OnShowChartsChanged(!_showCharts);
            case "toggle-imaging":
                return OnShowImagingPossibilitiesChanged(!_showImagingPossibilities);
            case "toggle-auto-expand-charts":
                return OnAutoExpandChartsDesktopMauiChanged(!_autoExpandChartsDesktopMaui);
            case "toggle-auto-expand-imaging":
                return OnAutoExpandImagingDesktopMauiChanged(!_autoExpandImagingDesktopMaui);
        }

        return Task.CompletedTask;
    }
}
