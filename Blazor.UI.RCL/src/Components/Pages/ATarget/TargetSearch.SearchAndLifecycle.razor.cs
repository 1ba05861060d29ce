/*
 * Runs the target search page from start-up through searching and paging. On init it sets the page
 * size from layout and any forced size, reads view preferences, and loads target lists and items
 * from the session cache or the service. If RestorePageState reports false, it projects all items
 * into sorted results. Searches filter the full item set, optionally narrow it by observability,
 * then project and sort it into allFilteredResults. LoadCurrentPage slices that in-memory list for
 * the visible page, and callers then queue background chart and imaging loads for that page and
 * save page state.
 */
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Cropper.Blazor.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Notifications;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

/// <summary>
/// Comprehensive target search interface with filters, datagrid, and target visibility calculations
/// </summary>
public partial class TargetSearch : ApplicationComponentBase
{
    #region Parameters
    [Parameter] public bool SkyAtlasIntegration { get; set; } = false;
    [Parameter] public bool HideFilterSidebar { get; set; } = false;
    [Parameter] public EventCallback<DeepSkyObjectDto> OnCenterDSO { get; set; }
    [Parameter] public EventCallback<DeepSkyObjectDto> OnViewDSODetails { get; set; }
    [Parameter] public EventCallback<TargetSearchResult> OnApplyTargetToSkyAtlas { get; set; }
    /// <summary>
    /// Optional host-supplied delegates; when left null, no coordinate source is provided through
    /// them.
    /// </summary>
    [Parameter] public Func<Task<(double RightAscension, double Declination)>>? GetCurrentCoordinates { get; set; }
    [Parameter] public Func<Guid, Task<(double RightAscension, double Declination)?>>? GetEquipmentCoordinates { get; set; }
    [Parameter] public EventCallback OnPaginationChanged { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<TargetSearchResult>> OnVisibleResultsChanged { get; set; }
    /// <summary>
    /// When positive, it overrides both the mobile page size set in OnInitializedAsync and any page
    /// size requested through OnLoadData. Zero, negative or null values are ignored.
    /// </summary>
    [Parameter] public int? ForcedPageSize { get; set; }
    #endregion

    #region Search and Results State
    public int CurrentPage => currentPage;
    public int CurrentPageSize => pageSize;
    /// <summary>
    /// Never reports fewer than one page, so navigation has a valid upper bound with no results.
    /// For example, totalCount 0 gives totalPages 0 but EffectiveTotalPages 1, so CanGoToNextPage
    /// is false on page 1.
    /// </summary>
    public int EffectiveTotalPages => Math.Max(1, totalPages);
    public bool CanGoToPreviousPage => currentPage > 1;
    public bool CanGoToNextPage => currentPage < EffectiveTotalPages;
    public bool IsSearchLoading => isLoading;

    /// <summary>
    /// If the target has no resolvable DSO, chart data is looked up under Guid.Empty instead of a
    /// real object id.
    /// </summary>
    private Func<TargetSearchResult, BatchChartDataResponseDto?> GetChartDataForTargetFunc =>
        (target) => GetChartDataForTarget(GetDSOForTarget(target)?.Id ?? Guid.Empty);

    /// <summary>
    /// These delegate-valued properties let markup pass the lookups below as callbacks. Each getter
    /// builds a new delegate every time it is read.
    /// </summary>
    private Func<TargetSearchResult, List<DailyImagingPossibility>?> GetImagingPossibilitiesForTargetFunc =>
        GetImagingPossibilitiesForTarget;

    private Func<Guid, bool> IsLoadingImagingPossibilitiesFunc => IsLoadingImagingPossibilities;

    private Func<Guid, bool> ShouldShowLoadFullYearButtonFunc => ShouldShowLoadFullYearButton;

    /// <summary>
    /// The three filter-related lambdas all key off the target's RelevantFilters rather than the
    /// target itself.
    /// </summary>
    private Func<TargetSearchResult, IReadOnlyList<string>> GetAllowedFiltersForTargetFunc =>
        (target) => GetAllowedFilterNamesForTarget(target.RelevantFilters);

    private Func<TargetSearchResult, IReadOnlyList<string>> GetMissingMoonAvoidanceFiltersForTargetFunc =>
        (target) => GetMissingMoonAvoidanceFiltersForTarget(target.RelevantFilters);

    private Func<TargetSearchResult, Dictionary<string, MoonAvoidanceProfileDto>> GetFilterProfilesByNameForTargetFunc =>
        (target) => GetFilterProfilesByNameForTarget(target.RelevantFilters);
    #endregion

    #region Lifecycle Methods
    /// <summary>
    /// Always use manual imaging loading because the Blazor browser runtime is single-threaded.
    /// </summary>
    private bool UseManualImagingLoadInBrowser => OperatingSystem.IsBrowser();

    protected override async Task OnInitializedAsync()
    {
        var totalSw = Stopwatch.StartNew();
        Logger.LogWarning("[TargetSearch] ========== OnInitializedAsync START ==========");

        await base.OnInitializedAsync();

        // Page size is set in two steps: mobile first forces 12, then a positive ForcedPageSize
        // overrides that. For example, mobile with ForcedPageSize 20 ends at 20.
        _isMobileLayout = await PlatformDetectionService.IsMobilePlatformAsync();
        if (_isMobileLayout)
        {
            pageSize = 12;
        }

        if (ForcedPageSize.HasValue && ForcedPageSize.Value > 0)
        {
            pageSize = ForcedPageSize.Value;
        }

        // The parameter is copied into a field, so HandleSearch can collapse the sidebar later
        // without writing to the parameter.
        _hideFilterSidebar = HideFilterSidebar;
        var sw = Stopwatch.StartNew();
        // Charts and imaging sections default to off on mobile and on elsewhere; stored
        // preferences win over these defaults.
        var defaultShowHeavySections = !_isMobileLayout;
        var defaultViewMode = _isMobileLayout ? "compact" : "normal";
        _viewMode = await UserPreferenceService.GetPreferenceAsync(BookmarkViewModeKey, defaultViewMode);
        // The "details" view mode is not used on mobile, so a stored "details" preference is
        // downgraded to "normal".
        if (_isMobileLayout && _viewMode == "details")
        {
            _viewMode = "normal";
        }
        _showCharts = await UserPreferenceService.GetPreferenceAsync(ShowChartsKey, defaultShowHeavySections);
        _showImagingPossibilities = await UserPreferenceService.GetPreferenceAsync(ShowImagingPossibilitiesKey, defaultShowHeavySections);
        // The auto-expand preferences are read only on a desktop MAUI host. On other hosts those
        // fields keep their initial values.
        if (IsDesktopMauiHost())
        {
            _autoExpandChartsDesktopMaui = await UserPreferenceService.GetPreferenceAsync(AutoExpandChartsDesktopMauiKey, false);
            _autoExpandImagingDesktopMaui = await UserPreferenceService.GetPreferenceAsync(AutoExpandImagingDesktopMauiKey, false);
        }
        Logger.LogWarning("[TargetSearch] LoadPreferences: {ElapsedMs}ms", sw.ElapsedMilliseconds);

        sw.Restart();
        // Moon avoidance assignments are loaded before the target lists and items, and both finish
        // before any results are projected.
        await EnsureMoonAvoidanceAssignmentsLoadedAsync();
        await LoadTargetListsAndItems();
        Logger.LogWarning("[TargetSearch] LoadTargetListsAndItems: {ElapsedMs}ms (loaded {Count} items)", sw.ElapsedMilliseconds, allTargetListItems.Count);

        // Only load initial data if we didn't restore state
        if (!RestorePageState())
        {
            sw.Restart();
            await LoadAllTargetsInitially();
            Logger.LogWarning("[TargetSearch] LoadAllTargetsInitially: {ElapsedMs}ms", sw.ElapsedMilliseconds);
        }

        Logger.LogWarning("[TargetSearch] ========== OnInitializedAsync TOTAL: {ElapsedMs}ms ==========", totalSw.ElapsedMilliseconds);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The JavaScript layout check runs only once, after the first render.
        if (!firstRender)
        {
            return;
        }

        try
        {
            // The browser's screen check can disagree with the platform detection done during
            // init. If it does, the field is updated and a re-render is requested, but pageSize
            // keeps the value chosen in OnInitializedAsync.
            var mobileLayout = await JSRuntime.InvokeAsync<bool>("window.isMobileScreen");
            if (_isMobileLayout != mobileLayout)
            {
                _isMobileLayout = mobileLayout;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            // If interop fails, the layout flag from init is kept and the failure is logged only
            // at debug level.
            Logger.LogDebug(ex, "Unable to resolve mobile layout state for target search");
        }
    }

    /// <summary>
    /// Load target lists and their items in parallel
    /// </summary>
    private async Task LoadTargetListsAndItems()
    {
        try
        {
            // The session cache is used only when both the lists and the items are present and
            // non-empty. If either is empty, both are fetched again from the service.
            isInitialLoading = true;

            // Check if we have cached target lists and items in session state
            if (SessionData.TargetSearchState?.CachedTargetLists != null &&
                SessionData.TargetSearchState.CachedTargetLists.Count > 0 &&
                SessionData.TargetSearchState?.CachedTargetListItems != null &&
                SessionData.TargetSearchState.CachedTargetListItems.Count > 0)
            {
                // Load from cache
                availableTargetLists = SessionData.TargetSearchState.CachedTargetLists.ToList();
                // SessionData.TargetLists is assigned on both the cached and the fetched path, so
                // other pages see the same list either way.
                SessionData.TargetLists = availableTargetLists;
                allTargetListItems = SessionData.TargetSearchState.CachedTargetListItems.ToList();

                // The finally block still runs on this early return, so isInitialLoading is reset.
                return; // Early return if cached data is available
            }

            // No valid cached data, load from the service
            var targetListsTask = TargetListService.GetUserTargetListsAsync();
            // Both requests start before either is awaited, so they run concurrently. Reading
            // Result afterwards does not block, because WhenAll has completed.
            var itemsTask = TargetListService.GetAllTargetListItemsAsync();

            await Task.WhenAll(targetListsTask, itemsTask);

            availableTargetLists = targetListsTask.Result.ToList();
            SessionData.TargetLists = availableTargetLists;
            allTargetListItems = itemsTask.Result.ToList();

            // The cache is written only when a TargetSearchState object already exists. Copies are
            // stored via ToList, so later changes to the component's lists don't alter the cached
            // collections.
            if (SessionData.TargetSearchState != null)
            {
                SessionData.TargetSearchState.CachedTargetListItems = allTargetListItems.ToList();
                SessionData.TargetSearchState.CachedTargetLists = availableTargetLists.ToList();
                SessionData.TargetSearchState.LastUpdated = DateTime.UtcNow;
            }
        }
        catch (Exception ex)
        {
            // On failure, availableTargetLists and allTargetListItems keep whatever they held
            // before, and the error is only written to the console.
            Console.WriteLine($"Error loading target lists: {ex.Message}");
        }
        finally
        {
            isInitialLoading = false;
        }
    }
    /// <summary>
    /// Load all targets initially with pagination
    /// </summary>
    private async Task LoadAllTargetsInitially()
    {
        var sw = Stopwatch.StartNew();
        Logger.LogWarning("[TargetSearch] LoadAllTargetsInitially START");

        try
        {
            // The unfiltered working set is a copy of every loaded item.
            currentFilteredTargetItems = allTargetListItems.ToList();

            var convertSw = Stopwatch.StartNew();
            // The initial load always sorts by Name, using the current sortAscending direction and
            // ignoring currentSortField.
            allFilteredResults = await TargetSearchExecutionService.ProjectAsync(
                currentFilteredTargetItems,
                TargetSortField.Name,
                sortAscending);
            Logger.LogWarning("[TargetSearch] Project+Sort: {ElapsedMs}ms ({Count} results)", convertSw.ElapsedMilliseconds, allFilteredResults.Count);

            // In the browser, more than 100 results switch "normal" view to "compact". Other modes
            // are left alone, and 100 or fewer results keep "normal".
            if (OperatingSystem.IsBrowser() && allFilteredResults.Count > 100 && _viewMode == "normal")
            {
                _viewMode = "compact";
                Logger.LogWarning(
                    "[TargetSearch] Enabled compact mode automatically for WASM bookmark result set of {Count}",
                    allFilteredResults.Count);
            }

            totalCount = allFilteredResults.Count;
            // Pages are rounded up: for example, 25 results at page size 12 gives Ceiling(2.08) =
            // 3 pages, and 0 results gives 0 pages.
            totalPages = (int)Math.Ceiling((double)totalCount / pageSize);
            currentPage = 1;

            // Yields once before slicing and rendering the first page.
            await Task.Yield();

            var loadPageSw = Stopwatch.StartNew();
            LoadCurrentPage();
            Logger.LogWarning("[TargetSearch] LoadCurrentPage: {ElapsedMs}ms", loadPageSw.ElapsedMilliseconds);

            hasSearched = true;

            var renderSw = Stopwatch.StartNew();
            // The page is rendered first. Only then are background loads queued for the visible
            // rows and the page state saved.
            StateHasChanged();
            Logger.LogWarning("[TargetSearch] StateHasChanged: {ElapsedMs}ms", renderSw.ElapsedMilliseconds);

            QueueVisiblePageDataLoads();
            SavePageState();

            Logger.LogWarning("[TargetSearch] LoadAllTargetsInitially COMPLETE: {ElapsedMs}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "[TargetSearch] Error loading initial targets");
        }
    }

    /// <summary>
    /// Perform search with current filter
    /// </summary>
    private async Task HandleSearch()
    {
        // The visible page is emptied and the loading flag set. The yields around StateHasChanged
        // let that "Searching" state render before filtering begins.
        isLoading = true;
        hasSearched = true;
        searchResults.Clear();
        await Task.Yield();
        StateHasChanged();
        await Task.Yield(); // Ensure 'Searching' state is rendered before heavy work

        try
        {
            // Attribute filtering always runs on all items. The observability filter is applied to
            // its output only when the filter contains observability criteria.
            var filteredItems = TargetSearchService.HasObservabilityFilters(searchFilter)
                ? (await TargetSearchService.ApplyObservabilityFilteringAsync(
                        await TargetSearchExecutionService.FilterAsync(allTargetListItems, searchFilter),
                        searchFilter)).ToList()
                : await TargetSearchExecutionService.FilterAsync(allTargetListItems, searchFilter);

            await Task.Yield();

            currentFilteredTargetItems = filteredItems;

            // Unlike the initial load, search results are sorted by the currently selected sort
            // field.
            allFilteredResults = await TargetSearchExecutionService.ProjectAsync(
                currentFilteredTargetItems,
                currentSortField,
                sortAscending);
            if (OperatingSystem.IsBrowser() && allFilteredResults.Count > 100 && _viewMode == "normal")
            {
                _viewMode = "compact";
                Logger.LogWarning(
                    "[TargetSearch] Enabled compact mode automatically for WASM filtered bookmark result set of {Count}",
                    allFilteredResults.Count);
            }
            totalCount = allFilteredResults.Count;
            totalPages = (int)Math.Ceiling((double)totalCount / pageSize);
            // Every new search resets paging to page 1.
            currentPage = 1;

            LoadCurrentPage();

            // Count targets that already have DSO data
            var withDso = allFilteredResults.Count(t => t.DeepSkyObject != null);
            Console.WriteLine($"Found {allFilteredResults.Count} total targets, {withDso} have DSO data");

            QueueVisiblePageDataLoads();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error performing search: {ex.Message}");
        }
        finally
        {
            // The loading flag is cleared, the sidebar collapsed and the state saved even when the
            // search throws.
            isLoading = false;

            // Collapse filter sidebar after search when in Sky Atlas integration
            if (SkyAtlasIntegration && !_hideFilterSidebar)
            {
                // In Sky Atlas mode the sidebar is hidden after the first search; if it is already
                // hidden, nothing changes.
                _hideFilterSidebar = true;
            }

            // Save state
            SavePageState();

            await InvokeAsync(StateHasChanged);
        }
    }

    private void HandleClearFilters()
    {
        // The filter is replaced and the working item set reverts to all items.
        // allFilteredResults, totalCount and totalPages are not changed here.
        searchFilter = new TargetSearchFilterDto();

        // Filter is reset - show all targets
        currentFilteredTargetItems = allTargetListItems.ToList();

        // Explicitly clear cache dictionaries
        searchResults.Clear();
        // Clearing these caches means chart and imaging data are fetched again when next
        // requested.
        _chartDataCache.Clear();
        _imagingPossibilitiesCache.Clear();
        _imagingLoadingStates.Clear();
        _showFullYearButtons.Clear();

        hasSearched = false;

        // Update session state
        SavePageState();
    }
    /// <summary>
    /// Load current page using allFilteredResults
    /// </summary>
    private void LoadCurrentPage()
    {
        // Slices one page out of the in-memory results. For example, page 3 at size 12 skips 24
        // and takes items 24 to 35; a page past the end yields an empty list.
        var skip = (currentPage - 1) * pageSize;

        searchResults = allFilteredResults
            .Skip(skip)
            .Take(pageSize)
            .ToList();

        // Pagination notifications are queued on every slice, including ones triggered during
        // search and initial load.
        QueuePaginationNotifications();
    }

    private async Task OnLoadData((int page, int pageSize) request)
    {
        var sw = Stopwatch.StartNew();
        Logger.LogWarning("[TargetSearch] OnLoadData START - Page {Page}, PageSize {PageSize}", request.page, request.pageSize);
        
        // A positive ForcedPageSize takes precedence over the size requested through OnLoadData.
        var effectivePageSize = ForcedPageSize.HasValue && ForcedPageSize.Value > 0
            ? ForcedPageSize.Value
            : request.pageSize;

        var pageSizeChanged = effectivePageSize != pageSize;
        
        currentPage = request.page;
        pageSize = effectivePageSize;
        // totalPages is recomputed only when the size changes; the requested page number is used
        // as given. For example, 30 results going from size 12 to 24 takes totalPages from 3 to 2.
        if (pageSizeChanged)
        {
            totalPages = (int)Math.Ceiling((double)totalCount / pageSize);
        }

        var loadPageSw = Stopwatch.StartNew();
        LoadCurrentPage();
        Logger.LogWarning("[TargetSearch] LoadCurrentPage: {ElapsedMs}ms", loadPageSw.ElapsedMilliseconds);

        var renderSw = Stopwatch.StartNew();
        StateHasChanged();
        Logger.LogWarning("[TargetSearch] StateHasChanged: {ElapsedMs}ms", renderSw.ElapsedMilliseconds);

        QueueVisiblePageDataLoads();
        SavePageState();

        Logger.LogWarning("[TargetSearch] OnLoadData COMPLETE: {ElapsedMs}ms", sw.ElapsedMilliseconds);
    }

    private TargetSearchFilterDto CreateFilterFromCurrentState()
    {
        return searchFilter.DeepCopy();
    }

    private void ToggleCameraFilter(ECameraFilter filter, bool isChecked)
    {
        if (isChecked)
        {
            // The Contains check keeps a filter from being added twice. Unchecking a filter that
            // isn't present leaves the collection unchanged.
            if (!searchFilter.CameraFilters.Contains(filter))
                searchFilter.CameraFilters.Add(filter);
        }
        else
        {
            searchFilter.CameraFilters.Remove(filter);
        }
    }

    private async Task ViewDSODetails(TargetSearchResult target)
    {
        // The navigation context records which page to return to, depending on whether the
        // component is hosted in the Sky Atlas.
        if (SkyAtlasIntegration)
        {
            SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
            {
                SourcePage = "SkyAtlas",
                SourceTitle = "Sky Atlas",
                SourceUrl = "/sky-atlas",
                TargetName = target.Name
            };
        }
        else
        {
            SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
            {
                SourcePage = "TargetSearch",
                SourceTitle = "Bookmarks",
                SourceUrl = "/targets/search",
                TargetName = target.Name
            };
        }

        // Set current DSO and coordinates
        SessionData.CurrentTargetDso = GetDSOForTarget(target);
        // RightAscension is multiplied by 15 to turn hours into degrees. For example, 5.5 becomes
        // 82.500000, with both coordinates formatted to six decimals.
        NavigationManager.NavigateTo($"/object/coordinates/{target.RightAscension * 15:F6}/{target.Declination:F6}", forceLoad: false);
    }
    private DateTime GetChartStartTime()
    {
        // When no astronomical data is set, today's date is used.
        var obsDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
        return obsDate.Date.AddHours(12); // 12:00 noon
    }

    private DateTime GetChartEndTime()
    {
        var obsDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
        // The chart window runs 24 hours from noon to the next noon, so one night falls in the
        // middle.
        return obsDate.Date.AddHours(36); // 12:00 noon next day (24*60 minutes later than start)
    }

    /// <summary>
    /// Queue background loading of chart data and imaging possibilities for the targets on the visible page.
    /// </summary>
    private void QueueVisiblePageDataLoads()
    {
        // A snapshot of the page is taken, so background loads keep working on these targets even
        // if searchResults is replaced by a later page change.
        var currentPageTargets = searchResults.ToList();

        if (!currentPageTargets.Any())
            return;

        if (GetEffectiveShowCharts())
        {
            // The missing count is only logged. LoadChartDataInBackground receives every target on
            // the page.
            var missingChartsCount = currentPageTargets.Count(t => !_chartDataCache.ContainsKey(t.Id));
            Logger.LogWarning("[TargetSearch] Queueing chart data for {Count} visible targets", missingChartsCount);
            // The background load is dispatched and not awaited, so this method returns before any
            // chart data arrives.
            InvokeAsync(async () => await LoadChartDataInBackground(currentPageTargets));
        }
        if (GetEffectiveShowImagingPossibilities())
        {
            var missingImagingCount = currentPageTargets.Count(t => !_imagingPossibilitiesCache.ContainsKey(t.Id));
            // In the browser, imaging possibilities are not preloaded; this return ends the method
            // after any chart load has already been queued.
            if (UseManualImagingLoadInBrowser)
            {
                Logger.LogWarning("[TargetSearch] Skipping automatic imaging possibilities preload in browser for {Count} visible targets", missingImagingCount);
                return;
            }

            Logger.LogWarning("[TargetSearch] Queueing imaging possibilities for {Count} visible targets", missingImagingCount);
            InvokeAsync(async () => await LoadInitialImagingPossibilitiesForTargets());
        }
    }
    #endregion
}
