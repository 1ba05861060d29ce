/*
 * Renders and drives a deep sky object search page: a filter panel (desktop sidebar, mobile
 * overlay or embedded panel), a search box, quick sort controls, and a list or grid of paged
 * results with altitude chart data. User events and a parent's public calls all end in LoadPage.
 * LoadPage sends the filter to the search API, caches each returned page and its chart data
 * locally, and publishes filter and response to SessionData, from which every rendered result is
 * read. Chart data a response lacks is computed afterwards by a browser worker or the C# astronomy
 * service. Session events for catalogue status, observatory or date changes and seasonal cache
 * progress re-render the page or rerun the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Blazor.Model.SessionData;
using Blazor.Services.Api;
using Blazor.Services.Api.Common.Interfaces;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Services.Astronomy.Interfaces;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using InputEventArgs = Syncfusion.Blazor.Inputs.InputEventArgs;


namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search
{
    /// <summary>
    /// Deep sky object search component with filter panel, sorting, paging and list/grid results
    /// </summary>
    public class DeepSkyObjectsSearch : ApplicationComponentBase, IDisposable
    {
        #region Fields
        
        /// <summary>
        /// True while a search or page load is in flight. It replaces the results area with a
        /// spinner and a Cancel button and hides the results toolbar. LoadPage clears it in its
        /// finally block, and CancelSearch clears it at once.
        /// </summary>
        private bool isLoading;
        private SfTextBox searchBox;
        private ElementReference resultsContainer;
        /// <summary>
        /// Set while LoadPage waits on the search API. It is cleared after a successful load, by
        /// TriggerOnSearchDoneCallback, and by RestoreFromSharedSearchStateAsync.
        /// </summary>
        private bool isSearching;
        public bool _showFilterPanel = false;
        /// <summary>
        /// Filled once, after the first render, from a JavaScript screen check. When true the
        /// layout root uses full height and single-column view is forced through
        /// GetEffectiveSingleColumnView.
        /// </summary>
        private bool _isMobileLayout;
        /// <summary>
        /// Chooses the grid results component over the list. It is read from and written to the
        /// user preference key DSOSearchIsGridView.
        /// </summary>
        private bool _isGridView = false;

        // Cancellation support
        private CancellationTokenSource? _cancellationTokenSource;
        
        // Track if we're using server-side cached metadata
        private bool _hasServerCachedMetadata = false;
        /// <summary>
        /// Set from the total of a restored session response, and zeroed when an observatory or
        /// date change forces a fresh search.
        /// </summary>
        private int _originalTotalCount = 0; // Store the original total count before page modifications
        private DialogYesNo dialogYesNo;
        private string yesNoContent;
        /// <summary>
        /// Identifier handed to DeleteSavedFilterAsync when the yes/no dialog is confirmed.
        /// </summary>
        private Guid currentFilterId;
        /// <summary>
        /// Last DeepSkyObjectFilterContent instance captured during rendering. The overlay instance
        /// and the sidebar instance both write here, and OnSidebarStateChanged refreshes the
        /// sliders of whichever one was captured last.
        /// </summary>
        private DeepSkyObjectFilterContent _filterContentComponent;
        private ElementReference mainContentArea;
        /// <summary>
        /// Driven by the JavaScript scroll listener through OnScrollPositionChanged. While results
        /// exist it adds elevation classes to the desktop sidebar.
        /// </summary>
        private bool _isFilterSticky = false;
        /// <summary>
        /// Seasonal cache building flag seen on the previous status event.
        /// OnSeasonalObservabilityCacheStatusChanged compares it with the new status to detect the
        /// moment a build finishes.
        /// </summary>
        private bool _seasonalCacheWasBuilding = false;
        /// <summary>
        /// Set when a seasonal cache build finishes while a load is still running. The finally
        /// block of LoadPage consumes it and loads the page once more after the current load ends.
        /// </summary>
        private bool _pendingSeasonalSearchRefresh = false;
        /// <summary>
        /// Search identifier that the cached pages belong to. LoadPage compares it with
        /// _currentFilter.SearchId and drops every local cache when the two differ.
        /// </summary>
        private string? _currentSearchId;
        /// <summary>
        /// Opens the overlay filter panel. In SkyAtlas mode the panel is also shown whenever
        /// HideFilterSidebar is false.
        /// </summary>
        private bool _showMobileFilter;

        /// <summary>
        /// 1-based page shown now. LoadPage copies it into the filter's Page unless the caller asks
        /// it to keep the filter's own paging.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Marks a load as page 1 of a new search. LoadPage sets it only on the page-1 path without
        /// a sort or size change. TriggerOnSearchDoneCallback uses it so that all-results mode
        /// sends the full set once per search.
        /// </summary>
        private bool _isInitialSearch = true;
        /// <summary>
        /// Working filter bound to the search box, the sort controls and both filter panels. After
        /// each load it is handed to SessionData together with the response.
        /// </summary>
        private DeepSkyObjectSearchFilterDto _currentFilter = new DeepSkyObjectSearchFilterDto();
        /// <summary>
        /// Result lists keyed by page number for the current search id. LoadPage shows a visited
        /// page again from here without a request, and any new search, sort or page size change
        /// clears it.
        /// </summary>
        private readonly Dictionary<int, List<DeepSkyObjectSearchResultDto>> _pageCache = new Dictionary<int, List<DeepSkyObjectSearchResultDto>>();
        /// <summary>
        /// Chart data keyed by DSO id, merged from search responses and background loads. It is
        /// copied into responses rebuilt from the page cache, and it is checked to find results
        /// that still lack charts.
        /// </summary>
        private readonly Dictionary<Guid, BatchChartDataResponseDto> _chartDataCache = new Dictionary<Guid, BatchChartDataResponseDto>();
        /// <summary>
        /// Client-side metadata list. When it is non-empty it supplies DisplayTotalCount and
        /// decides CanGoToNextPage in the branch without server-cached metadata.
        /// </summary>
        private List<DeepSkyObjectMetadataDto> _allMatchingMetadata = new List<DeepSkyObjectMetadataDto>();
        /// <summary>
        /// Signature of the last search, reset to empty when an observatory or date change forces a
        /// fresh search.
        /// </summary>
        private string _lastSearchSignature = string.Empty;
        /// <summary>
        /// Options of both quick sort dropdowns; InitializeQuickSortOptions fills it with every
        /// SortField value.
        /// </summary>
        private SortField[] _quickSortFieldOptions = Array.Empty<SortField>();

        
        #endregion

        #region Injected Services

        /// <summary>
        /// Local catalogue store. At startup it is initialized to detect a catalogue downloaded in
        /// an earlier run, and it is used to cancel seasonal cache builds.
        /// </summary>
        [Inject]
        private IIndexedDbDsoService IndexedDbDsoService { get; set; }

        [Inject]
        private IFilterApiService FilterService { get; set; }

        /// <summary>
        /// Its IsInitializing flag chooses between the downloading messages and the not-available
        /// messages.
        /// </summary>
        [Inject]
        private BackgroundDatabaseInitializationService DatabaseInitService { get; set; }

        /// <summary>
        /// Computes chart data on platforms other than the browser, and serves as the fallback when
        /// the browser worker fails.
        /// </summary>
        [Inject]
        private IAstronomyService AstronomyService { get; set; }

        /// <summary>
        /// Persists the grid/list choice and the one-shot saved scroll position.
        /// </summary>
        [Inject]
        private UserPreferenceService _userPreferenceService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ISidebarStateService SidebarStateService { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Shared session state: the last filter, the last response, chart data, catalogue and
        /// seasonal cache status, and the events this component subscribes to. All displayed
        /// results are read from here.
        /// </summary>
        [Inject]
        private SessionData SessionData { get; set; }

        [Inject]
        private ILogger<DeepSkyObjectsSearch> Logger { get; set; }

        /// <summary>
        /// Runs searches, which the server can back with cached metadata across pages, and deletes
        /// saved filters.
        /// </summary>
        [Inject]
        private IDeepSkyObjectSearchApiService DSOSearchService { get; set; }

        /// <summary>
        /// Calls page scripts for scrolling, the sticky filter listener, screen-size detection and
        /// the chart worker.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        #endregion
        
        /// <summary>
        /// Builds the markup directly with fixed sequence numbers. Each element, attribute and
        /// component keeps its own number so the renderer can diff branches that appear and
        /// disappear. Any new node needs a number not used elsewhere in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Mobile / embedded filter panel
            if (_showMobileFilter || (SkyAtlasIntegration && !HideFilterSidebar))
            {
                // Backdrop only in the standalone layout, where the panel covers the screen;
                // clicking it closes the overlay. In SkyAtlas mode the panel fills its host, so no
                // backdrop is drawn.
                if (!SkyAtlasIntegration)
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "fixed inset-0 bg-black bg-opacity-50 z-40");
                    __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileFilter));
                    __builder.CloseElement();
                }

                __builder.OpenElement(3, "div");
                // Embedded and full-height in SkyAtlas mode, fixed full-screen otherwise. The
                // translate test repeats the enclosing condition, so inside this branch it always
                // yields translate-x-0.
                __builder.AddAttribute(4, "class",
                    (SkyAtlasIntegration ? "h-full dso-mobile-filter-panel dso-mobile-filter-panel--embedded" : "fixed inset-0 dso-mobile-filter-panel")
                    + " w-full bg-white dark:bg-gray-900 z-50 transform transition-transform duration-300 "
                    + ((_showMobileFilter || (SkyAtlasIntegration && !HideFilterSidebar)) ? "translate-x-0" : "-translate-x-full"));
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "h-full flex flex-col");

                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "flex items-center justify-between p-2 border-b gap-4 border-gray-200 dark:border-gray-700");
                __builder.OpenElement(9, "h2");
                __builder.AddAttribute(10, "class", "text-lg font-semibold text-gray-900 dark:text-white");
                __builder.AddContent(11, localizer["Filters"].Value);
                __builder.CloseElement();
                __builder.OpenComponent<SfButton>(12);
                __builder.AddComponentParameter(13, "IconCss", "e-icons e-close");
                __builder.AddComponentParameter(14, "CssClass", "am-action-btn am-action-btn--icon");
                // The close button runs CloseMobileFilter, which in SkyAtlas mode also hides the
                // panel and reports the change to the parent.
                __builder.AddComponentParameter(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileFilter));
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "flex-1 flex flex-col overflow-hidden");
                __builder.OpenComponent<DeepSkyObjectFilterContent>(18);
                __builder.AddComponentParameter(19, "Filter", _currentFilter);
                // Applying from the overlay ignores the filter argument the child sends. It
                // applies _currentFilter, the object given to the child as Filter, and then closes
                // the overlay.
                __builder.AddComponentParameter(20, "OnApplyFilter", EventCallback.Factory.Create<DeepSkyObjectSearchFilterDto>(this, ApplyFiltersAndCloseMobile));
                __builder.AddComponentParameter(21, "OnResetFilters", EventCallback.Factory.Create(this, OnResetFiltersFromChild));
                __builder.AddComponentParameter(22, "OnHideFilter", EventCallback.Factory.Create(this, CloseMobileFilter));
                __builder.AddComponentParameter(23, "SingleColumnView", true);
                __builder.AddComponentParameter(24, "MobileView", true);
                // Captured into the same field as the sidebar instance, so slider refreshes reach
                // whichever instance rendered last.
                __builder.AddComponentReferenceCapture(25, component => _filterContentComponent = (DeepSkyObjectFilterContent)component);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Main Layout Container
            __builder.OpenElement(26, "div");
            // While the embedded filter panel is open in SkyAtlas mode, the whole results layout
            // is hidden so the panel takes its place.
            __builder.AddAttribute(27, "class", GetLayoutRootClasses() + " " + (SkyAtlasIntegration && !HideFilterSidebar ? "hidden" : ""));

            // Left Sidebar - Filter Controls
            if (!HideFilterSidebar && !SkyAtlasIntegration)
            {
                // The desktop sidebar exists only in the standalone layout with the sidebar not
                // hidden. Its md classes keep it off small screens, where the overlay is used
                // instead.
                __builder.OpenElement(28, "div");
                __builder.AddAttribute(29, "class", GetFilterSidebarClasses());
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "flex-1 flex flex-col overflow-hidden");
                __builder.OpenComponent<DeepSkyObjectFilterContent>(32);
                __builder.AddComponentParameter(33, "Filter", _currentFilter);
                // The sidebar applies the filter the child sends, through ApplyFilters, and stays
                // open afterwards.
                __builder.AddComponentParameter(34, "OnApplyFilter", EventCallback.Factory.Create<DeepSkyObjectSearchFilterDto>(this, ApplyFilters));
                __builder.AddComponentParameter(35, "OnResetFilters", EventCallback.Factory.Create(this, OnResetFiltersFromChild));
                __builder.AddComponentParameter(36, "SingleColumnView", true);
                __builder.AddComponentParameter(37, "MobileView", false);
                __builder.AddComponentReferenceCapture(38, component => _filterContentComponent = (DeepSkyObjectFilterContent)component);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Main Content Area
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "flex-1 flex min-w-0 flex-col h-full min-h-0 overflow-hidden " + (SkyAtlasIntegration && !HideFilterSidebar ? "hidden" : "") + "  " + GetMainContentClasses());

            // Mobile Search Bar
            __builder.OpenElement(41, "div");
            // The search bar shows at every width in SkyAtlas mode, and only below the md
            // breakpoint otherwise.
            __builder.AddAttribute(42, "class", "dso-mobile-search-bar " + (SkyAtlasIntegration ? string.Empty : "md:hidden"));

            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", "dso-mobile-search-bar__search-row");
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "min-w-0");
            __builder.OpenElement(47, "form");
            // Pressing Enter inside the form runs OnSearchTermSubmit, which ignores blank terms.
            __builder.AddAttribute(48, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, OnSearchTermSubmit));
            __builder.OpenComponent<SfTextBox>(49);
            // Input writes the term on every keystroke, while the two-way binding writes it on
            // value change, so the term is current by the time the form is submitted.
            __builder.AddComponentParameter(50, "Input", EventCallback.Factory.Create<InputEventArgs>(this, OnSearchTermInput));
            __builder.AddComponentParameter(51, "Placeholder", localizer["SearchDsoPlaceholder"].Value);
            // Disabled until the offline catalogue is available, matching the guards in
            // SearchObjects and LoadPage.
            __builder.AddComponentParameter(52, "Enabled", IsDsoSearchReady);
            __builder.AddComponentParameter(53, "Value", _currentFilter.SearchTerm);
            __builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _currentFilter.SearchTerm = value));
            __builder.AddComponentParameter(55, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _currentFilter.SearchTerm));
            __builder.AddComponentReferenceCapture(56, component => searchBox = (SfTextBox)component);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenComponent<SfButton>(57);
            __builder.AddComponentParameter(58, "IconCss", "e-icons e-search");
            __builder.AddComponentParameter(59, "CssClass", "am-action-btn am-action-btn--primary dso-mobile-search-bar__action");
            __builder.AddComponentParameter(60, "Disabled", !IsDsoSearchReady);
            // The search button calls SearchObjects directly, so unlike Enter it also searches
            // with an empty term.
            __builder.AddComponentParameter(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchObjects));
            __builder.CloseComponent();

            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "relative dso-mobile-search-bar__filter-slot");
            __builder.OpenComponent<SfButton>(64);
            __builder.AddComponentParameter(65, "IconCss", "e-icons e-filter");
            __builder.AddComponentParameter(66, "CssClass", GetFilterButtonCssClass() + " dso-mobile-search-bar__action dso-mobile-search-bar__filter-button");
            __builder.AddComponentParameter(67, "Disabled", !IsDsoSearchReady);
            __builder.AddComponentParameter(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileFilter));
            __builder.AddComponentParameter(69, "Title", localizer["Filters"].Value);
            __builder.CloseComponent();
            // The badge marks any active filter criterion; the search term and the sort order do
            // not count.
            if (HasActiveFilters())
            {
                __builder.AddMarkupContent(70, """<span class="dso-mobile-search-bar__filter-badge">!</span>""");
            }
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(71, "div");
            __builder.AddAttribute(72, "class", "dso-mobile-search-bar__sort-row");
            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "min-w-0");
            // Quick sort dropdown. ValueChanged keeps SortBy bound, and the ValueChange event
            // below reloads page 1 in the new order.
            __builder.OpenComponent<SfDropDownList<SortField, SortField>>(75);
            __builder.AddComponentParameter(76, "DataSource", (IEnumerable<SortField>)_quickSortFieldOptions);
            __builder.AddComponentParameter(77, "CssClass", "am-select-control am-select-control--compact w-full");
            __builder.AddComponentParameter(78, "Value", _currentFilter.SortBy);
            __builder.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<SortField>(this, value => _currentFilter.SortBy = value));
            __builder.AddComponentParameter(80, "ValueExpression", (System.Linq.Expressions.Expression<Func<SortField>>)(() => _currentFilter.SortBy));
            __builder.AddAttribute(81, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<DropDownListEvents<SortField, SortField>>(82);
                // OnQuickSortFieldChanged sets SortBy from the event and then calls
                // ApplyQuickSort, which clears the caches and reloads.
                childBuilder.AddComponentParameter(83, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<SortField, SortField>>(this, OnQuickSortFieldChanged));
                childBuilder.CloseComponent();
                childBuilder.OpenComponent<DropDownListTemplates<SortField>>(84);
                childBuilder.AddAttribute(85, "ItemTemplate", (RenderFragment<SortField>)(context => itemBuilder =>
                {
                    // Items show localized names through GetQuickSortFieldDisplayName, with the
                    // enum name as the default.
                    itemBuilder.AddContent(86, GetQuickSortFieldDisplayName(context));
                }));
                childBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenComponent<SfButton>(87);
            __builder.AddComponentParameter(88, "CssClass", GetSortDirectionButtonClass() + " dso-mobile-search-bar__action");
            __builder.AddComponentParameter(89, "IconCss", GetSortDirectionIcon());
            // Flips ascending/descending and reloads from page 1.
            __builder.AddComponentParameter(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSortDirection));
            __builder.CloseComponent();
            __builder.CloseElement();

            // Explains why the inputs are disabled; the text depends on whether the catalogue is
            // still downloading.
            if (!IsDsoSearchReady)
            {
                __builder.OpenElement(91, "div");
                __builder.AddAttribute(92, "class", "mt-2 text-xs text-amber-700 dark:text-amber-300");
                __builder.AddContent(93, GetOfflineDbBlockedMessage());
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Results Container
            __builder.OpenElement(94, "div");
            __builder.AddAttribute(95, "class", "flex-1 min-w-0 min-h-0 overflow-x-hidden overflow-y-auto");
            // This id is the target passed to the setScrollPosition, getScrollPosition and
            // optimizeScrollPerformance scripts, so renaming it breaks scrolling.
            __builder.AddAttribute(96, "id", "mainContentArea");
            __builder.AddElementReferenceCapture(97, element => mainContentArea = element);
            __builder.OpenElement(98, "div");
            __builder.AddAttribute(99, "class", "p-2");

            // Catalogue banners: a spinner notice while the background download runs, otherwise a
            // warning with a button that navigates to settings.
            if (!SessionData.IsOfflineDatabaseAvailable)
            {
                if (DatabaseInitService.IsInitializing)
                {
                    __builder.OpenElement(100, "div");
                    __builder.AddAttribute(101, "class", "bg-blue-50 dark:bg-blue-900/20 border border-blue-200 dark:border-blue-800 rounded-lg p-4 mb-4");
                    __builder.OpenElement(102, "div");
                    __builder.AddAttribute(103, "class", "flex items-start");
                    __builder.AddMarkupContent(104, """<div class="flex-shrink-0"><svg class="animate-spin h-5 w-5 text-blue-400" xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24"><circle class="opacity-25" cx="12" cy="12" r="10" stroke="currentColor" stroke-width="4"></circle><path class="opacity-75" fill="currentColor" d="M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z"></path></svg></div>""");
                    __builder.OpenElement(105, "div");
                    __builder.AddAttribute(106, "class", "ml-3");
                    __builder.OpenElement(107, "h3");
                    __builder.AddAttribute(108, "class", "text-sm font-medium text-blue-800 dark:text-blue-200");
                    __builder.AddContent(109, localizer["OfflineDatabaseInitializing"].Value);
                    __builder.CloseElement();
                    __builder.OpenElement(110, "div");
                    __builder.AddAttribute(111, "class", "mt-2 text-sm text-blue-700 dark:text-blue-300");
                    __builder.OpenElement(112, "p");
                    __builder.AddContent(113, localizer["OfflineDatabaseInitializingDescription"].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(114, "div");
                    __builder.AddAttribute(115, "class", "bg-yellow-50 dark:bg-yellow-900/20 border border-yellow-200 dark:border-yellow-800 rounded-lg p-4 mb-4");
                    __builder.OpenElement(116, "div");
                    __builder.AddAttribute(117, "class", "flex items-start");
                    __builder.AddMarkupContent(118, """<div class="flex-shrink-0"><svg class="h-5 w-5 text-yellow-400" viewBox="0 0 20 20" fill="currentColor"><path fill-rule="evenodd" d="M8.257 3.099c.765-1.36 2.722-1.36 3.486 0l5.58 9.92c.75 1.334-.213 2.98-1.742 2.98H4.42c-1.53 0-2.493-1.646-1.743-2.98l5.58-9.92zM11 13a1 1 0 11-2 0 1 1 0 012 0zm-1-8a1 1 0 00-1 1v3a1 1 0 002 0V6a1 1 0 00-1-1z" clip-rule="evenodd"></path></svg></div>""");
                    __builder.OpenElement(119, "div");
                    __builder.AddAttribute(120, "class", "ml-3");
                    __builder.OpenElement(121, "h3");
                    __builder.AddAttribute(122, "class", "text-sm font-medium text-yellow-800 dark:text-yellow-200");
                    __builder.AddContent(123, localizer["OfflineDatabaseNotAvailable"].Value);
                    __builder.CloseElement();
                    __builder.OpenElement(124, "div");
                    __builder.AddAttribute(125, "class", "mt-2 text-sm text-yellow-700 dark:text-yellow-300");
                    __builder.OpenElement(126, "p");
                    __builder.AddContent(127, localizer["OfflineDatabaseNotAvailableDescription"].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.OpenElement(128, "div");
                    __builder.AddAttribute(129, "class", "mt-4");
                    __builder.OpenElement(130, "div");
                    __builder.AddAttribute(131, "class", "-mx-2 -my-1.5 flex");
                    __builder.OpenElement(132, "button");
                    __builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSettings));
                    __builder.AddAttribute(134, "type", "button");
                    __builder.AddAttribute(135, "class", "bg-yellow-50 dark:bg-yellow-900/20 px-2 py-1.5 rounded-md text-sm font-medium text-yellow-800 dark:text-yellow-200 hover:bg-yellow-100 dark:hover:bg-yellow-900/40 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-offset-yellow-50 focus:ring-yellow-600");
                    __builder.AddContent(136, localizer["GoToSettings"].Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }

            // Seasonal cache banner, shown only while a build for the selected observatory runs
            // and the filter uses seasonal observability.
            if (ShowSeasonalCacheBanner())
            {
                var cacheStatus = SessionData.SeasonalObservabilityCacheStatus;

                __builder.OpenElement(137, "div");
                __builder.AddAttribute(138, "class", "mb-3 rounded-lg border border-blue-200 bg-blue-50 p-3 text-sm text-blue-900 dark:border-blue-900 dark:bg-blue-950 dark:text-blue-100");
                __builder.OpenElement(139, "div");
                __builder.AddAttribute(140, "class", "flex items-start justify-between gap-3");
                __builder.OpenElement(141, "div");
                __builder.AddAttribute(142, "class", "space-y-1");
                __builder.OpenElement(143, "div");
                __builder.AddAttribute(144, "class", "font-medium");
                __builder.AddContent(145, GetSeasonalCacheBannerMessage());
                __builder.CloseElement();

                // The coverage line appears only when both ends of the range are known.
                if (cacheStatus.CoverageStartDate.HasValue && cacheStatus.CoverageEndDate.HasValue)
                {
                    __builder.OpenElement(146, "div");
                    __builder.AddAttribute(147, "class", "text-xs opacity-80");
                    __builder.AddContent(148, $"Coverage: {FormatSeasonalCoverageDate(cacheStatus.CoverageStartDate.Value)} to {FormatSeasonalCoverageDate(cacheStatus.CoverageEndDate.Value)}");
                    __builder.CloseElement();
                }

                // Progress text, the estimated finish and a bar whose CSS width is the progress
                // percentage.
                if (cacheStatus.IsBuilding)
                {
                    __builder.OpenElement(149, "div");
                    __builder.AddAttribute(150, "class", "text-xs opacity-80");
                    __builder.AddContent(151, $"Progress: {cacheStatus.ProgressPercent}%");
                    __builder.CloseElement();

                    // The finish line shows the local finish time and the rough time left, both
                    // from the same UTC estimate.
                    if (cacheStatus.EstimatedCompletionUtc.HasValue)
                    {
                        __builder.OpenElement(152, "div");
                        __builder.AddAttribute(153, "class", "text-xs opacity-80");
                        __builder.AddContent(154, $"Estimated finish: {FormatSeasonalEta(cacheStatus.EstimatedCompletionUtc.Value)} ({FormatSeasonalRemaining(cacheStatus.EstimatedCompletionUtc.Value)})");
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(155, "div");
                    __builder.AddAttribute(156, "class", "h-2 overflow-hidden rounded bg-blue-200 dark:bg-blue-900");
                    __builder.OpenElement(157, "div");
                    __builder.AddAttribute(158, "class", "h-full bg-blue-600 transition-all duration-300");
                    __builder.AddAttribute(159, "style", $"width:{cacheStatus.ProgressPercent}%");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // Cancel runs CancelSeasonalCacheBuild, which also cancels any running search.
                if (cacheStatus.IsBuilding)
                {
                    __builder.OpenComponent<SfButton>(160);
                    __builder.AddComponentParameter(161, "CssClass", "am-action-btn");
                    __builder.AddComponentParameter(162, "IconCss", "e-icons e-close");
                    __builder.AddComponentParameter(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSeasonalCacheBuild));
                    __builder.AddAttribute(164, "ChildContent", (RenderFragment)(content => content.AddContent(165, localizer["Cancel"].Value)));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The toolbar appears only when nothing is loading and the session holds at least one
            // result.
            if (!isLoading && searchResults?.Any() == true)
            {
                __builder.OpenElement(166, "div");
                __builder.AddAttribute(167, "class", "am-dso-results-toolbar");

                __builder.OpenElement(168, "div");
                __builder.AddAttribute(169, "class", "am-dso-results-toolbar__summary text-sm text-gray-500 dark:text-gray-300");
                // With a known positive total, the summary shows the total and "page X of Y".
                // Otherwise it shows a row range for the page: page 3 with page size 20 and 15
                // results reads "Showing 41 - 55".
                if (HasTotalCount)
                {
                    __builder.OpenElement(170, "span");
                    __builder.AddContent(171, localizer["FoundWithCountAndName", totalCount, localizer["Objects"]].Value);
                    __builder.AddContent(172, " (");
                    __builder.AddContent(173, localizer["PageXofY", currentPage, totalPages].Value);
                    __builder.AddContent(174, ")");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(175, "span");
                    __builder.AddContent(176, $"Showing {(currentPage - 1) * pageSize + 1} - {(currentPage - 1) * pageSize + searchResults.Count} ");
                    __builder.AddContent(177, localizer["Objects"].Value);
                    __builder.CloseElement();
                    // "more available" or "end of results" follows CanGoToNextPage.
                    if (CanGoToNextPage)
                    {
                        __builder.OpenElement(178, "span");
                        __builder.AddContent(179, $" (Page {currentPage}, more available)");
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(180, "span");
                        __builder.AddContent(181, $" (Page {currentPage}, end of results)");
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();

                __builder.OpenElement(182, "div");
                __builder.AddAttribute(183, "class", "am-dso-results-toolbar__controls");
                __builder.OpenElement(184, "div");
                __builder.AddAttribute(185, "class", "min-w-[11rem] flex-1 sm:w-[13rem] sm:flex-none");
                __builder.OpenComponent<SfDropDownList<SortField, SortField>>(186);
                __builder.AddComponentParameter(187, "DataSource", (IEnumerable<SortField>)_quickSortFieldOptions);
                __builder.AddComponentParameter(188, "CssClass", "am-select-control am-select-control--compact w-full");
                __builder.AddComponentParameter(189, "Value", _currentFilter.SortBy);
                __builder.AddComponentParameter(190, "ValueChanged", EventCallback.Factory.Create<SortField>(this, value => _currentFilter.SortBy = value));
                __builder.AddComponentParameter(191, "ValueExpression", (System.Linq.Expressions.Expression<Func<SortField>>)(() => _currentFilter.SortBy));
                __builder.AddAttribute(192, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenComponent<DropDownListEvents<SortField, SortField>>(193);
                    childBuilder.AddComponentParameter(194, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<SortField, SortField>>(this, OnQuickSortFieldChanged));
                    childBuilder.CloseComponent();
                    childBuilder.OpenComponent<DropDownListTemplates<SortField>>(195);
                    childBuilder.AddAttribute(196, "ItemTemplate", (RenderFragment<SortField>)(context => itemBuilder =>
                    {
                        itemBuilder.AddContent(197, GetQuickSortFieldDisplayName(context));
                    }));
                    childBuilder.CloseComponent();
                }));
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.OpenComponent<SfButton>(198);
                __builder.AddComponentParameter(199, "CssClass", GetSortDirectionButtonClass());
                __builder.AddComponentParameter(200, "IconCss", GetSortDirectionIcon());
                __builder.AddComponentParameter(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSortDirection));
                __builder.CloseComponent();

                // The list/grid toggle is hidden when single-column view is in effect, either from
                // the parameter or from the mobile layout.
                if (!GetEffectiveSingleColumnView())
                {
                    __builder.OpenElement(202, "div");
                    __builder.AddAttribute(203, "class", "am-dso-results-toolbar__view-toggle");
                    __builder.OpenComponent<SfButton>(204);
                    __builder.AddComponentParameter(205, "CssClass", GetViewToggleButtonClass(false));
                    __builder.AddComponentParameter(206, "IconCss", "e-icons e-list-unordered");
                    __builder.AddComponentParameter(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleView(false)));
                    __builder.AddComponentParameter(208, "Title", localizer["ListView"].Value);
                    __builder.CloseComponent();
                    __builder.OpenComponent<SfButton>(209);
                    __builder.AddComponentParameter(210, "CssClass", GetViewToggleButtonClass(true));
                    __builder.AddComponentParameter(211, "IconCss", "e-icons e-grid-view");
                    __builder.AddComponentParameter(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleView(true)));
                    __builder.AddComponentParameter(213, "Title", localizer["GridView"].Value);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                // In SkyAtlas mode the filter button also sits in the toolbar, because the results
                // layout is the visible view there.
                if (SkyAtlasIntegration)
                {
                    __builder.OpenElement(214, "div");
                    __builder.AddAttribute(215, "class", "relative dso-mobile-search-bar__filter-slot");
                    __builder.OpenComponent<SfButton>(216);
                    __builder.AddComponentParameter(217, "IconCss", "e-icons e-filter");
                    __builder.AddComponentParameter(218, "CssClass", GetFilterButtonCssClass() + " dso-mobile-search-bar__action dso-mobile-search-bar__filter-button");
                    __builder.AddComponentParameter(219, "Disabled", !IsDsoSearchReady);
                    __builder.AddComponentParameter(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileFilter));
                    __builder.AddComponentParameter(221, "Title", localizer["Filters"].Value);
                    __builder.CloseComponent();
                    if (HasActiveFilters())
                    {
                        __builder.AddMarkupContent(222, """<span class="dso-mobile-search-bar__filter-badge">!</span>""");
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(_currentFilter.SearchTerm) && !isLoading && !SessionData.IsDSOSearchRefreshing)
            {
                // The empty-state message needs an entered search term, no load in progress and no
                // DSO refresh running in the session. A filter-only search with no results shows
                // nothing here.
                __builder.OpenElement(223, "div");
                __builder.AddAttribute(224, "class", "text-center p-8 text-gray-500 dark:text-gray-300");
                __builder.AddContent(225, localizer["NoXfound", localizer["Objects"]].Value);
                __builder.CloseElement();
            }

            // While loading, the results are replaced by a spinner and a Cancel button bound to
            // CancelSearch.
            if (isLoading)
            {
                __builder.OpenElement(226, "div");
                __builder.AddAttribute(227, "class", "flex flex-col justify-center items-center h-64");
                __builder.OpenComponent<LoadingSpinner>(228);
                __builder.CloseComponent();
                __builder.OpenComponent<SfButton>(229);
                __builder.AddComponentParameter(230, "CssClass", "am-action-btn mt-6");
                __builder.AddComponentParameter(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSearch));
                __builder.AddAttribute(232, "ChildContent", (RenderFragment)(content => content.AddContent(233, localizer["Cancel"].Value)));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(234, "div");
                __builder.AddAttribute(235, "id", "dso-results-container");
                __builder.AddElementReferenceCapture(236, element => resultsContainer = element);
                // List or grid per _isGridView. Both views get the OnLoadData paging callback, and
                // only the list receives the click, center and details callbacks.
                if (!_isGridView)
                {
                    __builder.OpenComponent<DeepSkyObjectsListView>(237);
                    __builder.AddComponentParameter(238, "SearchResults", searchResults);
                    __builder.AddComponentParameter(239, "CurrentPage", currentPage);
                    __builder.AddComponentParameter(240, "PageSize", pageSize);
                    // Without a known total the view receives DisplayTotalCount and a progressive
                    // page count, which reaches at most one page beyond the current one.
                    __builder.AddComponentParameter(241, "TotalCount", HasTotalCount ? totalCount : DisplayTotalCount);
                    __builder.AddComponentParameter(242, "TotalPages", HasTotalCount ? totalPages : GetProgressivePaginationTotalPages());
                    __builder.AddComponentParameter(243, "OnLoadData", EventCallback.Factory.Create<(int, int)>(this, OnLoadData));
                    __builder.AddComponentParameter(244, "OnClickDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, HandleDSOClick));
                    __builder.AddComponentParameter(245, "SingleColumnView", GetEffectiveSingleColumnView());
                    __builder.AddComponentParameter(246, "SkyAtlasIntegration", SkyAtlasIntegration);
                    __builder.AddComponentParameter(247, "OnCenterDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, OnCenterDSO));
                    __builder.AddComponentParameter(248, "OnDetailsDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, OnDetailsDSO));
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.OpenComponent<DeepSkyObjectsGridView>(249);
                    __builder.AddComponentParameter(250, "SearchResults", searchResults);
                    __builder.AddComponentParameter(251, "CurrentPage", currentPage);
                    __builder.AddComponentParameter(252, "PageSize", pageSize);
                    __builder.AddComponentParameter(253, "TotalCount", HasTotalCount ? totalCount : DisplayTotalCount);
                    __builder.AddComponentParameter(254, "TotalPages", HasTotalCount ? totalPages : GetProgressivePaginationTotalPages());
                    __builder.AddComponentParameter(255, "OnLoadData", EventCallback.Factory.Create<(int, int)>(this, OnLoadData));
                    __builder.AddComponentParameter(256, "SingleColumnView", GetEffectiveSingleColumnView());
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // Confirmation dialog; its yes/no result goes to DeleteConfirmed.
            __builder.OpenComponent<DialogYesNo>(257);
            __builder.AddComponentParameter(258, "Target", "#x-observatory-list");
            __builder.AddComponentParameter(259, "Content", yesNoContent);
            __builder.AddComponentParameter(260, "OnClose", EventCallback.Factory.Create<bool>(this, DeleteConfirmed));
            __builder.AddComponentReferenceCapture(261, component => dialogYesNo = (DialogYesNo)component);
            __builder.CloseComponent();

            // Inline styles for the search bar grid, the filter badge, the results toolbar and the
            // filter panel. Panel padding adds the device safe-area insets, with larger minimums
            // on Android hosts marked by the maui-android class.
            __builder.AddMarkupContent(262, """
            <style>
            .dso-mobile-search-bar {
                position: relative;
                z-index: 10;
                padding: 0 0 0.9rem;
            }

            .dso-mobile-search-bar__search-row,
            .dso-mobile-search-bar__sort-row {
                display: grid;
                grid-template-columns: minmax(0, 1fr) auto auto;
                align-items: center;
                gap: 0.5rem;
            }

            .dso-mobile-search-bar__sort-row {
                grid-template-columns: minmax(0, 1fr) auto;
                margin-top: 0.75rem;
            }

            .dso-mobile-search-bar__action,
            .dso-mobile-search-bar__filter-slot {
                flex-shrink: 0;
            }

            .dso-mobile-search-bar__filter-slot {
                padding-right: 0.15rem;
            }

            .dso-mobile-search-bar__filter-badge {
                position: absolute;
                right: -0.2rem;
                bottom: -0.2rem;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                min-width: 1.1rem;
                height: 1.1rem;
                padding: 0 0.2rem;
                border-radius: 9999px;
                background: #ef4444;
                color: #fff;
                font-size: 10px;
                font-weight: 700;
                line-height: 1;
                pointer-events: none;
                box-shadow: 0 2px 6px rgba(0, 0, 0, 0.3);
            }

            .am-dso-results-toolbar {
                display: flex;
                flex-wrap: wrap;
                align-items: center;
                justify-content: space-between;
                gap: 0.85rem;
                margin-bottom: 0.9rem;
            }

            .am-dso-results-toolbar__summary {
                min-width: 0;
                flex: 1 1 14rem;
            }

            .am-dso-results-toolbar__controls {
                display: flex;
                flex: 1 1 20rem;
                flex-wrap: wrap;
                align-items: center;
                justify-content: flex-end;
                gap: 0.6rem;
            }

            .am-dso-results-toolbar__view-toggle {
                display: inline-flex;
                align-items: center;
                gap: 0.35rem;
                padding: 0.2rem;
                border: 1px solid rgb(209 213 219 / 0.9);
                border-radius: 0.95rem;
                background: rgb(255 255 255 / 0.78);
            }

            .dark .am-dso-results-toolbar__view-toggle,
            .e-dark .am-dso-results-toolbar__view-toggle {
                border-color: rgb(51 65 85 / 0.9);
                background: rgb(15 23 42 / 0.72);
            }

            .dso-mobile-filter-panel {
                padding-top: calc(max(env(safe-area-inset-top, 0px), 0px) + 0.75rem);
                padding-right: calc(max(env(safe-area-inset-right, 0px), 0px) + 1rem);
                padding-bottom: calc(max(env(safe-area-inset-bottom, 0px), 12px) + 1rem);
                padding-left: calc(max(env(safe-area-inset-left, 0px), 0px) + 1rem);
            }

            .dso-mobile-filter-panel--embedded {
                padding-top: 1rem;
                padding-bottom: 1rem;
                padding-left: 0;
                padding-right: 0;
            }

            @media (max-width: 768px) {
                .dso-mobile-search-bar {
                    padding-right: calc(max(env(safe-area-inset-right, 0px), 0px) + 0.15rem);
                }

                .am-dso-results-toolbar__controls {
                    justify-content: flex-start;
                }
            }

            html.maui-android .dso-mobile-filter-panel {
                padding-top: calc(max(env(safe-area-inset-top, 0px), 24px) + 0.85rem);
                padding-bottom: calc(max(env(safe-area-inset-bottom, 0px), 18px) + 1rem);
            }

            @media (max-width: 768px) {
                html.maui-android .dso-mobile-search-bar {
                    padding-right: calc(max(env(safe-area-inset-right, 0px), 8px) + 0.2rem);
                }
            }
            </style>
            """);
        }

        #region Parameters

        /// <summary>
        /// When true, removes the left filter sidebar so DSO search works as embedded content.
        /// </summary>
        [Parameter]
        public bool SkyAtlasIntegration { get; set; }

        /// <summary>
        /// Forces single-column view; GetEffectiveSingleColumnView also turns it on for mobile
        /// layouts.
        /// </summary>
        [Parameter]
        public bool SingleColumnView { get; set; }

        /// <summary>
        /// Hides the desktop sidebar. In SkyAtlas mode it instead decides whether the embedded
        /// filter panel or the results are shown. ToggleMobileFilter and CloseMobileFilter write it
        /// and report it through OnHideFilterSideBarChanged.
        /// </summary>
        [Parameter]
        public bool HideFilterSidebar { get; set; }

        /// <summary>
        /// Receives results after a load: the current page, or, when OnSearchDoneAllDSO is set, the
        /// collected set once per new search.
        /// </summary>
        [Parameter]
        public EventCallback<IEnumerable<DeepSkyObjectSearchResultDto>> OnSearchDone { get; set; }

        /// <summary>
        /// When true, collect all DSOs, not just those on the current page.
        /// </summary>
        [Parameter]
        public bool OnSearchDoneAllDSO { get; set; }

        /// <summary>
        /// Page size, 20 by default. At runtime it is overwritten from the restored filter, from
        /// page requests of the result views, and by SetPageSizeAsync and ApplyFilterAndSearch.
        /// </summary>
        [Parameter]
        public int pageSize { get; set; } = 20;

        /// <summary>
        /// When bound, a result click goes to the parent instead of navigating to the object page.
        /// </summary>
        [Parameter]
        public EventCallback<DeepSkyObjectDto> OnClickDSO { get; set; }

        /// <summary>
        /// Forwarded only to the list view.
        /// </summary>
        [Parameter]
        public EventCallback<DeepSkyObjectDto> OnCenterDSO { get; set; }

        /// <summary>
        /// Forwarded only to the list view.
        /// </summary>
        [Parameter]
        public EventCallback<DeepSkyObjectDto> OnDetailsDSO { get; set; }

        /// <summary>
        /// Receives the new HideFilterSidebar value whenever SkyAtlas mode opens or closes the
        /// embedded filter panel.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnHideFilterSideBarChanged { get; set; }

        /// <summary>
        /// Filter ID from URL parameter (e.g., ?filter=guid)
        /// </summary>
        [Parameter]
        public Guid? FilterIdFromUrl { get; set; }

        /// <summary>
        /// Raised around loads so a parent can refresh its own paging buttons from the public
        /// paging properties.
        /// </summary>
        [Parameter]
        public EventCallback OnPaginationChanged { get; set; }

        /// <summary>
        /// Results are never stored in this component. They are read from the session's last
        /// response, and an empty list stands in when there is none.
        /// </summary>
        private List<DeepSkyObjectSearchResultDto> searchResults =>
            SessionData.LastDSOSearchResponse?.Results ?? [];

        /// <summary>
        /// Total of the last response, or 0 when there is no response.
        /// </summary>
        private int totalCount => SessionData.LastDSOSearchResponse?.TotalCount ?? 0;
        /// <summary>
        /// Defaults to one page when there is no response.
        /// </summary>
        private int totalPages => SessionData.LastDSOSearchResponse?.TotalPages ?? 1;
        /// <summary>
        /// True only for a positive total. A zero or missing total switches the summary and the
        /// views to progressive paging.
        /// </summary>
        private bool HasTotalCount => SessionData.LastDSOSearchResponse?.TotalCount > 0;
        /// <summary>
        /// With a known total, a next page exists while currentPage is below totalPages (at least
        /// 1). Otherwise, with server-cached metadata, the rows up to this page are compared with
        /// totalCount; without it, the local metadata count is used. For example, 45 metadata items
        /// on page 2 with size 20 gives 45 &gt; 40, so true.
        /// </summary>
        private bool CanGoToNextPage => HasTotalCount
            ? currentPage < Math.Max(1, totalPages)
            : _hasServerCachedMetadata
                ? (currentPage * pageSize) < totalCount
                : _allMatchingMetadata.Count > (currentPage * pageSize);
        /// <summary>
        /// Local metadata count when there is any, else the response total.
        /// </summary>
        private int DisplayTotalCount => _allMatchingMetadata.Count > 0 ? _allMatchingMetadata.Count : totalCount;

        /// <summary>
        /// Search readiness is only the offline catalogue flag. Every search entry point and the
        /// search controls check it.
        /// </summary>
        private bool IsDsoSearchReady => SessionData.IsOfflineDatabaseAvailable;
        #endregion
        
        #region Lifecycle Methods

        /// <summary>
        /// Startup order: subscribe to session events, detect a stored catalogue, pick the filter
        /// (URL id first, then session, then a new one), fill seasonal defaults, load preferences,
        /// set up the scroll scripts, and finally report restored results to the parent.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // These handlers are removed in Dispose. They can fire outside the render context, so
            // they re-render through InvokeAsync.
            SessionData.OnOfflineDatabaseStatusChanged += OnDatabaseStatusChanged;
            SessionData.OnSeasonalObservabilityCacheStatusChanged += OnSeasonalObservabilityCacheStatusChanged;
            // A catalogue already in the local store (from an earlier run) makes the search ready.
            SessionData.IsOfflineDatabaseAvailable = SessionData.IsOfflineDatabaseAvailable || await IndexedDbDsoService.InitializeAsync();

            // Check for filter ID from parameter
            if (FilterIdFromUrl.HasValue && FilterIdFromUrl.Value != Guid.Empty)
            {
                // A URL filter id takes precedence over any session state and starts a new search
                // from page 1.
                await LoadAndApplySavedFilterFromUrl(FilterIdFromUrl.Value);
            }
            // First check if we have an existing filter and search results in the session
            else if (SessionData.LastDSOSearchFilter != null)
            {
                // The session filter object itself is reused, not copied, so later edits to
                // _currentFilter also change SessionData.LastDSOSearchFilter.
                _currentFilter = SessionData.LastDSOSearchFilter;
                _originalTotalCount = SessionData.LastDSOSearchResponse?.TotalCount ?? 0;
                CacheChartDataForCurrentSearch(SessionData.LastDSOSearchResponse?.ChartData);
                _currentSearchId = _currentFilter.SearchId;
                // A stored search id is taken as the server already holding cached metadata for
                // that search, so later pages ask for the server cache.
                _hasServerCachedMetadata = _currentSearchId != null;

                // If we have search results, restore the page number from the filter
                if (SessionData.LastDSOSearchResponse != null)
                {
                    // Page and size come back only when a response exists as well; a filter
                    // without a response starts at page 1 with the current page size.
                    currentPage = SessionData.LastDSOSearchFilter.Page;
                    pageSize = SessionData.LastDSOSearchFilter.PageSize;
                }
            }
            else
            {
                // Otherwise create a new filter
                _currentFilter = new DeepSkyObjectSearchFilterDto();
            }


            // Fills the seasonal dates when either one is missing, so the filter panel always has
            // a range to show.
            EnsureSeasonalObservabilityDatesInitialized(_currentFilter);

            // Initialize quick sort field options
            InitializeQuickSortOptions();

            // Subscribe to sidebar state changes
            SidebarStateService.SidebarStateChanged += OnSidebarStateChanged;
            
            // Subscribe to observatory/date changes
            SessionData.OnObservatoryOrDateChanged += RefreshSearchWithNewConditions;

            // Load view preference

            _isGridView = await _userPreferenceService.GetPreferenceAsync<bool>("DSOSearchIsGridView", false);

            // Set up scroll listener for sticky filter
            await SetupScrollListener();
            // The JavaScript helpers catch their own failures and write them to the console, so
            // startup continues without them.
            await OptimizeScrollPerformance();

            // Attempt to restore the previous scroll position
            await RestoreScrollPosition();

            // Trigger search callback if we have results
            if (OnSearchDone.HasDelegate && SessionData.LastDSOSearchResponse?.Results?.Any() == true)
            {
                // Small delay to ensure component is fully initialized
                await Task.Delay(200);

                // In all-results mode the parent gets every result from one large request instead
                // of the restored page.
                if (OnSearchDoneAllDSO)
                {
                    // Collect ALL search results for the callback
                    var allResults = await CollectAllSearchResults();
                    await OnSearchDone.InvokeAsync(allResults);
                }
                else
                {
                    // Pass only current page results
                    await OnSearchDone.InvokeAsync(SessionData.LastDSOSearchResponse.Results);
                }
            }
        }
        #endregion

        /// <summary>
        /// Re-renders through InvokeAsync, so it can be called from events raised outside the
        /// renderer's context.
        /// </summary>
        private void OnDSOSearchUpdated()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Same re-render hop as above, for changes in the session's refresh state.
        /// </summary>
        private void OnDSOSearchRefreshStateChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Reruns the current page when a seasonal cache build has just finished: the previous
        /// event reported building, this one reports not building and ready, and the filter uses
        /// seasonal observability. The decision is made before the dispatcher hop. If a load is
        /// running, the rerun is deferred through _pendingSeasonalSearchRefresh.
        /// </summary>
        private void OnSeasonalObservabilityCacheStatusChanged()
        {
            var status = SessionData.SeasonalObservabilityCacheStatus;
            var shouldRefreshSearch = _seasonalCacheWasBuilding &&
                                      !status.IsBuilding &&
                                      _currentFilter.HasSeasonalObservabilityFilter() &&
                                      status.IsReady;
            // Recorded on every event, so a finish is detected only if this instance saw a
            // building event before it.
            _seasonalCacheWasBuilding = status.IsBuilding;

            _ = InvokeAsync(async () =>
            {
                if (shouldRefreshSearch)
                {
                    if (isLoading)
                    {
                        _pendingSeasonalSearchRefresh = true;
                    }
                    else
                    {
                        await LoadPage();
                    }
                }

                StateHasChanged();
            });
        }

        /// <summary>
        /// Load and apply a saved filter from URL parameter
        /// </summary>
        private async Task LoadAndApplySavedFilterFromUrl(Guid filterId)
        {
            // Resolves the saved filter's payload, which arrives either as a raw JsonElement or as
            // a typed filter. A missing filter, any other payload shape or an exception leaves a
            // new default filter and starts no search.
            try
            {
                var savedFilter = await FilterService.GetSavedFilterAsync(filterId);
                if (savedFilter == null)
                {
                    Console.WriteLine($"Saved filter with ID {filterId} not found");
                    _currentFilter = new DeepSkyObjectSearchFilterDto();
                    return;
                }

                // camelCase naming with case-insensitive matching, so the stored JSON property
                // names map onto the DTO.
                var options = new System.Text.Json.JsonSerializerOptions()
                {
                    PropertyNameCaseInsensitive = true,
                    PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
                };

                // Handle filter type conversion
                if (savedFilter.Filter is System.Text.Json.JsonElement jsonElement)
                {
                    var deserializedFilter = System.Text.Json.JsonSerializer.Deserialize<DeepSkyObjectSearchFilterDto>(
                        jsonElement.GetRawText(), options);
                    if (deserializedFilter != null)
                    {
                        _currentFilter = deserializedFilter;
                        // Each applied saved filter starts from page 1 with all paging caches
                        // dropped and no search id, so LoadPage runs a new initial search.
                        _currentFilter.Page = 1;
                        currentPage = 1;

                        // Clear cache since we're applying a new filter
                        _pageCache.Clear();
                        _allMatchingMetadata.Clear();
                        _hasServerCachedMetadata = false;
                        _currentSearchId = null;

                        // Small delay to ensure session data is loaded
                        await Task.Delay(100);
                        // SearchObjects returns at once if the catalogue is not yet available.
                        // OnDatabaseStatusChanged searches later only when a search term is set.
                        await SearchObjects();
                        return;
                    }
                }
                // Handle direct DeepSkyObjectSearchFilterDto type
                else if (savedFilter.Filter is DeepSkyObjectSearchFilterDto directFilter)
                {
                    // A deep copy, so later edits do not touch the saved filter object.
                    _currentFilter = directFilter.DeepCopy();
                    _currentFilter.Page = 1;
                    currentPage = 1;

                    // Clear cache since we're applying a new filter
                    _pageCache.Clear();
                    _allMatchingMetadata.Clear();
                    _hasServerCachedMetadata = false;
                    _currentSearchId = null;

                    // Small delay to ensure session data is loaded
                    await Task.Delay(100);
                    await SearchObjects();
                    return;
                }

                // Fallback to default if deserialization failed
                Console.WriteLine("Unable to deserialize filter from type: " + savedFilter.Filter?.GetType().Name);
                _currentFilter = new DeepSkyObjectSearchFilterDto();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading saved filter from URL: {ex.Message}");
                _currentFilter = new DeepSkyObjectSearchFilterDto();
            }
        }

        /// <summary>
        /// Creates chart data request for all DSO search pages using the same shared night window.
        /// </summary>
        private BatchChartDataRequestDto CreateSearchChartDataRequest()
        {
            // Starts from the session's request, which carries the observatory and time step. When
            // astronomical data exists it sets a fixed night window: midnight of the current date
            // plus 16 hours to plus 34 hours, so 16:00 to 10:00 the next morning, with Kind
            // Unspecified. The worker path later converts these as observatory local times.
            var request = SessionData.GetChartDataRequestDto();

            if (SessionData.CurrentAstronomicalData != null)
            {
                var currentDate = SessionData.CurrentAstronomicalData.Date.Date;
                var startTime = currentDate.AddHours(16);
                var endTime = currentDate.AddHours(34);
                request.StartTime = DateTime.SpecifyKind(startTime, DateTimeKind.Unspecified);
                request.EndTime = DateTime.SpecifyKind(endTime, DateTimeKind.Unspecified);
            }

            return request;
        }

        /// <summary>
        /// Merges chart data into the local cache, overwriting entries with the same DSO id; null
        /// or empty input changes nothing.
        /// </summary>
        private void CacheChartDataForCurrentSearch(Dictionary<Guid, BatchChartDataResponseDto>? chartData)
        {
            if (chartData == null || !chartData.Any())
            {
                return;
            }

            foreach (var kvp in chartData)
            {
                _chartDataCache[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Returns the results that have an object whose id is in neither the local cache nor
        /// SessionData.DSOChartData. Results without an object are never counted as missing.
        /// </summary>
        private List<DeepSkyObjectSearchResultDto> GetSearchResultsMissingChartData(IEnumerable<DeepSkyObjectSearchResultDto> searchResults)
        {
            return searchResults
                .Where(result => result.Object != null &&
                                 !_chartDataCache.ContainsKey(result.Object.Id) &&
                                 !SessionData.DSOChartData.ContainsKey(result.Object.Id))
                .ToList();
        }

        /// <summary>
        /// Load chart data in background for search results
        /// </summary>
        private async void LoadChartDataInBackground()
        {
            // Called without awaiting from LoadPage. Because the method is async void, every
            // exception must stay inside this try, and callers continue before the charts arrive.
            // It only computes charts for results of the current session response that still lack
            // them.
            try
            {
                if (SessionData.LastDSOSearchResponse == null || SessionData.LastDSOSearchResponse.Results.Count == 0)
                    return;

                var searchResults = GetSearchResultsMissingChartData(SessionData.LastDSOSearchResponse?.Results ?? new List<DeepSkyObjectSearchResultDto>());
                if (searchResults.Count == 0)
                    return;

                Console.WriteLine($"Starting background chart data loading for {searchResults.Count} DSOs");

                var chartDataRequest = CreateSearchChartDataRequest();
                // Without an observatory no window can be computed, so nothing is loaded.
                if (chartDataRequest?.Observatory == null)
                {
                    Console.WriteLine("Observatory or astronomical data not available for chart data loading");
                    return;
                }

                Dictionary<Guid, BatchChartDataResponseDto> allChartData;

                // Use the Web Worker in the browser (WASM)
                if (OperatingSystem.IsBrowser())
                {
                    allChartData = await LoadChartDataWithWorkerAsync(searchResults, chartDataRequest);
                }
                else
                {
                    // Native platforms use the C# astronomy service
                    allChartData = await LoadChartDataWithCSharpAsync(searchResults, chartDataRequest);
                }

                // Update local chart data cache
                foreach (var kvp in allChartData)
                {
                    // The local cache is filled first, so page navigations rebuilt from the cache
                    // include the new charts.
                    _chartDataCache[kvp.Key] = kvp.Value;
                }

                Console.WriteLine($"Successfully loaded chart data for {allChartData.Count} DSOs in background");

                // Update UI on main thread
                await InvokeAsync(() =>
                {
                    SessionData.UpdateDSOChartData(allChartData);
                    StateHasChanged();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in background chart data loading: {ex.Message}");
            }
        }

        /// <summary>
        /// Load chart data using Web Worker (WASM/Browser)
        /// </summary>
        private async Task<Dictionary<Guid, BatchChartDataResponseDto>> LoadChartDataWithWorkerAsync(
            List<DeepSkyObjectSearchResultDto> searchResults,
            BatchChartDataRequestDto chartDataRequest)
        {
            try
            {
                // Worker input has one target per result: the id as a string, right ascension and
                // declination.
                var dsoTargets = searchResults
                    .Select(r => new
                    {
                        dsoId = r.Object.Id.ToString(),
                        ra = r.Object.RightAscension,
                        dec = r.Object.Declination
                    })
                    .ToList();

                // Calculate DST offset for worker
                int workerOffset = 0;
                // Offset in minutes between the window start and its UTC equivalent. If the
                // observatory conversion turns a 16:00 start into 14:00 UTC, the worker gets 120.
                if (chartDataRequest.Observatory != null)
                {
                    var utc = chartDataRequest.Observatory.ConvertObservatoryTimeToUtc(chartDataRequest.StartTime);
                    workerOffset = (int)Math.Round((chartDataRequest.StartTime - utc).TotalMinutes);
                }

                // Times are sent as round-trip strings and the step as minutes, under the property
                // names the worker reads.
                var requestPayload = new
                {
                    dsoTargets,
                    startTime = chartDataRequest.StartTime.ToString("o"),
                    endTime = chartDataRequest.EndTime.ToString("o"),
                    stepMinutes = chartDataRequest.TimeStep.TotalMinutes,
                    observer = new
                    {
                        observerLat = chartDataRequest.Observatory!.Latitude,
                        observerLon = chartDataRequest.Observatory.Longitude,
                        observatoryTimezoneOffsetMinutes = workerOffset
                    }
                };

                var requestJson = System.Text.Json.JsonSerializer.Serialize(requestPayload);
                Console.WriteLine($"[Worker Batch Chart] Calling worker for {dsoTargets.Count} DSOs");
                Logger.LogInformation(
                    "[DSO-TIME-DEBUG][Search][WorkerRequest] ObsTz={ObsTz} Start={Start:o}({StartKind}) End={End:o}({EndKind}) OffsetMin={OffsetMin}",
                    chartDataRequest.Observatory?.Timezone,
                    chartDataRequest.StartTime,
                    chartDataRequest.StartTime.Kind,
                    chartDataRequest.EndTime,
                    chartDataRequest.EndTime.Kind,
                    workerOffset);

                // dsoWorkerCalculateBatchChartData returns a JSON string; null or empty output
                // falls back to the C# calculation.
                var resultJson = await JSRuntime.InvokeAsync<string>(
                    "dsoWorkerCalculateBatchChartData", requestJson);

                if (string.IsNullOrEmpty(resultJson))
                {
                    Console.WriteLine("[Worker Batch Chart] Empty result, falling back to C#");
                    return await LoadChartDataWithCSharpAsync(searchResults, chartDataRequest);
                }

                // Parse the worker response into BatchChartDataResponseDto per DSO
                using var doc = System.Text.Json.JsonDocument.Parse(resultJson);
                var root = doc.RootElement;

                // Expected shape: a results object keyed by DSO id, each entry holding a
                // dataPoints array of time, altitude, azimuth, angularDistanceToMoon and a
                // moonPosition object. A missing property throws, which sends the whole batch to
                // the C# fallback.
                var resultsObj = root.GetProperty("results");
                var allChartData = new Dictionary<Guid, BatchChartDataResponseDto>();

                foreach (var prop in resultsObj.EnumerateObject())
                {
                    // Keys that do not parse as GUIDs are skipped.
                    if (!Guid.TryParse(prop.Name, out var dsoGuid))
                        continue;

                    var dsoData = prop.Value;
                    var dataPointsArr = dsoData.GetProperty("dataPoints");
                    var dataPoints = new List<ChartDataPointDto>();

                    foreach (var dpElement in dataPointsArr.EnumerateArray())
                    {
                        // The existing time comments hold: the UTC time becomes observatory local
                        // time with Kind Unspecified, the same form the C# path produces.
                        var timeStr = dpElement.GetProperty("time").GetString();
                        // Worker returns UTC (e.g. "2024-05-15T18:00:00.000Z")
                        // Parse to UTC, then convert to observatory local time
                        var utcTime = DateTime.Parse(timeStr!,
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AdjustToUniversal |
                            System.Globalization.DateTimeStyles.AssumeUniversal);

                        // Convert UTC to observatory local time (matching C# path)
                        // but unspecify Kind so SfChart doesn't re-shift
                        var time = chartDataRequest.Observatory != null
                            ? DateTime.SpecifyKind(chartDataRequest.Observatory.ConvertUtcToObservatoryTime(utcTime), DateTimeKind.Unspecified)
                            : DateTime.SpecifyKind(utcTime, DateTimeKind.Unspecified);
                        var altitude = dpElement.GetProperty("altitude").GetDouble();
                        var azimuth = dpElement.GetProperty("azimuth").GetDouble();
                        var angularDist = dpElement.GetProperty("angularDistanceToMoon").GetDouble();
                        var moonPos = dpElement.GetProperty("moonPosition");
                        var moonAlt = moonPos.GetProperty("altitude").GetDouble();
                        var moonAz = moonPos.GetProperty("azimuth").GetDouble();
                        var moonIllum = moonPos.GetProperty("illuminatedFraction").GetDouble();

                        dataPoints.Add(new ChartDataPointDto
                        {
                            Time = time,
                            DsoPosition = new Shared.Model.Common.CelestialPositionDto
                            {
                                Altitude = altitude,
                                Azimuth = azimuth
                            },
                            MoonPosition = new Shared.Model.Common.MoonPositionDto
                            {
                                Altitude = moonAlt,
                                Azimuth = moonAz,
                                IlluminatedFraction = moonIllum
                            },
                            AngularDistanceToMoon = angularDist
                        });
                    }

                    // Diagnostic logging of the first and last point of each DSO only.
                    if (dataPoints.Count > 0)
                    {
                        var first = dataPoints[0];
                        var last = dataPoints[^1];
                        Logger.LogInformation(
                            "[DSO-TIME-DEBUG][Search][WorkerParsed] TargetId={TargetId} First={First:o}({FirstKind}) Last={Last:o}({LastKind}) MoonFirstAlt={MoonFirstAlt:F2}",
                            dsoGuid,
                            first.Time,
                            first.Time.Kind,
                            last.Time,
                            last.Time.Kind,
                            first.MoonPosition?.Altitude ?? double.NaN);
                    }

                    // A DSO id repeated in the output keeps its last entry.
                    allChartData[dsoGuid] = new BatchChartDataResponseDto { DataPoints = dataPoints };
                }

                Console.WriteLine($"[Worker Batch Chart] Parsed {allChartData.Count} DSO chart data sets");
                return allChartData;
            }
            catch (Exception ex)
            {
                // Any parse or interop error recomputes every target with the C# service.
                Console.WriteLine($"[Worker Batch Chart] Error: {ex.Message}, falling back to C#");
                return await LoadChartDataWithCSharpAsync(searchResults, chartDataRequest);
            }
        }

        /// <summary>
        /// Load chart data using the C# astronomy service (native or non-browser fallback)
        /// </summary>
        private async Task<Dictionary<Guid, BatchChartDataResponseDto>> LoadChartDataWithCSharpAsync(
            List<DeepSkyObjectSearchResultDto> searchResults,
            BatchChartDataRequestDto chartDataRequest)
        {
            // Splits the results into batches of five by index and runs all batches at the same
            // time. Twelve results give index ranges 0-4, 5-9 and 10-11, which means three calls
            // to the astronomy service.
            var dsoIds = searchResults.Select(r => r.Object.Id).ToList();
            var rightAscensions = searchResults.Select(r => r.Object.RightAscension).ToList();
            var declinations = searchResults.Select(r => r.Object.Declination).ToList();

            // Create batches for efficient processing
            const int batchSize = 5; // Smaller batches for chart data due to computational complexity
            var batches = new List<List<int>>();

            for (int i = 0; i < dsoIds.Count; i += batchSize)
            {
                var batchIndices = Enumerable.Range(i, Math.Min(batchSize, dsoIds.Count - i)).ToList();
                batches.Add(batchIndices);
            }

            Console.WriteLine($"Processing {batches.Count} batches of chart data (C#)");

            // Process batches in parallel
            var batchTasks = batches.Select(async batchIndices =>
            {
                try
                {
                    var batchDsoIds = batchIndices.Select(i => dsoIds[i]).ToList();
                    var batchRa = batchIndices.Select(i => rightAscensions[i]).ToList();
                    var batchDec = batchIndices.Select(i => declinations[i]).ToList();

                    // Each batch passes the same observatory, window and step; only the ids and
                    // coordinates differ.
                    return await AstronomyService.GetBatchChartDataForMultipleDsosAsync(
                        batchDsoIds, batchRa, batchDec,
                        chartDataRequest.Observatory!,
                        chartDataRequest.StartTime,
                        chartDataRequest.EndTime,
                        chartDataRequest.TimeStep
                    );
                }
                catch (Exception ex)
                {
                    // A failed batch yields an empty map. Its DSOs stay without charts and count
                    // as missing again on the next background load.
                    Console.WriteLine($"Error loading chart data for batch: {ex.Message}");
                    return new Dictionary<Guid, BatchChartDataResponseDto>();
                }
            });

            var batchResults = await Task.WhenAll(batchTasks);

            // Merge all results
            var allChartData = new Dictionary<Guid, BatchChartDataResponseDto>();
            foreach (var batchResult in batchResults)
            {
                foreach (var chartData in batchResult)
                {
                    // A DSO id returned by several batches keeps the last value.
                    allChartData[chartData.Key] = chartData.Value;
                }
            }

            return allChartData;
        }


        private async void RefreshSearchWithNewConditions()
        {
            // Handler for observatory or date changes. Chart data depends on location and night,
            // so every cache, including the session's chart data, is dropped, and page 1 is
            // reloaded with a new search id and a fresh chart window. It is async void, so errors
            // are logged here and isLoading is cleared in every case.
            try
            {
                // Clear existing chart data cache
                _chartDataCache.Clear();
                _pageCache.Clear(); // Clear page cache since DSO data includes chart data
                SessionData.DSOChartData.Clear();
                
                // Reset to page 1 for new search
                currentPage = 1;
                
                // Refresh current search with new observatory/time conditions
                if (_currentFilter != null && SessionData.CurrentAstronomicalData != null)
                {
                    // Works on a copy, so the new id and chart request replace the filter in a
                    // single assignment.
                    var refreshFilter = _currentFilter.DeepCopy();
                    refreshFilter.SearchId = Guid.NewGuid().ToString();
                    refreshFilter.ChartDataRequest = CreateSearchChartDataRequest();
                    refreshFilter.Page = 1; // Reset to page 1
                    refreshFilter.IncludeChartData = true;
                    refreshFilter.IncludeImageData = true;
                    
                    // Reset search signature to force new search
                    _originalTotalCount = 0;
                    _hasServerCachedMetadata = false;  // Force fresh search
                    _lastSearchSignature = string.Empty;
                    _currentFilter = refreshFilter;
                    
                    // Set loading state
                    isLoading = true;
                    // The spinner is rendered before loading. The LoadPage call then passes
                    // pageSizeOrSortChanged, so the page cache is skipped and the request takes
                    // the non-initial branch, with the server cache off because
                    // _hasServerCachedMetadata was just cleared.
                    await InvokeAsync(StateHasChanged);
                    
                    // Perform fresh search
                    await LoadPage(pageSizeOrSortChanged: true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error refreshing search after observatory/date change");
                isLoading = false;
                await InvokeAsync(StateHasChanged);
            }
            finally
            {
                isLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #region IDisposable

        /// <summary>
        /// Removes the four handlers added during initialization, so the shared session and sidebar
        /// services no longer hold or re-render this instance. It then disposes the last token
        /// source and asks the page script to remove the sticky filter listener.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from sidebar state changes
            SidebarStateService.SidebarStateChanged -= OnSidebarStateChanged;
            SessionData.OnOfflineDatabaseStatusChanged -= OnDatabaseStatusChanged;
            SessionData.OnSeasonalObservabilityCacheStatusChanged -= OnSeasonalObservabilityCacheStatusChanged;
            SessionData.OnObservatoryOrDateChanged -= RefreshSearchWithNewConditions;
            
            _cancellationTokenSource?.Dispose();
            JSRuntime.InvokeVoidAsync("cleanupStickyFilterListener");
        }

        /// <summary>
        /// Re-renders on any catalogue status change. Once the catalogue is available while no
        /// results exist but a search term is set, it starts the search that was blocked before.
        /// </summary>
        private async void OnDatabaseStatusChanged()
        {
            try
            {
                await InvokeAsync(StateHasChanged);
                
                // Trigger search if database just became available and we have a filter but no results
                if (SessionData.IsOfflineDatabaseAvailable && 
                    (searchResults == null || !searchResults.Any()) &&
                    !string.IsNullOrEmpty(_currentFilter?.SearchTerm))
                {
                    Logger.LogInformation("Database initialization completed, triggering initial search");
                    await SearchObjects();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling database status change");
            }
        }

        #endregion

        #region Search Methods

        /// <summary>
        /// Perform search and reset to page 1 - this is the main entry point for new searches
        /// </summary>
        private async Task SearchObjects()
        {
            // Entry point for a new search. It is blocked without the catalogue; otherwise it
            // shows the spinner, notifies the parent, drops every cache and the search id, and
            // loads page 1 as an initial search.
            if (!IsDsoSearchReady)
            {
                Logger.LogWarning("Search blocked: Offline database is not available");
                return;
            }
            
            isLoading = true;
            _isInitialSearch = true;
            await NotifyPaginationChangedAsync();
            
            await InvokeAsync(StateHasChanged);
            
            // Clear all caches on new search
            ResetOptimizedPagingState();
            
            currentPage = 1;
            // With the search id cleared, LoadPage creates a new one and takes the initial branch.
            await LoadPage();
        }

        /// <summary>
        /// Returns an English message, unlike the localized banners, chosen by whether the download
        /// is running.
        /// </summary>
        private string GetOfflineDbBlockedMessage()
        {
            if (DatabaseInitService.IsInitializing)
            {
                return "DSO search is currently unavailable while the offline database is downloading.";
            }

            return "DSO search requires the offline database. Go to Settings and download/update the DSO database.";
        }

        private void NavigateToSettings()
        {
            // Used by the catalogue warning banner's settings button.
            NavigationManager.NavigateTo("/settings");
        }

        /// <summary>
        /// Clears all local paging state and both search ids. The next page-1 LoadPage therefore
        /// creates a new id and asks the server for a fresh metadata cache.
        /// </summary>
        private void ResetOptimizedPagingState()
        {
            _pageCache.Clear();
            _chartDataCache.Clear(); // Clear chart data cache since it's now part of the main search results
            _allMatchingMetadata.Clear();
            _hasServerCachedMetadata = false;
            _currentSearchId = null;
            _currentFilter.SearchId = null;
        }

        /// <summary>
        /// Joins every search criterion with '|'. Lists are comma-joined, null lists become empty,
        /// and seasonal dates use yyyy-MM-dd. Two filters give the same string only when these
        /// criteria match; sort, paging and the observation window are not part of it.
        /// </summary>
        private string GenerateSearchSignature()
        {
            return $"{_currentFilter.SearchTerm}|" +
                   $"{string.Join(",", _currentFilter.Catalogs ?? new List<string>())}|" +
                   $"{string.Join(",", _currentFilter.ObjectTypes ?? new List<string>())}|" +
                   $"{string.Join(",", _currentFilter.Constellations ?? new List<string>())}|" +
                   $"{_currentFilter.MinMagnitude}|{_currentFilter.MaxMagnitude}|" +
                   $"{_currentFilter.MinSize}|{_currentFilter.MaxSize}|" +
                   $"{string.Join(",", _currentFilter.RequiredObservabilityFilters ?? new List<string>())}|" +
                   $"{_currentFilter.MinObservabilityDurationMinutes}|" +
                   $"{_currentFilter.SeasonalObservabilityStartDate?.Date:yyyy-MM-dd}|" +
                   $"{_currentFilter.SeasonalObservabilityEndDate?.Date:yyyy-MM-dd}|" +
                   $"{_currentFilter.MinSeasonalObservabilityHours}";
        }

        /// <summary>
        /// Central load routine for every search, paging, sort and refresh path. It cancels any
        /// running load and serves a cached page without a request when allowed. Otherwise it sends
        /// the filter with chart and image data, caches the page, publishes to SessionData, starts
        /// background charts for results that lack them, and notifies OnSearchDone.
        /// pageSizeOrSortChanged skips the page cache and the initial branch. usePagingFromFilter
        /// keeps the filter's Page and PageSize.
        /// </summary>
        private async Task LoadPage(bool pageSizeOrSortChanged = false, bool usePagingFromFilter = false)
        {
            if (!IsDsoSearchReady)
            {
                Logger.LogWarning("Page load blocked: Offline database is not available");
                return;
            }
            
            // Each load closes the filter panel flag and resets the initial marker; the initial
            // branch below sets the marker again.
            _showFilterPanel = false;
            _isInitialSearch = false;

            // Always scroll to top when loading a new page
            await ScrollToResultsTop();

            // Clear cache if this is a new search
            if (_currentSearchId != _currentFilter.SearchId)
            {
                // A different search id means the cached pages belong to another search.
                ResetOptimizedPagingState();
            }

            // Cancelling the previous source makes a superseded load return at its cancellation
            // check instead of publishing stale results.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            isLoading = true;

            try
            {
                // Normally the filter is aligned with currentPage and pageSize;
                // ApplyFilterAndSearch wrote the filter's values itself and asks to keep them.
                if (!usePagingFromFilter)
                {
                    _currentFilter.Page = currentPage;
                    _currentFilter.PageSize = pageSize;
                }

                // Check cache first for instant page navigation
                if (!pageSizeOrSortChanged && _pageCache.ContainsKey(currentPage))
                {
                    // Cache hit. A response is rebuilt from the cached rows plus the totals of the
                    // last published response, so totals carry over from the page shown before.
                    Console.WriteLine($"Loading page {currentPage} from cache (instant)");

                    var cachedPageResults = _pageCache[currentPage];

                    var cachedResponse = new DeepSkyObjectSearchResponseDto
                    {
                        Results = cachedPageResults,
                        TotalCount = totalCount,
                        Page = currentPage,
                        PageSize = pageSize,
                        TotalPages = totalPages,
                        ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(_chartDataCache),
                        AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>(),
                        HasServerCachedMetadata = _hasServerCachedMetadata
                    };
                    
                    SessionData.UpdateDSOSearchResults(_currentFilter, cachedResponse);

                    // Rows still without charts get them in the background, after the cached page
                    // is already visible.
                    if (GetSearchResultsMissingChartData(cachedPageResults).Count > 0)
                    {
                        LoadChartDataInBackground();
                    }
                    return;
                }

                // Use optimized search - chart data will be included in results
                _currentFilter.IncludeChartData = true;
                // Every request asks for chart and image data over the shared night window.
                _currentFilter.ChartDataRequest = CreateSearchChartDataRequest();
                _currentFilter.IncludeImageData = true;
                // A new id is created only on page 1 of a search that has none: a GUID plus the
                // local time, UTF-8 encoded in Base64, with '+' and '/' replaced and '=' removed
                // so it is URL-friendly.
                if (string.IsNullOrEmpty(_currentFilter.SearchId) && currentPage == 1)
                {
                    string uniqueKey = $"{Guid.NewGuid()}_{DateTime.Now}";
                    byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(uniqueKey);
                    _currentFilter.SearchId = Convert.ToBase64String(plainTextBytes).Replace("+", "-").Replace("/", "_").Replace("=", "");
                }
                // Records which search the following cached pages belong to.
                if (!string.IsNullOrEmpty(_currentFilter.SearchId))
                    _currentSearchId = _currentFilter.SearchId;

                isSearching = true;

                DeepSkyObjectSearchResponseDto response;

                // Page 1 without a sort or size change is an initial search, after which the
                // server may report that it cached the matching metadata. Every other load asks
                // for the server cache if one exists.
                if (!pageSizeOrSortChanged && currentPage == 1)
                {
                    // Initial search - server will cache metadata for future page requests
                    _isInitialSearch = true;
                    Console.WriteLine($"Initial search for page {currentPage} - server will cache metadata server-side");

                    response = await DSOSearchService.SearchDeepSkyObjectsAsync(_currentFilter, cancellationToken);

                    // Track if server cached the metadata
                    if (response.HasServerCachedMetadata == true)
                    {
                        // The flag stays set until a new search, sort-free reset or refresh clears
                        // it through ResetOptimizedPagingState or RefreshSearchWithNewConditions.
                        _hasServerCachedMetadata = true;
                        Console.WriteLine($"Server cached metadata for optimized paging (total results: {response.TotalCount})");
                    }
                }
                else
                {
                    // Subsequent pages - use server cache
                    Console.WriteLine($"Loading page {currentPage} using server-side cached metadata");
                    
                    // UseServerCache is on only for this request and switched off right after, so
                    // the filter published to the session never carries it.
                    _currentFilter.UseServerCache = _hasServerCachedMetadata;
                    _currentFilter.LoadByDsoIds = []; // Not needed anymore

                    response = await DSOSearchService.SearchDeepSkyObjectsAsync(_currentFilter, cancellationToken);

                    _currentFilter.UseServerCache = false;
                }

                // A load superseded or cancelled during the request stops here without publishing;
                // the finally block still runs.
                if (cancellationToken.IsCancellationRequested)
                    return;

                // Cache the page results for instant navigation
                if (response.Results?.Any() == true)
                {
                    // Stores a copy, so later changes to the response list do not change the
                    // cached page.
                    _pageCache[currentPage] = new List<DeepSkyObjectSearchResultDto>(response.Results);
                    Console.WriteLine($"Cached page {currentPage} with {response.Results.Count} results");
                }

                // Update session data with results including chart data and metadata
                // Don't cache AllMatchingMetadata - it's only needed during SearchObservations for pagination display
                var finalResponse = new DeepSkyObjectSearchResponseDto
                {
                    Results = response.Results,
                    TotalCount = response.TotalCount,
                    Page = currentPage,
                    PageSize = pageSize,
                    TotalPages = response.TotalPages,
                    ChartData = response.ChartData, // Use chart data from response
                    AllMatchingMetadata = [] // No longer needed - server handles metadata caching
                };
                
                // Update session data
                SessionData.UpdateDSOSearchResults(_currentFilter, finalResponse);
                
                // Update local chart data cache for future page navigations
                CacheChartDataForCurrentSearch(response.ChartData);

                // Results the server sent without chart data are completed in the background.
                if (GetSearchResultsMissingChartData(response.Results ?? new List<DeepSkyObjectSearchResultDto>()).Count > 0)
                {
                    // Some results are missing chart data, start background loading
                    LoadChartDataInBackground();
                }

                // Runs after publishing, so a parent reading the session sees the new results.
                await TriggerOnSearchDoneCallback(response.Results ?? new List<DeepSkyObjectSearchResultDto>());

                isSearching = false;
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves the previous session results in place.
                Console.WriteLine("Search operation was cancelled by user");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error searching deep sky objects: {ex.Message}");
                // Any other failure publishes an empty response with one page and passes an empty
                // list to the parent.
                SessionData.UpdateDSOSearchResults(_currentFilter, new DeepSkyObjectSearchResponseDto
                {
                    Results = [],
                    TotalCount = 0,
                    TotalPages = 1,
                    ChartData = new Dictionary<Guid, BatchChartDataResponseDto>()
                });
                await TriggerOnSearchDoneCallback([]);
            }
            finally
            {
                // A seasonal refresh that arrived during this load runs now, once, if the filter
                // still uses seasonal observability.
                isLoading = false;
                if (_pendingSeasonalSearchRefresh &&
                    _currentFilter.HasSeasonalObservabilityFilter())
                {
                    _pendingSeasonalSearchRefresh = false;
                    await LoadPage();
                }
            }
        }

        /// <summary>
        /// Trigger OnSearchDone callback with proper optimization support for paging filters
        /// </summary>
        private async Task TriggerOnSearchDoneCallback(List<DeepSkyObjectSearchResultDto> results)
        {
            // Sends results to the parent after clearing the loading flags and rendering. In
            // all-results mode it sends only for initial searches: the full set through
            // CollectAllSearchResults when the server cached metadata, otherwise the current page;
            // later page loads send nothing. Outside that mode the current page is always sent.
            if (!OnSearchDone.HasDelegate)
                return;

            // Update button enabled state BEFORE invoking callback
            isSearching = false;
            isLoading = false;

            // Force UI update before invoking the callback
            await InvokeAsync(StateHasChanged);
            if (OnSearchDoneAllDSO)
            {
                // When OnSearchDoneAllDSO is true, collect all results only on the initial search
                if (_isInitialSearch)
                {
                    if (_hasServerCachedMetadata && SessionData.LastDSOSearchResponse != null)
                    {
                        var allResults = await CollectAllSearchResults();
                        await OnSearchDone.InvokeAsync(allResults);
                    }
                    else
                    {
                        await OnSearchDone.InvokeAsync(results);
                    }
                }
            }
            else
            {
                // When OnSearchDoneAllDSO is false, always use current page results
                await OnSearchDone.InvokeAsync(results);
            }
        }

        /// <summary>
        /// Collect all search results with pagination filter for complete dataset
        /// </summary>
        private async Task<List<DeepSkyObjectSearchResultDto>> CollectAllSearchResults()
        {
            // Perform a large search with optimized paging filter to get all results efficiently
            // This prevents re-applying all filters and re-calculating visibility for each page
            var largeSearchFilter = _currentFilter.DeepCopy();
            // A single request for page 1 with page size 500 from the server cache. No further
            // pages are requested, so the parent sees at most what that one page returns.
            largeSearchFilter.UseServerCache = true; // Always use server cache for efficiency
            largeSearchFilter.LoadByDsoIds = []; // Use server cache, not individual IDs
            largeSearchFilter.PageSize = 500; // Use a large page size to get all results in one request
            largeSearchFilter.Page = 1; // Always start from page 1 for complete dataset

            // Reuses the running token source while it is live, so CancelSearch also cancels this
            // request; otherwise a new source replaces it.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
            }
            
            var response = await DSOSearchService.SearchDeepSkyObjectsAsync(largeSearchFilter, _cancellationTokenSource.Token);

            return response.Results;
        }


        #endregion

        #region Filter and Event Handlers



        /// <summary>
        /// Search DSO objects when Enter key is pressed in the search box
        /// </summary>
        private async Task OnSearchTermSubmit()
        {
            // Only search if there's text to search
            if (string.IsNullOrWhiteSpace(_currentFilter.SearchTerm))
                return;


            // Starts a new search from page 1 with the current term and criteria.
            await SearchObjects();
        }

        private void OnSearchTermInput(InputEventArgs args)
        {
            // Keeps the filter's term in step with each keystroke; no search runs until submit or
            // the search button.
            _currentFilter.SearchTerm = args.Value;
        }

        private void ToggleFilterPanel()
        {
            // Only flips _showFilterPanel; every load sets it back to false.
            _showFilterPanel = !_showFilterPanel;
        }

        /// <summary>
        /// Check if any filters are currently active
        /// </summary>
        private bool HasActiveFilters()
        {
            // True when any list criterion is non-empty or any optional bound, the seasonal
            // filter, the observation window or the popularity filter is set. A null filter gives
            // false.
            return _currentFilter?.Catalogs?.Any() == true ||
                   _currentFilter?.ObjectTypes?.Any() == true ||
                   _currentFilter?.Constellations?.Any() == true ||
                   _currentFilter?.MinMagnitude.HasValue == true ||
                   _currentFilter?.MaxMagnitude.HasValue == true ||
                   _currentFilter?.MinSize.HasValue == true ||
                   _currentFilter?.MaxSize.HasValue == true ||
                   _currentFilter?.RequiredObservabilityFilters?.Any() == true ||
                   _currentFilter?.MinObservabilityDurationMinutes.HasValue == true ||
                   _currentFilter?.HasSeasonalObservabilityFilter() == true ||
                   _currentFilter?.ObservationWindow?.StartTime.HasValue == true ||
                   _currentFilter?.ObservationWindow?.EndTime.HasValue == true ||
                   _currentFilter?.ObservationWindow?.MinAltitude.HasValue == true ||
                   _currentFilter?.ObservationWindow?.MinAltitudeOverride.HasValue == true ||
                   _currentFilter?.PopularityFilter.HasValue == true;
        }

        /// <summary>
        /// All four must hold: a seasonal filter is active, a build is running, an observatory is
        /// selected, and the build is for that observatory.
        /// </summary>
        private bool ShowSeasonalCacheBanner()
        {
            var status = SessionData.SeasonalObservabilityCacheStatus;
            var selectedObservatoryId = SessionData.SelectedObservatory?.Id;
            return _currentFilter.HasSeasonalObservabilityFilter() &&
                   status.IsBuilding &&
                   selectedObservatoryId.HasValue &&
                   status.ObservatoryId == selectedObservatoryId;
        }

        /// <summary>
        /// An error message wins. Otherwise the status message or a default is used, followed by
        /// the observatory name when one is known.
        /// </summary>
        private string GetSeasonalCacheBannerMessage()
        {
            var status = SessionData.SeasonalObservabilityCacheStatus;
            if (!string.IsNullOrWhiteSpace(status.ErrorMessage))
            {
                return status.ErrorMessage;
            }

            var message = string.IsNullOrWhiteSpace(status.Message)
                ? "Preparing seasonal observability cache..."
                : status.Message;

            return string.IsNullOrWhiteSpace(status.ObservatoryName)
                ? message
                : $"{message} Observatory: {status.ObservatoryName}";
        }

        /// <summary>
        /// Converts the UTC estimate to device local time and formats it as short date and time in
        /// the current culture.
        /// </summary>
        private string FormatSeasonalEta(DateTime estimatedCompletionUtc)
        {
            return estimatedCompletionUtc.ToLocalTime().ToString("g");
        }

        private static string FormatSeasonalCoverageDate(DateTime date)
        {
            // Short date pattern of the current culture.
            return date.ToString("d");
        }

        /// <summary>
        /// Past estimates read "soon". Above an hour it shows hours with one decimal: 90 minutes
        /// left gives "~1.5h left", exactly 2 hours gives "~2h left". Below an hour it shows whole
        /// minutes with a floor of 1: 20 seconds gives "~1 min left", and 59.6 minutes gives "~60
        /// min left".
        /// </summary>
        private string FormatSeasonalRemaining(DateTime estimatedCompletionUtc)
        {
            var remaining = estimatedCompletionUtc - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
            {
                return "soon";
            }

            if (remaining.TotalHours >= 1)
            {
                return $"~{Math.Round(remaining.TotalHours, 1):0.#}h left";
            }

            return $"~{Math.Max(1, (int)Math.Round(remaining.TotalMinutes)):0} min left";
        }

        /// <summary>
        /// Get CSS class for filter button based on active state
        /// </summary>
        private string GetFilterButtonCssClass()
        {
            // A filled primary style when any criterion is active, outlined otherwise.
            var baseClass = "e-round";
            return HasActiveFilters() ? $"{baseClass} e-primary" : $"{baseClass} e-outline";
        }

        /// <summary>
        /// Page count for views without a known total: one page beyond the current one while more
        /// rows exist, capped at 999, else the current page. Page 4 with more available gives 5.
        /// </summary>
        private int GetProgressivePaginationTotalPages()
        {
            if (CanGoToNextPage)
            {
                return Math.Min(currentPage + 1, 999);
            }

            return currentPage;
        }

        /// <summary>
        /// Applies a filter from the desktop sidebar or the overlay. It is blocked without the
        /// catalogue, otherwise it starts a new search from page 1.
        /// </summary>
        private async Task ApplyFilters(DeepSkyObjectSearchFilterDto filter)
        {
            if (!IsDsoSearchReady)
            {
                Logger.LogWarning("Filter application blocked: Offline database is not available");
                return;
            }
            
            isLoading = true;
            // A deep copy, so edits the panel keeps making to its own object do not change the
            // applied search.
            _currentFilter = filter.DeepCopy();
            EnsureSeasonalObservabilityDatesInitialized(_currentFilter);
            _showFilterPanel = false; // Close panel after applying filters
            // Rendered before the load so the spinner shows right away.
            StateHasChanged();
            // Clearing the search id makes LoadPage treat this as a new search.
            ResetOptimizedPagingState();

            currentPage = 1;
            await LoadPage(false, false);
        }



        /// <summary>
        /// Replaces the filter with a default one, with seasonal dates filled, and drops paging
        /// state without starting a search.
        /// </summary>
        private void ResetFilters()
        {
            _currentFilter = new DeepSkyObjectSearchFilterDto();
            EnsureSeasonalObservabilityDatesInitialized(_currentFilter);
            ResetOptimizedPagingState();
            currentPage = 1;
            StateHasChanged();
        }

        /// <summary>
        /// Both dates set: kept as they are. Otherwise the range the filter can derive is used, and
        /// failing that today through the same day three months later.
        /// </summary>
        private static void EnsureSeasonalObservabilityDatesInitialized(DeepSkyObjectSearchFilterDto filter)
        {
            if (filter.SeasonalObservabilityStartDate.HasValue &&
                filter.SeasonalObservabilityEndDate.HasValue)
            {
                return;
            }

            var seasonalRange = filter.TryGetSeasonalObservabilityRange();
            if (seasonalRange.HasValue)
            {
                filter.SeasonalObservabilityStartDate = seasonalRange.Value.StartDate;
                filter.SeasonalObservabilityEndDate = seasonalRange.Value.EndDate;
                return;
            }

            filter.SeasonalObservabilityStartDate = DateTime.Today;
            filter.SeasonalObservabilityEndDate = DateTime.Today.AddMonths(3);
        }

        #endregion

        #region Navigation and Object Details

        /// <summary>
        /// Saves the scroll position, records a navigation context that points back to the search
        /// list, and opens the object page. The label falls back from identifier to primary name to
        /// "Object".
        /// </summary>
        private async Task ViewObjectDetails(DeepSkyObjectDto obj)
        {
            await SaveScrollPosition();

            SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
            {
                SourcePage = "DSOSearch",
                SourceTitle = "Search",
                SourceUrl = "/objects-list",
                TargetName = obj.Identifier ?? obj.PrimaryName ?? "Object"
            };
            NavigationManager.NavigateTo($"/object/{obj.Id}");
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// Handle loading data when grid requests specific page and page size
        /// </summary>
        private async Task OnLoadData((int Page, int PageSize) request)
        {
            // Handles page requests from the result views. The parent is notified before and
            // after, so its paging buttons reflect the loading state and then the result.
            isLoading = true;
            await NotifyPaginationChangedAsync();
            await InvokeAsync(StateHasChanged);
            
            bool pageSizeChanged = false;
            
            // Check if page size has changed and cache needs to be cleared
            if (request.PageSize != pageSize)
            {
                Console.WriteLine($"Page size changed from {pageSize} to {request.PageSize} - clearing cache");
                // A new page size invalidates the cached pages, so LoadPage is told to skip the
                // page cache and take the non-initial branch.
                pageSizeChanged = true;
            }

            // Update current page and page size
            currentPage = request.Page;
            pageSize = request.PageSize;

            // Load the requested page
            await LoadPage(pageSizeChanged, false);
            
            // Update pagination buttons after load completes
            await NotifyPaginationChangedAsync();
        }

        /// <summary>
        /// Scroll results container to top
        /// </summary>
        private async Task ScrollToResultsTop()
        {
            try
            {
                // Reset scroll position to top
                await JSRuntime.InvokeVoidAsync("setScrollPosition", "mainContentArea", 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to scroll to results top: {ex.Message}");
            }
        }

        /// <summary>
        /// Save current scroll position before navigating away
        /// </summary>
        private async Task SaveScrollPosition()
        {
            try
            {
                // The position is stored as a preference so it survives navigating to the object
                // page and back.
                var scrollPosition = await JSRuntime.InvokeAsync<int>("getScrollPosition", "mainContentArea");
                await _userPreferenceService.SetPreferenceAsync("DSOSearchScrollPosition", scrollPosition);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to save scroll position: {ex.Message}");
            }
        }

        /// <summary>
        /// Restore scroll position after returning to the search page
        /// </summary>
        private async Task RestoreScrollPosition()
        {
            try
            {
                // A zero or missing position does nothing.
                int scrollPosition = await _userPreferenceService.GetPreferenceAsync<int>("DSOSearchScrollPosition", 0);
                if (scrollPosition > 0)
                {
                    // Give the page time to fully render before restoring scroll
                    await Task.Delay(500);
                    // Runs after a 500 ms wait so the results exist before scrolling; the stored
                    // position is then reset to 0 so it restores only once.
                    await JSRuntime.InvokeVoidAsync("setScrollPosition", "mainContentArea", scrollPosition);

                    // Clear the saved position so it doesn't restore again
                    await _userPreferenceService.SetPreferenceAsync("DSOSearchScrollPosition", 0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to restore scroll position: {ex.Message}");
            }
        }

        /// <summary>
        /// Optimize scroll performance by adding necessary CSS properties
        /// </summary>
        private async Task OptimizeScrollPerformance()
        {
            try
            {
                // Failures are written to the console only.
                await JSRuntime.InvokeVoidAsync("optimizeScrollPerformance", "mainContentArea");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to optimize scroll performance: {ex.Message}");
            }
        }

        #endregion

        #region Cancellation

        /// <summary>
        /// Cancel the current search operation
        /// </summary>
        private void CancelSearch()
        {
            // Only acts on a live token source. It clears isLoading at once; the pending request
            // then ends as cancelled, or stops at the cancellation check in LoadPage.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.Token.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
                isLoading = false;
                Console.WriteLine("Search cancelled by user");
            }
        }

        private void CancelSeasonalCacheBuild()
        {
            // Stops the search first, then the seasonal cache build in the local store.
            CancelSearch();
            IndexedDbDsoService.CancelSeasonalObservabilityCacheBuild();
        }

        #endregion

        #region Sidebar State Management

        /// <summary>
        /// Handle sidebar state changes to refresh sliders when sidebar is expanded
        /// </summary>
        public async Task OnSidebarStateChanged()
        {
            // Refreshes the sliders of the captured filter panel when the sidebar state changes;
            // errors are logged.
            try
            {
                // Refresh the range sliders in the filter content component
                if (_filterContentComponent != null)
                {
                    await _filterContentComponent.RefreshSlidersAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error refreshing sliders after sidebar state change");
            }
        }

        /// <summary>
        /// Apply an external filter and trigger search (called from SkyAtlas)
        /// </summary>
        public async Task ApplyFilterAndSearch(DeepSkyObjectSearchFilterDto filter, bool resetFilterAfterSearch = false, bool forceFreshSearch = false)
        {
            // Store current filter state for potential restoration
            var originalFilter = _currentFilter.DeepCopy();
            
            // Applies a filter handed in by a parent, as a copy. The load always starts at page 1,
            // and PageSize is taken from the filter when positive, else kept. forceFreshSearch
            // publishes an empty response first so stale results disappear. resetFilterAfterSearch
            // restores the previous filter after the load while the loaded results stay in the
            // session.
            try
            {
                // Apply the provided filter
                _currentFilter = filter.DeepCopy();
                currentPage = Math.Max(1, _currentFilter.Page > 0 ? _currentFilter.Page : 1);
                pageSize = Math.Max(1, _currentFilter.PageSize > 0 ? _currentFilter.PageSize : pageSize);
                _currentFilter.Page = 1;
                currentPage = 1;
                _currentFilter.Page = currentPage;
                _currentFilter.PageSize = pageSize;

                // A forced fresh search drops local state and shows an empty result set while the
                // request runs.
                if (forceFreshSearch)
                {
                    ResetOptimizedPagingState();
                    _currentFilter.SearchId = Guid.NewGuid().ToString("N");
                    SessionData.UpdateDSOSearchResults(_currentFilter, new DeepSkyObjectSearchResponseDto
                    {
                        Results = new List<DeepSkyObjectSearchResultDto>(),
                        TotalCount = 0,
                        Page = currentPage,
                        PageSize = pageSize,
                        TotalPages = 1,
                        ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(),
                        AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>()
                    });
                }
                
                // Close filter panel
                _showFilterPanel = false;
                
                // Show loading state
                isLoading = true;
                await NotifyPaginationChangedAsync();
                await InvokeAsync(StateHasChanged);
                
                // Perform search
                if (!forceFreshSearch)
                {
                    // Without the forced path the paging state is reset here instead, so either
                    // way LoadPage starts a new search.
                    ResetOptimizedPagingState();
                }

                // usePagingFromFilter is passed, so LoadPage keeps the Page and PageSize just
                // written into the filter.
                currentPage = Math.Max(1, _currentFilter.Page);
                await LoadPage(false, true);
                await NotifyPaginationChangedAsync();
                
                // Restore original filter if temporary search was requested
                if (resetFilterAfterSearch)
                {
                    // Only the working filter is restored; session filter and results still
                    // describe the search just run.
                    _currentFilter = originalFilter;
                }
                
                // Update UI
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // On failure the spinner is cleared; the earlier filter is not restored.
                Logger.LogError(ex, "Error applying external filter and searching");
                isLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Read-only paging state for a parent that draws its own paging controls.
        /// </summary>
        public int CurrentPage => currentPage;

        public int CurrentPageSize => pageSize;

        /// <summary>
        /// With a known total it is the response's page count, otherwise the progressive count from
        /// GetProgressivePaginationTotalPages.
        /// </summary>
        public int EffectiveTotalPages => HasTotalCount ? totalPages : GetProgressivePaginationTotalPages();

        public bool CanGoToPreviousPage => currentPage > 1;

        /// <summary>
        /// Also true without a known total when the page is full: page size 20 with 20 results
        /// assumes more rows exist.
        /// </summary>
        public bool CanGoToNextSearchPage => CanGoToNextPage || (!HasTotalCount && searchResults.Count >= pageSize);

        public bool IsSearchLoading => isLoading;

        /// <summary>
        /// Ignores sizes of zero or less and the current size. By default it reloads from page 1
        /// through OnLoadData. Otherwise it re-pages only the rows already in the session.
        /// </summary>
        public async Task SetPageSizeAsync(int newPageSize, bool reloadCurrentSearch = true)
        {
            if (newPageSize <= 0 || newPageSize == pageSize)
                return;

            if (reloadCurrentSearch)
            {
                await OnLoadData((1, newPageSize));
                return;
            }

            // Build the local state from the already downloaded results only.
            currentPage = 1;
            pageSize = newPageSize;
            _pageCache.Clear();
            _currentFilter.Page = currentPage;
            _currentFilter.PageSize = pageSize;

            // Local re-paging: with a session total of 0 and 20 loaded rows, a new size of 8 shows
            // the first 8 rows, a total of 20 and 3 pages. Only the first page is built; the page
            // cache is cleared.
            var downloadedResults = searchResults.Take(pageSize).ToList();
            var totalCachedCount = Math.Max(totalCount, searchResults.Count);
            var totalCachedPages = Math.Max(1, (int)Math.Ceiling(totalCachedCount / (double)pageSize));

            SessionData.UpdateDSOSearchResults(_currentFilter, new DeepSkyObjectSearchResponseDto
            {
                Results = downloadedResults,
                TotalCount = totalCachedCount,
                Page = currentPage,
                PageSize = pageSize,
                TotalPages = totalCachedPages,
                ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(_chartDataCache),
                AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>()
            });

            await NotifyPaginationChangedAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Restore the DSO search view from the current shared search filter/results.
        /// Used when the DSO tab is hidden and re-shown without replacing shared search results.
        /// </summary>
        public async Task RestoreFromSharedSearchStateAsync(bool resetLocalCache = true)
        {
            // Rebuilds local state from the session without a request. The filter is copied from
            // the session when present, and the page comes from the filter when positive, else
            // from the response, else 1: a filter page of 0 with a response page of 3 gives 3.
            // Page size follows the same order, falling back to the current size.
            if (resetLocalCache)
            {
                ResetOptimizedPagingState();
            }

            if (SessionData.LastDSOSearchFilter != null)
            {
                _currentFilter = SessionData.LastDSOSearchFilter.DeepCopy();
            }

            currentPage = Math.Max(1, SessionData.LastDSOSearchFilter?.Page > 0
                ? SessionData.LastDSOSearchFilter.Page
                : SessionData.LastDSOSearchResponse?.Page ?? 1);

            pageSize = Math.Max(1, SessionData.LastDSOSearchFilter?.PageSize > 0
                ? SessionData.LastDSOSearchFilter.PageSize
                : SessionData.LastDSOSearchResponse?.PageSize ?? pageSize);

            _currentFilter.Page = currentPage;
            _currentFilter.PageSize = pageSize;
            isLoading = false;
            isSearching = false;

            await NotifyPaginationChangedAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Does nothing at the last page; otherwise it loads the next page through the same path as
        /// the result views.
        /// </summary>
        public async Task GoToNextPageAsync()
        {
            if (!CanGoToNextSearchPage)
                return;

            await OnLoadData((currentPage + 1, pageSize));
        }

        /// <summary>
        /// Does nothing on page 1.
        /// </summary>
        public async Task GoToPreviousPageAsync()
        {
            if (!CanGoToPreviousPage)
                return;

            await OnLoadData((currentPage - 1, pageSize));
        }

        /// <summary>
        /// Returns a completed task when no parent listens, so callers can always await it.
        /// </summary>
        private Task NotifyPaginationChangedAsync()
        {
            return OnPaginationChanged.HasDelegate
                ? OnPaginationChanged.InvokeAsync()
                : Task.CompletedTask;
        }

        /// <summary>
        /// If will delete the current opened saved filter
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private async Task DeleteConfirmed(bool result)
        {
            // Deletes only on a yes answer; failures are written to the console.
            if (!result) return;
            try
            {
                await DSOSearchService.DeleteSavedFilterAsync(currentFilterId);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error deleting filter: {ex.Message}");
            }
        }

        private void InitializeQuickSortOptions()
        {
            // Every SortField value, in declaration order.
            _quickSortFieldOptions = Enum.GetValues<SortField>();
        }

        /// <summary>
        /// Localized display name per sort field; values without an entry show their enum name.
        /// </summary>
        private string GetQuickSortFieldDisplayName(SortField sortField) => sortField switch
        {
            SortField.Popularity => localizer["Popularity"],
            SortField.RightAscension => localizer["RightAscension"],
            SortField.Declination => localizer["Declination"],
            SortField.ObjectType => localizer["ObjectType"],
            SortField.Name => localizer["Name"],
            SortField.Size => localizer["Size"],
            SortField.Magnitude => localizer["Magnitude"],
            SortField.ObservabilityDuration => localizer["ObservabilityDuration"],
            _ => sortField.ToString()
        };

        /// <summary>
        /// Descending order gets the primary style.
        /// </summary>
        private string GetSortDirectionButtonClass()
        {
            return !_currentFilter.SortAscending
                ? "am-action-btn am-action-btn--primary am-action-btn--icon"
                : "am-action-btn am-action-btn--icon";
        }

        /// <summary>
        /// Icon for the current direction: one icon for descending, another for ascending.
        /// </summary>
        private string GetSortDirectionIcon()
        {
            return !_currentFilter.SortAscending ? "e-icons e-sorting-3" : "e-icons e-sorting-2";
        }

        /// <summary>
        /// Localized label for the current direction.
        /// </summary>
        private string GetSortDirectionTooltip()
        {
            return _currentFilter.SortAscending ? localizer["Ascending"] : localizer["Descending"];
        }

        private async Task OnQuickSortFieldChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<SortField, SortField> args)
        {
            _currentFilter.SortBy = args.Value;
            await ApplyQuickSort();
        }

        private async Task ToggleSortDirection()
        {
            _currentFilter.SortAscending = !_currentFilter.SortAscending;
            await ApplyQuickSort();
        }

        /// <summary>
        /// Sorting reorders the whole result set, so page, chart and metadata caches are dropped
        /// and page 1 is loaded with pageSizeOrSortChanged, which also skips the initial branch.
        /// The search id is kept, so an existing server cache for it is used.
        /// </summary>
        private async Task ApplyQuickSort()
        {
            isLoading = true;
            StateHasChanged();
            
            // Clear cache since sorting changes the results
            _pageCache.Clear();
            _chartDataCache.Clear();
            _allMatchingMetadata.Clear();
            
            // Reset to first page
            currentPage = 1;
            
            // Perform new search with updated sort
            await LoadPage(true, false);
        }

        #endregion

        #region View Toggle

        private async Task ToggleView(bool isGridView)
        {
            // Switches the view and persists the choice before re-rendering.
            _isGridView = isGridView;
            await _userPreferenceService.SetPreferenceAsync("DSOSearchIsGridView", _isGridView, true);
            StateHasChanged();
        }

        private string GetViewToggleButtonClass(bool isGridView)
        {
            var baseClass = "am-action-btn am-action-btn--icon";
            // The button for the active view gets the primary style.
            return _isGridView == isGridView
                ? $"{baseClass} am-action-btn--primary"
                : baseClass;
        }

        /// <summary>
        /// A parent handler takes precedence. Without one, the scroll position is saved, the
        /// navigation source is marked as search, and the object page opens.
        /// </summary>
        private async Task HandleDSOClick(DeepSkyObjectDto dso)
        {

            if (OnClickDSO.HasDelegate)
            {
                await OnClickDSO.InvokeAsync(dso);
            }
            else
            {
                await SaveScrollPosition();
                SessionData.NavigationSource = "search";
                NavigationManager.NavigateTo($"/object/{dso.Id}");
            }
        }

        /// <summary>
        /// Gets CSS classes for search container based on single column view
        /// </summary>
        private string GetSearchContainerClass()
        {
            // Stacks on small screens and goes horizontal from md unless single-column view is in
            // effect.
            return !GetEffectiveSingleColumnView()
                ? "flex flex-col md:flex-row gap-4 mb-2"
                : "flex flex-row gap-4 mb-2";
        }

        /// <summary>
        /// Gets CSS classes for controls container based on single column view
        /// </summary>
        private string GetControlsContainerClass()
        {
            // Spreads controls apart in multi-column view and wraps them in a row otherwise.
            return !GetEffectiveSingleColumnView()
                ? "flex flex-wrap gap-4  items-center justify-between"
                : "flex flex-row flex-wrap gap-4";
        }

        /// <summary>
        /// Handle filter reset event from DeepSkyObjectFilterContent
        /// Clears the search term
        /// </summary>
        private async Task OnResetFiltersFromChild()
        {
            // Clears only the search term; the child resets the other criteria, and no search is
            // started.
            try
            {
                // Clear the search term in the filter
                _currentFilter.SearchTerm = string.Empty;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error clearing search box: {ex.Message}");
            }
        }

        /// <summary>
        /// Toggles the overlay. In SkyAtlas mode it also flips HideFilterSidebar itself and reports
        /// the new value to the parent, which swaps between filter panel and results.
        /// </summary>
        private void ToggleMobileFilter()
        {
            _showMobileFilter = !_showMobileFilter;
            if (SkyAtlasIntegration)
            {
                HideFilterSidebar = !HideFilterSidebar;
                OnHideFilterSideBarChanged.InvokeAsync(HideFilterSidebar);
            }
        }

        /// <summary>
        /// Closes the overlay; in SkyAtlas mode it hides the embedded panel and reports that to the
        /// parent.
        /// </summary>
        private void CloseMobileFilter()
        {
            _showMobileFilter = false;
            if (SkyAtlasIntegration)
            {
                HideFilterSidebar = true;
                OnHideFilterSideBarChanged.InvokeAsync(HideFilterSidebar);
            }
        }

        /// <summary>
        /// Runs the search first and closes the panel afterwards, so in SkyAtlas mode the results
        /// become visible once the load has finished.
        /// </summary>
        private async Task ApplyFiltersAndCloseMobile()
        {
            await ApplyFilters(_currentFilter);
            _showMobileFilter = false;
            if (SkyAtlasIntegration)
            {
                HideFilterSidebar = true;
                await OnHideFilterSideBarChanged.InvokeAsync(HideFilterSidebar);
            }
        }
        #endregion

        /// <summary>
        /// The sidebar is hidden below md and sticky at the top; while sticky with results present
        /// it gains a higher layer and a shadow.
        /// </summary>
        private string GetFilterSidebarClasses()
        {
            var baseClasses = "hidden md:flex md:flex-col md:w-80 lg:w-96 bg-white dark:bg-gray-900 border border-gray-200 dark:border-gray-700 h-[calc(100vh-60px)] sticky top-0";
            
            // Add sticky positioning classes when in sticky mode and we have results
            if (_isFilterSticky && HasSearchResults())
            {
                return baseClasses + " z-30 shadow-lg";
            }
            
            return baseClasses + " h-[calc(100vh-60px)]";
        }

        private string GetMainContentClasses()
        {
            // Returns no extra classes.
            return "";
        }

        /// <summary>
        /// Full host height in SkyAtlas or mobile layouts, a fixed viewport-based height otherwise.
        /// </summary>
        private string GetLayoutRootClasses()
        {
            if (SkyAtlasIntegration || _isMobileLayout)
            {
                return "flex h-full min-h-0 min-w-0 w-full overflow-hidden";
            }

            return "flex h-[calc(97vh)] min-h-0 min-w-0 w-full overflow-hidden";
        }

        /// <summary>
        /// Single column is on when the parent asks for it or the screen is mobile.
        /// </summary>
        private bool GetEffectiveSingleColumnView()
        {
            return SingleColumnView || _isMobileLayout;
        }

        private bool HasSearchResults()
        {
            // True when the session holds at least one result.
            return searchResults?.Any() == true;
        }

        // Set up scroll listener for sticky filter
        private async Task SetupScrollListener()
        {
            // Passes a .NET reference so the script can call OnScrollPositionChanged; Dispose asks
            // the script to remove the listener.
            await JSRuntime.InvokeVoidAsync("setupStickyFilterListener", DotNetObjectReference.Create(this));
        }

        // Called from JavaScript when scroll position changes
        [JSInvokable]
        public async Task OnScrollPositionChanged(bool shouldBeSticky)
        {
            // Re-renders only when the sticky state actually changes, which keeps scroll events
            // from causing constant renders.
            if (_isFilterSticky != shouldBeSticky)
            {
                _isFilterSticky = shouldBeSticky;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Detects a mobile screen once, after the first render, when the page script is available.
        /// Desktop is the default, so a re-render is needed only for mobile. On failure the layout
        /// stays desktop and the error is logged at debug level.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            try
            {
                var isMobileScreen = await JSRuntime.InvokeAsync<bool>("window.isMobileScreen");
                _isMobileLayout = isMobileScreen;

                if (_isMobileLayout)
                {
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to resolve mobile layout state for DSO search");
            }
        }
    }
}
