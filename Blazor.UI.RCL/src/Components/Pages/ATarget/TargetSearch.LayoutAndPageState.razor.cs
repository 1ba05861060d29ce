/*
 * Fills in the search page's imaging-possibility data, keeps its page state in SessionData, and
 * drives paging, filters, layout classes and bookmark display options. Imaging possibilities are
 * calculated batch by batch into per-target cache and loading-flag maps, and the page re-renders
 * as results arrive. Page state is copied into SessionData.TargetSearchState after user actions,
 * and RestorePageState later rebuilds the same fields from it. Paging entry points all go through
 * OnLoadData. Display toggles are written to UserPreferenceService and can queue loads for the
 * visible page.
 */
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Targets;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Cropper.Blazor.Extensions;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.ATarget;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class TargetSearch : ApplicationComponentBase
{
    /// <summary>
    /// Loads imaging possibilities eagerly for all visible targets in batches.
    /// </summary>
    private async Task LoadInitialImagingPossibilitiesForTargets()
    {
        // Measures the whole run for the elapsed milliseconds in the final log entry.
        var sw = Stopwatch.StartNew();

        // No calculation is possible without an observatory, so it returns before any target is
        // marked as loading.
        if (SessionData?.SelectedObservatory == null)
        {
            Logger.LogWarning("[TargetSearch] LoadInitialImagingPossibilities SKIPPED - no observatory");
            return;
        }

        if (!searchResults.Any())
        {
            Logger.LogWarning("[TargetSearch] LoadInitialImagingPossibilities SKIPPED - no results");
            return;
        }

        // Copies the current results into a new list, so the loop below works on a fixed snapshot
        // even if searchResults changes while batches are awaited.
        var targetsToLoad = searchResults.Where(_ => true).ToList();
        if (!targetsToLoad.Any())
        {
            Logger.LogWarning("[TargetSearch] LoadInitialImagingPossibilities SKIPPED - all cached");
            return;
        }

        Logger.LogWarning("[TargetSearch] LoadInitialImagingPossibilities START - {Count} targets to load", targetsToLoad.Count);

        // The window runs from the first day of the current month to three months later; a run in
        // mid-May covers May 1 up to August 1.
        var startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        var endDate = startDate.AddMonths(3);
        // A null profile collection becomes an empty one, so the calculation always gets a
        // non-null argument.
        var moonProfiles = SessionData.AvailableMoonAvoidanceProfiles ?? [];
        var observatory = SessionData.SelectedObservatory;

        // Every target is flagged as loading before any work starts, so the first re-render can
        // show a loading state for all of them.
        foreach (var target in targetsToLoad)
        {
            _imagingLoadingStates[target.Id] = true;
            _showFullYearButtons[target.Id] = true;
        }

        await InvokeAsync(StateHasChanged);

        // Smaller batches in the browser (WASM is single-threaded)
        int batchSize = OperatingSystem.IsBrowser() ? 3 : 5;
        // Chunk splits the list into groups; 7 targets give 3+3+1 in the browser and 5+2
        // elsewhere.
        var batches = targetsToLoad.Chunk(batchSize).ToList();
        int batchNum = 0;

        foreach (var batch in batches)
        {
            // Per-target inputs are built before any work is offloaded; filter profiles come only
            // from a DeepSkyObjectDto, and other equipment gets an empty map.
            var batchData = batch.Select(target => new
            {
                Target = target,
                Equipment = GetDSOForTarget(target),
                FilterProfiles = target.Equipment is DeepSkyObjectDto dso
                    ? ((IObjHasUserFilterMapProfile)dso).GetUserFilterMap()
                    : new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>()
            }).ToList();

            // Server: Task.Run for true parallelism across threads
            // WASM: Direct execution (single-threaded, Task.Run would add overhead)
            if (!OperatingSystem.IsBrowser())
            {
                // Runs every calculation of the batch concurrently on the thread pool and waits
                // for all of them. Results are written to the caches only after the whole batch
                // finishes.
                var batchResults = await Task.Run(async () =>
                {
                    var tasks = batchData.Select(async item =>
                    {
                        var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                            item.Equipment, observatory, startDate, endDate,
                            item.FilterProfiles, moonProfiles);
                        return (item.Target.Id, possibilities);
                    });
                    return await Task.WhenAll(tasks);
                }).ConfigureAwait(false);

                // Stores each result under its target id and clears that target's loading flag; if
                // two results share an id, the later one overwrites the earlier.
                foreach (var (targetId, possibilities) in batchResults)
                {
                    _imagingPossibilitiesCache[targetId] = possibilities;
                    _imagingLoadingStates[targetId] = false;
                }
            }
            else
            {
                // In the browser each calculation writes its own result and re-renders as soon as
                // it finishes, so cards update one by one instead of per batch.
                await Task.WhenAll(batchData.Select(async item =>
                {
                    var targetId = item.Target.Id;
                    var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                        item.Equipment, observatory, startDate, endDate, item.FilterProfiles, moonProfiles);
                    _imagingPossibilitiesCache[targetId] = possibilities;
                    _imagingLoadingStates[targetId] = false;
                    await InvokeAsync(StateHasChanged);
                }));
            }

            // The counter only feeds the progress log, for example "batch 2/3".
            batchNum++;
            Logger.LogWarning("[TargetSearch] ImagingPossibilities batch {Batch}/{Total} complete", batchNum, batches.Count);

            // Batches are awaited one after another, so no more than one batch is in flight at a
            // time. Because of ConfigureAwait(false) this code may resume off the render context,
            // so the re-render goes through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }

        Logger.LogWarning("[TargetSearch] LoadInitialImagingPossibilities COMPLETE - {Count} targets in {ElapsedMs}ms", targetsToLoad.Count, sw.ElapsedMilliseconds);
    }

    // Helper method to determine optimal parallelism
    private static int GetOptimalParallelism()
    {
        // Use processor count but cap at 12 to prevent oversubscription
        return Math.Min(Environment.ProcessorCount, 12);
    }

    /// <summary>
    /// Returns true when it either reloaded cached results or started a search, and false when
    /// there was no saved state or nothing to reload.
    /// </summary>
    private bool RestorePageState()
    {
        if (SessionData.TargetSearchState != null)
        {
            var state = SessionData.TargetSearchState;

            if (state.Filter != null)
            {
                // Works on a deep copy so edits on the page do not change the stored state;
                // normalizing turns "all target lists selected" into an empty selection.
                searchFilter = state.Filter.DeepCopy();
                NormalizeTargetListFilter(searchFilter);
            }
            else
            {
                searchFilter = new TargetSearchFilterDto();
            }

            hasSearched = state.HasSearched;
            autoSearchOnQuickFilter = state.AutoSearchOnQuickFilter;
            // Restore view mode (with backwards compatibility)
            _viewMode = string.IsNullOrWhiteSpace(state.ViewMode)
                ? (state.IsCompactMode ? "compact" : "normal")
                : state.ViewMode;
            // The details view is not offered in the mobile layout, so a saved details mode falls
            // back to normal.
            if (_isMobileLayout && _viewMode == "details")
            {
                _viewMode = "normal";
            }
            _hideImages = state.HideImages;
            currentSortField = state.CurrentSortField;
            sortAscending = state.SortAscending;

            // A stored page size of zero or less keeps the current one, and a positive
            // ForcedPageSize always wins over both.
            pageSize = state.PageSize > 0 ? state.PageSize : pageSize;
            if (ForcedPageSize.HasValue && ForcedPageSize.Value > 0)
            {
                pageSize = ForcedPageSize.Value;
            }
            // Page numbers start at 1; a stored value of zero or less becomes 1.
            currentPage = state.CurrentPage > 0 ? state.CurrentPage : 1;

            if (state.CachedAllFilteredResults != null)
            {
                allFilteredResults = state.CachedAllFilteredResults.ToList();
                totalCount = allFilteredResults.Count;
                // Computes the page count and clamps the current page to it. With 45 results and
                // pageSize 20 there are ceil(2.25) = 3 pages, so a stored page 5 becomes 3; with 0
                // results Max(0,1) still gives 1 page.
                totalPages = (int)Math.Ceiling((double)Math.Max(totalCount, 1) / pageSize);
                currentPage = Math.Clamp(currentPage, 1, Math.Max(totalPages, 1));
                LoadCurrentPage();
                QueueVisiblePageDataLoads();
                return true;
            }

            if (hasSearched)
            {
                // The search is started without awaiting it, and the method returns true at once
                // while the search is still running.
                _ = InvokeAsync(async () => await HandleSearch());
                return true;
            }

            return false;
        }

        // With no saved state, any target list selection is cleared.
        searchFilter.TargetListIds = [];
        return false;
    }

    /// <summary>
    /// Saves the current page state to AppState for persistence across navigation
    /// </summary>
    private void SavePageState()
    {
        // Stores a normalized deep copy of the filter and list copies of the cached collections,
        // so later changes on the page do not alter the saved snapshot. IsCompactMode is written
        // next to ViewMode because RestorePageState falls back to it when ViewMode is empty.
        var filterCopy = searchFilter.DeepCopy();
        NormalizeTargetListFilter(filterCopy);

        SessionData.TargetSearchState = new TargetSearchState
        {
            Filter = filterCopy,
            HasSearched = hasSearched,
            AutoSearchOnQuickFilter = autoSearchOnQuickFilter,
            IsCompactMode = _viewMode == "compact",
            ViewMode = _viewMode,
            HideImages = _hideImages,
            CurrentSortField = currentSortField,
            SortAscending = sortAscending,
            CurrentPage = currentPage,
            PageSize = pageSize,
            CachedAllFilteredResults = allFilteredResults.ToList(),
            CachedTargetListItems = allTargetListItems.ToList(),
            CachedTargetLists = availableTargetLists.ToList(),
            LastUpdated = DateTime.UtcNow
        };
    }

    public async Task SetPageSizeAsync(int newPageSize)
    {
        // A positive ForcedPageSize replaces the requested size; with a forced size of 10, a
        // request for 50 becomes 10, and if 10 is already in use nothing happens.
        var effectivePageSize = ForcedPageSize.HasValue && ForcedPageSize.Value > 0
            ? ForcedPageSize.Value
            : newPageSize;

        if (effectivePageSize <= 0 || effectivePageSize == pageSize)
            return;

        // Any change of page size reloads from page 1.
        await OnLoadData((1, effectivePageSize));
    }

    public async Task GoToNextPageAsync()
    {
        // Does nothing on the last page, so currentPage + 1 never goes past the end.
        if (!CanGoToNextPage)
            return;

        await OnLoadData((currentPage + 1, pageSize));
    }

    public async Task GoToPreviousPageAsync()
    {
        if (!CanGoToPreviousPage)
            return;

        await OnLoadData((currentPage - 1, pageSize));
    }

    /// <summary>
    /// A null update is ignored. Otherwise the target is merged, the current page slice is rebuilt
    /// and the page re-renders.
    /// </summary>
    public Task ApplyExternalTargetUpdateAsync(Blazor.Model.ViewModel.TargetSearchResult updatedTarget)
    {
        if (updatedTarget == null)
            return Task.CompletedTask;

        HandleTargetUpdated(updatedTarget);
        LoadCurrentPage();
        return InvokeAsync(StateHasChanged);
    }

    public async Task RefreshSearchAsync()
    {
        // Target lists and items are reloaded first, so the search that follows uses fresh list
        // data.
        await LoadTargetListsAndItems();

        if (hasSearched)
        {
            await HandleSearch();
        }
        else
        {
            await LoadAllTargetsInitially();
        }
    }

    /// <summary>
    /// Notifies the parent without awaiting: visible results go out first as a copied list, then
    /// the pagination change. Each call happens only when a handler is bound.
    /// </summary>
    private void QueuePaginationNotifications()
    {
        _ = InvokeAsync(async () =>
        {
            if (OnVisibleResultsChanged.HasDelegate)
            {
                await OnVisibleResultsChanged.InvokeAsync(searchResults.ToList());
            }

            if (OnPaginationChanged.HasDelegate)
            {
                await OnPaginationChanged.InvokeAsync();
            }
        });
    }

    /// <summary>
    /// Only a TargetSearchFilterDto replaces the filter; any other filter type reruns the search
    /// with the current filter unchanged.
    /// </summary>
    private async Task OnFilterChanged(DeepSkyObjectSearchFilterDto updatedFilter)
    {
        // DeepSkyObjectSearchFilter.Changed always passes TargetSearchFilterDto
        if (updatedFilter is TargetSearchFilterDto targetFilter)
        {
            searchFilter = targetFilter.DeepCopy();
        }

        await HandleSearch();

        // Saves after the search so the stored state includes the new results.
        SavePageState();
    }

    private async Task OnResetFilters()
    {
        // State is saved before the search, so the stored state already holds the cleared filter
        // even if the search fails.
        searchFilter.Reset();
        searchFilter.TargetListIds = [];
        searchResults.Clear();
        hasSearched = false;
        SavePageState();

        await HandleSearch();
    }

    private void ToggleMobileFilter()
    {
        _showMobileFilter = !_showMobileFilter;
    }

    private void CloseMobileFilter()
    {
        _showMobileFilter = false;
    }

    private async Task ApplyFiltersAndCloseMobile()
    {
        // The overlay stays open until the search has finished.
        await HandleSearch();
        CloseMobileFilter();
    }

    // Sidebar filter toggle for desktop
    private void ToggleFilterSidebar()
    {
        _hideFilterSidebar = !_hideFilterSidebar;
        StateHasChanged();
    }

    /// <summary>
    /// In embedded sky-atlas mode on mobile the filter opens as the overlay; in every other case
    /// the desktop sidebar is toggled.
    /// </summary>
    private void OpenFilterUi()
    {
        if (SkyAtlasIntegration && _isMobileLayout)
        {
            _showMobileFilter = true;
            StateHasChanged();
            return;
        }

        ToggleFilterSidebar();
    }

    /// <summary>
    /// True if any criterion is set. A target list selection only counts when it is a strict subset
    /// of the available lists.
    /// </summary>
    private bool HasActiveFilters()
    {
        // Check if any filter is active
        if (!string.IsNullOrWhiteSpace(searchFilter.SearchTerm)
            || IsTargetListFilterActive()
            || (searchFilter.ObservatoryIds?.Any() ?? false)
            || (searchFilter.EquipmentIds?.Any() ?? false)
            || searchFilter.MinPriority.HasValue
            || searchFilter.MaxPriority.HasValue
            || (searchFilter.ObjectTypes?.Any() ?? false)
            || (searchFilter.CameraFilters?.Any() ?? false)
            || searchFilter.MinMagnitude.HasValue
            || searchFilter.MaxMagnitude.HasValue)
            return true;

        return false; // No active filters
    }

    private bool IsTargetListFilterActive()
    {
        // With 3 lists available, 2 selected counts as active; 3 selected or none selected does
        // not.
        return (searchFilter.TargetListIds?.Any() ?? false)
            && searchFilter.TargetListIds.Count < availableTargetLists.Count;
    }

    /// <summary>
    /// Selecting every list means no restriction, so it is stored as an empty list. When no lists
    /// are loaded, the selection is left as it is.
    /// </summary>
    private void NormalizeTargetListFilter(TargetSearchFilterDto filter)
    {
        filter.TargetListIds ??= [];
        if (availableTargetLists.Any() && filter.TargetListIds.Count >= availableTargetLists.Count)
        {
            filter.TargetListIds.Clear();
        }
    }

    private string GetFilterSidebarClasses()
    {
        // Always visible when not collapsed, hidden on mobile
        return "hidden md:flex md:flex-col md:w-80 overflow-hidden bg-white dark:bg-gray-900 border-r border-gray-200 dark:border-gray-700";
    }

    private string GetFilterSidebarStyle()
    {
        // The sticky, viewport-height sidebar is used only in the standalone desktop layout;
        // embedded and mobile layouts get no inline style.
        if (SkyAtlasIntegration || _isMobileLayout)
        {
            return string.Empty;
        }

        // The height is the viewport minus 4rem, so the sidebar scrolls on its own while the page
        // stays put.
        return "position: sticky; top: 0; align-self: flex-start; height: calc(100vh - 4rem);";
    }

    private string GetLayoutRootClasses()
    {
        // Embedded and mobile layouts fill their parent's height, while the desktop layout takes
        // its height from the inline style in GetLayoutRootStyle.
        if (SkyAtlasIntegration || _isMobileLayout)
        {
            return "flex h-full min-h-0 min-w-0 w-full overflow-hidden";
        }

        return "flex min-h-0 min-w-0 w-full items-stretch overflow-hidden";
    }

    private string GetLayoutRootStyle()
    {
        if (SkyAtlasIntegration || _isMobileLayout)
        {
            return string.Empty;
        }

        return "height: calc(100vh - 4rem);";
    }

    private string GetMainContentShellClasses()
    {
        if (SkyAtlasIntegration || _isMobileLayout)
        {
            return "flex-1 flex min-w-0 flex-col h-full min-h-0 overflow-hidden";
        }

        return "flex-1 flex min-w-0 min-h-0 h-full self-stretch flex-col overflow-hidden";
    }

    private string GetEffectiveViewMode()
    {
        return _viewMode;
    }

    private bool IsCompactLayoutMode()
    {
        return _viewMode == "compact";
    }

    private bool GetEffectiveShowCharts()
    {
        return _showCharts;
    }

    private bool GetEffectiveShowImagingPossibilities()
    {
        return _showImagingPossibilities;
    }

    private bool GetEffectiveAutoExpandCharts()
    {
        // Auto-expand applies only on a desktop host in normal or compact view, and only when
        // charts are shown and the auto-expand option is on.
        return ShouldShowDesktopMauiBookmarkAutoExpandOptions() && GetEffectiveShowCharts() && _autoExpandChartsDesktopMaui;
    }

    private bool GetEffectiveAutoExpandImagingPossibilities()
    {
        // Uses the same rule as the chart auto-expand, but for imaging possibilities.
        return ShouldShowDesktopMauiBookmarkAutoExpandOptions() && GetEffectiveShowImagingPossibilities() && _autoExpandImagingDesktopMaui;
    }

    // ── Responsive bookmark UI helpers ──────────────────────────────────────

    private bool ShouldForceCompactBookmarkMobileUi() => false;

    private bool ShouldHideBookmarkHeavyTogglesOnMobile()
        => _isMobileLayout && !SkyAtlasIntegration;

    /// <summary>
    /// True when the layout is not mobile and the code is not running in the browser.
    /// </summary>
    private bool IsDesktopMauiHost()
        => !_isMobileLayout && !OperatingSystem.IsBrowser();

    private bool ShouldShowDesktopMauiBookmarkAutoExpandOptions()
        => IsDesktopMauiHost() && (_viewMode == "normal" || _viewMode == "compact");

    /// <summary>
    /// The single-column view is used when embedded or on mobile.
    /// </summary>
    private bool GetEffectiveSingleColumnView() => SkyAtlasIntegration || _isMobileLayout;

    /// <summary>
    /// When the sidebar is hidden, the main content takes the full width; otherwise it takes the
    /// remaining flex space.
    /// </summary>
    private string GetMainContentClasses() =>
        _hideFilterSidebar
            ? "w-full"
            : "md:flex-1";

    private string GetControlsContainerClass() =>
        "flex flex-wrap flex-col sm:flex-row justify-between items-start sm:items-center gap-2 mt-1";

    private string GetViewModeButtonClass(string viewMode)
    {
        var baseClass = "e-small e-flat";
        // Appends e-active only to the button of the current view mode.
        return _viewMode == viewMode ? $"{baseClass} e-active" : baseClass;
    }

    /// <summary>
    /// The descending direction gets the primary style and the e-sorting-3 icon, while ascending
    /// uses e-sorting-2.
    /// </summary>
    private string GetSortDirectionButtonClass()
    {
        // Highlight button when descending
        return !sortAscending
            ? "am-action-btn am-action-btn--primary am-action-btn--icon"
            : "am-action-btn am-action-btn--icon";
    }

    private string GetSortDirectionIcon()
    {
        // Show different icon based on direction for clarity
        return !sortAscending ? "e-icons e-sorting-3" : "e-icons e-sorting-2";
    }

    /// <summary>
    /// Details is turned into normal on mobile before it is stored. The mode is then saved as a
    /// preference and in the page state.
    /// </summary>
    private async Task SetViewModeAsync(string viewMode)
    {
        _viewMode = _isMobileLayout && viewMode == "details" ? "normal" : viewMode;
        await UserPreferenceService.SetPreferenceAsync(BookmarkViewModeKey, _viewMode, alsoOnline: true);
        SavePageState();
        StateHasChanged();
    }

    private void ToggleImagesVisibility()
    {
        _hideImages = !_hideImages;
        SavePageState();
        StateHasChanged();
    }

    /// <summary>
    /// The current mode, or an enabled toggle, gets a check-mark prefix.
    /// </summary>
    private string GetBookmarkDisplayMenuText(string viewMode, string label) =>
        _viewMode == viewMode ? $"✓ {label}" : label;

    private static string GetBookmarkToggleMenuText(bool isEnabled, string label) =>
        isEnabled ? $"✓ {label}" : label;

    /// <summary>
    /// Items are produced lazily, so the check marks reflect the state at the moment the menu is
    /// enumerated. Expanded options add details view, charts and imaging, and the auto-expand group
    /// appears only on a desktop host in normal or compact view.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetMobileBookmarkActionItems(bool includeExpandedOptions)
    {
        yield return new AmDropdownItem { Id = "view-normal", Text = GetBookmarkDisplayMenuText("normal", localizer["Normal"]) };
        yield return new AmDropdownItem { Id = "view-compact", Text = GetBookmarkDisplayMenuText("compact", localizer["Compact"]) };

        if (includeExpandedOptions)
        {
            yield return new AmDropdownItem { Id = "view-details", Text = GetBookmarkDisplayMenuText("details", localizer["Details"]) };
        }

        yield return new AmDropdownItem { IsSeparator = true };
        yield return new AmDropdownItem { Id = "toggle-images", Text = GetBookmarkToggleMenuText(!_hideImages, localizer["Images"]) };

        if (includeExpandedOptions)
        {
            yield return new AmDropdownItem { Id = "toggle-charts", Text = GetBookmarkToggleMenuText(_showCharts, localizer["AltitudeChart"]) };
            yield return new AmDropdownItem { Id = "toggle-imaging", Text = GetBookmarkToggleMenuText(_showImagingPossibilities, localizer["ImagingPossibilities"]) };

            if (ShouldShowDesktopMauiBookmarkAutoExpandOptions())
            {
                yield return new AmDropdownItem { IsSeparator = true };
                yield return new AmDropdownItem { Id = "toggle-auto-expand-charts", Text = GetBookmarkToggleMenuText(_autoExpandChartsDesktopMaui, "Auto Expand Chart") };
                yield return new AmDropdownItem { Id = "toggle-auto-expand-imaging", Text = GetBookmarkToggleMenuText(_autoExpandImagingDesktopMaui, "Auto Expand Imaging") };
            }
        }
    }

    /// <summary>
    /// Unknown ids are ignored. Each toggle passes in the inverse of the current flag.
    /// </summary>
    private async Task HandleMobileBookmarkActionsSelected(string itemId)
    {
        switch (itemId)
        {
            case "view-normal":
                await SetViewModeAsync("normal");
                break;
            case "view-compact":
                await SetViewModeAsync("compact");
                break;
            case "view-details":
                await SetViewModeAsync("details");
                break;
            case "toggle-images":
                ToggleImagesVisibility();
                break;
            case "toggle-charts":
                await OnShowChartsChanged(!_showCharts);
                break;
            case "toggle-imaging":
                await OnShowImagingPossibilitiesChanged(!_showImagingPossibilities);
                break;
            case "toggle-auto-expand-charts":
                await OnAutoExpandChartsDesktopMauiChanged(!_autoExpandChartsDesktopMaui);
                break;
            case "toggle-auto-expand-imaging":
                await OnAutoExpandImagingDesktopMauiChanged(!_autoExpandImagingDesktopMaui);
                break;
        }
    }

    /// <summary>
    /// Turning charts on queues loads for the visible page; turning them off does not cancel loads
    /// already queued.
    /// </summary>
    private async Task OnShowChartsChanged(bool value)
    {
        _showCharts = value;
        await UserPreferenceService.SetPreferenceAsync(ShowChartsKey, value, alsoOnline: true);
        if (value)
        {
            QueueVisiblePageDataLoads();
        }
    }

    private async Task OnShowImagingPossibilitiesChanged(bool value)
    {
        _showImagingPossibilities = value;
        await UserPreferenceService.SetPreferenceAsync(ShowImagingPossibilitiesKey, value, alsoOnline: true);
        if (value)
        {
            QueueVisiblePageDataLoads();
        }
    }

    /// <summary>
    /// Loads are queued only when charts are also shown; the explicit re-render is there because
    /// this can be called from the dropdown handler.
    /// </summary>
    private async Task OnAutoExpandChartsDesktopMauiChanged(bool value)
    {
        _autoExpandChartsDesktopMaui = value;
        await UserPreferenceService.SetPreferenceAsync(AutoExpandChartsDesktopMauiKey, value, alsoOnline: true);
        if (value && GetEffectiveShowCharts())
        {
            QueueVisiblePageDataLoads();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Works the same way as the chart auto-expand handler, but for the imaging possibilities.
    /// </summary>
    private async Task OnAutoExpandImagingDesktopMauiChanged(bool value)
    {
        _autoExpandImagingDesktopMaui = value;
        await UserPreferenceService.SetPreferenceAsync(AutoExpandImagingDesktopMauiKey, value, alsoOnline: true);
        if (value && GetEffectiveShowImagingPossibilities())
        {
            QueueVisiblePageDataLoads();
        }

        StateHasChanged();
    }

    private string GetImageToggleButtonClass()
    {
        return _hideImages ? "e-small e-flat" : "e-small e-flat e-primary";
    }

    /// <summary>
    /// Re-sorts before saving, so the stored sort direction matches what is shown.
    /// </summary>
    private async Task ToggleSortDirection()
    {
        sortAscending = !sortAscending;
        await ApplySorting();
        SavePageState();
        StateHasChanged();
    }

    /// <summary>
    /// Handle apply coordinates from chart context menu - saves RA, Dec, PA, and mosaic settings to database
    /// </summary>
    private async Task HandleApplyCoordinates(Blazor.Model.ViewModel.TargetSearchResult target)
    {
        // If no list item has the target's id, nothing is saved and no error is reported. The
        // local view is updated only after the save succeeds, and any exception is written to the
        // console without being rethrown.
        try
        {
            var listItem = allTargetListItems.FirstOrDefault(i => i.Id == target.Id);
            if (listItem != null)
            {
                listItem.RightAscension = target.RightAscension;
                listItem.Declination = target.Declination;
                listItem.PA = target.PA;
                listItem.IsMosaic = target.IsMosaic;
                listItem.MosaicPanelsX = target.MosaicPanelsX;
                listItem.MosaicPanelsY = target.MosaicPanelsY;
                listItem.MosaicOverlapPercent = target.MosaicOverlapPercent;
                listItem.MosaicUseRotator = target.MosaicUseRotator;
                await TargetListItemService.UpdateTargetListItemAsync(listItem);

                HandleTargetUpdated(target);
                // A 2x3 mosaic adds ", Mosaic: 2x3" to the console message.
                var mosaicInfo = target.IsMosaic
                    ? $", Mosaic: {target.MosaicPanelsX}x{target.MosaicPanelsY}"
                    : "";
                Console.WriteLine($"Updated target {target.Name}: RA={target.RightAscension:F4}h, Dec={target.Declination:F4}°, PA={target.PA:F1}°{mosaicInfo}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating target coordinates: {ex.Message}");
        }
    }
}
