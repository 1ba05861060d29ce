/*
 * Renders a page of target search results as a grid of TargetListItemCard components, followed by
 * a pagination control. The component holds no per-target data of its own. During each render it
 * calls Func parameters from the parent to get each card's sky object, chart data, imaging
 * possibilities and filter data. Events raised by a card go to private handlers, which pass them
 * on to the matching EventCallback parameter only when the parent has bound one. SingleColumnView
 * and ViewMode choose the grid classes, and the embedded CSS sets the column count by viewport
 * width. Page changes go straight to OnLoadData as a (page, size) pair.
 */
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    /// <summary>
    /// Builds its markup by hand in BuildRenderTree instead of from a template, so the sequence
    /// numbers below act as fixed source positions and must stay unique and stable for Blazor's
    /// diffing.
    /// </summary>
    public class TargetListView : ApplicationComponentBase
    {
        /// <summary>
        /// Card data is pulled from the parent's Func parameters on every render, so a re-render of
        /// this component refreshes every card's inputs at once. Inside the loop the same sequence
        /// numbers repeat for each item, and the per-item key tells the items apart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // By default the grid has a single column. At 1024px and wider, compact and normal get
            // two columns and details keeps one. At 1800px and wider, compact gets three columns,
            // normal two and details two. The !important column overrides stop any multi-column
            // layout from other styles from applying on top of the grid.
            builder.AddMarkupContent(0, @"<style>
    .bookmark-results-grid {
        display: grid !important;
        grid-template-columns: 1fr;
        gap: 0.75rem;
        align-items: start;
        justify-items: stretch;
        justify-content: stretch;
        grid-auto-flow: row;
        columns: auto !important;
        column-count: auto !important;
        column-width: auto !important;
    }

    .bookmark-results-grid-item {
        display: block;
        min-width: 0;
        width: 100%;
        max-width: 100%;
        justify-self: stretch;
        align-self: start;
        break-inside: avoid;
    }

    @media (min-width: 1024px) {
        .bookmark-results-grid--compact {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }

        .bookmark-results-grid--normal {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }

        .bookmark-results-grid--details {
            grid-template-columns: 1fr;
        }
    }

    @media (min-width: 1800px) {
        .bookmark-results-grid--compact {
            grid-template-columns: repeat(3, minmax(0, 1fr));
        }

        .bookmark-results-grid--normal {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }

        .bookmark-results-grid--details {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }
    }
</style>

");
            // The outer container with id x-target-list is always emitted, even when there are no
            // results, so it exists in the page in every state.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "x-target-list");
            builder.AddAttribute(3, "class", GetListContainerClass());

            // A null or empty SearchResults both fail this test, so the whole grid is left out
            // rather than rendered empty.
            if (SearchResults?.Any() == true)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", GetResultsGridClass());
                builder.AddAttribute(6, "aria-label", "list of targets");
                builder.AddAttribute(7, "role", "list");

                // Cards appear in the order of SearchResults; this component does no sorting or
                // filtering.
                foreach (var target in SearchResults)
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "bookmark-results-grid-item");
                    // Keying by Id lets Blazor keep each card's component state when results are
                    // reordered or refreshed. Two results with the same Id among these siblings
                    // make Blazor throw during render.
                    builder.SetKey(target.Id);

                    builder.OpenComponent<TargetListItemCard>(10);
                    builder.AddComponentParameter(11, "Target", target);
                    builder.AddComponentParameter(12, "CssClass", "bookmark-grid-card");
                    // Each callback is created with this component as its receiver, so a card's
                    // event is dispatched through this component and then forwarded by the
                    // handler. New callback instances are built for every card on every render.
                    builder.AddComponentParameter(13, "OnViewDetails", EventCallback.Factory.Create<TargetSearchResult>(this, HandleViewDetails));
                    builder.AddComponentParameter(14, "OnEditTarget", EventCallback.Factory.Create<TargetSearchResult>(this, HandleEditTarget));
                    builder.AddComponentParameter(15, "OnDeleteTarget", EventCallback.Factory.Create<TargetSearchResult>(this, HandleDeleteTarget));
                    builder.AddComponentParameter(16, "OnOpenSkyAtlas", EventCallback.Factory.Create<(TargetSearchResult, Guid?)>(this, HandleOpenSkyAtlas));
                    builder.AddComponentParameter(17, "OnQuickEdit", EventCallback.Factory.Create<(TargetSearchResult, string)>(this, HandleQuickEdit));
                    builder.AddComponentParameter(18, "OnObservatoryClick", EventCallback.Factory.Create<(TargetSearchResult, Guid)>(this, HandleObservatoryClick));
                    builder.AddComponentParameter(19, "OnLoadFullYear", EventCallback.Factory.Create<Guid>(this, HandleLoadFullYear));
                    builder.AddComponentParameter(20, "OnImagingDateSelected", EventCallback.Factory.Create<(TargetSearchResult, DateTime)>(this, HandleImagingDateSelected));
                    builder.AddComponentParameter(21, "OnLoadImagingPossibilitiesNeeded", EventCallback.Factory.Create<Guid>(this, HandleLoadImagingPossibilitiesNeeded));
                    builder.AddComponentParameter(22, "OnImagingPossibilitiesRecalcNeeded", EventCallback.Factory.Create<Guid>(this, HandleImagingPossibilitiesRecalc));
                    builder.AddComponentParameter(23, "OnAddToScheduler", EventCallback.Factory.Create<TargetSearchResult>(this, HandleAddToScheduler));
                    builder.AddComponentParameter(24, "IsMultiSelectMode", IsMultiSelectMode);
                    // Selection is worked out here from SelectedTargets rather than kept by the
                    // card, so a card shows as selected only after the parent's set contains its
                    // Id.
                    builder.AddComponentParameter(25, "IsSelected", IsTargetSelected(target.Id));
                    builder.AddComponentParameter(26, "OnSelectionChanged", EventCallback.Factory.Create<(Guid, bool)>(this, HandleSelectionChanged));
                    // GetDSOForTarget and the Func parameters below have no default value.
                    // Whenever SearchResults is non-empty they must all be set, because calling
                    // Invoke on a null delegate throws during render.
                    builder.AddComponentParameter(27, "DeepSkyObject", GetDSOForTarget.Invoke(target));
                    builder.AddComponentParameter(28, "ChartStartTime", ChartStartTime);
                    builder.AddComponentParameter(29, "ChartEndTime", ChartEndTime);
                    builder.AddComponentParameter(30, "ChartData", GetChartDataForTarget.Invoke(target));
                    builder.AddComponentParameter(31, "ImagingPossibilities", GetImagingPossibilitiesForTarget.Invoke(target));
                    // These two lookups are keyed by the target's Id, not by the
                    // TargetSearchResult object.
                    builder.AddComponentParameter(32, "IsLoadingImagingPossibilities", IsLoadingImagingPossibilities.Invoke(target.Id));
                    builder.AddComponentParameter(33, "ShowLoadFullYearButton", ShouldShowLoadFullYearButton.Invoke(target.Id));
                    builder.AddComponentParameter(34, "AllowedFilters", GetAllowedFiltersForTarget.Invoke(target));
                    builder.AddComponentParameter(35, "MissingMoonAvoidanceFilters", GetMissingMoonAvoidanceFiltersForTarget.Invoke(target));
                    builder.AddComponentParameter(36, "FilterProfilesByName", GetFilterProfilesByNameForTarget.Invoke(target));
                    builder.AddComponentParameter(37, "Observatory", Observatory);
                    builder.AddComponentParameter(38, "CompactMode", CompactMode);
                    builder.AddComponentParameter(39, "ViewMode", ViewMode);
                    builder.AddComponentParameter(40, "HideImages", HideImages);
                    builder.AddComponentParameter(41, "ShowCharts", ShowCharts);
                    builder.AddComponentParameter(42, "ShowImagingPossibilities", ShowImagingPossibilities);
                    builder.AddComponentParameter(43, "AutoExpandCharts", AutoExpandCharts);
                    builder.AddComponentParameter(44, "AutoExpandImagingPossibilities", AutoExpandImagingPossibilities);
                    builder.AddComponentParameter(45, "NavigationSource", NavigationSource);
                    builder.AddComponentParameter(46, "OnTargetUpdated", EventCallback.Factory.Create<TargetSearchResult>(this, HandleTargetUpdated));
                    // Both coordinate delegates are passed to the card unchanged, without
                    // wrapping, so they may reach it as null.
                    builder.AddComponentParameter(47, "GetCurrentCoordinates", GetCurrentCoordinates);
                    builder.AddComponentParameter(48, "GetEquipmentCoordinates", GetEquipmentCoordinates);
                    builder.AddComponentParameter(49, "OnApplyCoordinates", EventCallback.Factory.Create<TargetSearchResult>(this, HandleApplyCoordinates));
                    builder.CloseComponent();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            // Adds only whitespace between the list container and the pagination control.
            builder.AddMarkupContent(50, "\r\n\r\n\r\n");

            // The pagination component is always added to the tree; ShowPagination below controls
            // whether it displays anything.
            builder.OpenComponent<PaginationComponent>(51);
            builder.AddComponentParameter(52, "CurrentPage", CurrentPage);
            builder.AddComponentParameter(53, "CurrentPageSize", PageSize);
            builder.AddComponentParameter(54, "TotalCount", TotalCount);
            builder.AddComponentParameter(55, "TotalPages", TotalPages);
            // Page changes bypass this component: PaginationComponent invokes the parent's
            // OnLoadData directly with (page number, page size).
            builder.AddComponentParameter(56, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, OnLoadData));
            builder.AddComponentParameter(57, "ShowPagination", SearchResults?.Any() == true);
            builder.AddComponentParameter(58, "ItemTypeName", "targets");
            // The pager's compact layout follows SingleColumnView, not this component's
            // CompactMode parameter.
            builder.AddComponentParameter(59, "CompactMode", SingleColumnView);
            builder.CloseComponent();
        }

        #region Parameters

        /// <summary>
        /// Total count of items across all pages
        /// </summary>
        [Parameter] public int TotalCount { get; set; }

        /// <summary>
        /// Search results to display
        /// </summary>
        [Parameter] public List<TargetSearchResult> SearchResults { get; set; } = new();

        /// <summary>
        /// Current page number (for pagination)
        /// </summary>
        [Parameter] public int CurrentPage { get; set; } = 1;

        /// <summary>
        /// Page size (for pagination)
        /// </summary>
        [Parameter] public int PageSize { get; set; } = 20;

        /// <summary>
        /// Total pages (for pagination)
        /// </summary>
        [Parameter] public int TotalPages { get; set; } = 1;

        /// <summary>
        /// Callback to load data for a specific page
        /// </summary>
        [Parameter] public EventCallback<(int pageNumber, int pageSize)> OnLoadData { get; set; }

        /// <summary>
        /// Callback when user wants to view target details
        /// </summary>
        [Parameter] public EventCallback<TargetSearchResult> OnViewDetails { get; set; }

        /// <summary>
        /// Callback when user wants to edit a target
        /// </summary>
        [Parameter] public EventCallback<TargetSearchResult> OnEditTarget { get; set; }

        /// <summary>
        /// Callback when user wants to delete a target
        /// </summary>
        [Parameter] public EventCallback<TargetSearchResult> OnDeleteTarget { get; set; }

        /// <summary>
        /// Raised when a card reports, through its OnTargetUpdated parameter, that a target
        /// changed; the updated result is passed through unchanged.
        /// </summary>
        [Parameter] public EventCallback<TargetSearchResult> OnTargetUpdated { get; set; }

        /// <summary>
        /// Callback when user wants to open target in SkyAtlas
        /// </summary>
        [Parameter] public EventCallback<(TargetSearchResult target, Guid? startTab)> OnOpenSkyAtlas { get; set; }

        /// <summary>
        /// Callback when user wants to quick-edit a target
        /// </summary>
        [Parameter] public EventCallback<(TargetSearchResult target, string editType)> OnQuickEdit { get; set; }

        /// <summary>
        /// Callback when user clicks an observatory name
        /// </summary>
        [Parameter] public EventCallback<(TargetSearchResult target, Guid observatoryId)> OnObservatoryClick { get; set; }

        /// <summary>
        /// Callback when user wants to load full year
        /// </summary>
        [Parameter] public EventCallback<Guid> OnLoadFullYear { get; set; }

        /// <summary>
        /// Receives the target and the date picked in a card's imaging section, as one tuple.
        /// </summary>
        [Parameter] public EventCallback<(TargetSearchResult target, DateTime date)> OnImagingDateSelected { get; set; }

        /// <summary>
        /// Callback when imaging possibilities need to be loaded
        /// </summary>
        [Parameter] public EventCallback<Guid> OnLoadImagingPossibilitiesNeeded { get; set; }

        /// <summary>
        /// Callback when imaging possibilities need to be recalculated
        /// </summary>
        [Parameter] public EventCallback<Guid> OnImagingPossibilitiesRecalcNeeded { get; set; }

        /// <summary>
        /// Display all cards in one column
        /// </summary>
        [Parameter] public bool SingleColumnView { get; set; }

        /// <summary>
        /// Use compact spacing between targets
        /// </summary>
        [Parameter] public bool CompactMode { get; set; }

        /// <summary>
        /// Current view mode.
        /// </summary>
        [Parameter] public string ViewMode { get; set; } = "normal";

        /// <summary>
        /// Whether image placeholders are disabled.
        /// </summary>
        [Parameter] public bool HideImages { get; set; }

        /// <summary>
        /// Whether hourly observability charts are shown.
        /// </summary>
        [Parameter] public bool ShowCharts { get; set; } = true;

        /// <summary>
        /// Whether imaging forecast content is shown.
        /// </summary>
        [Parameter] public bool ShowImagingPossibilities { get; set; } = true;

        /// <summary>
        /// Whether chart sections should auto-expand.
        /// </summary>
        [Parameter] public bool AutoExpandCharts { get; set; }

        /// <summary>
        /// Whether imaging forecast sections should auto-expand.
        /// </summary>
        [Parameter] public bool AutoExpandImagingPossibilities { get; set; }

        /// <summary>
        /// Tracks which page/surface opened the target.
        /// </summary>
        [Parameter] public string? NavigationSource { get; set; }

        /// <summary>
        /// Callback to get current frame coordinates from plate solving
        /// </summary>
        [Parameter] public Func<Task<(double ra, double dec)>>? GetCurrentCoordinates { get; set; }

        /// <summary>
        /// Callback to get current framing equipment coordinates from saved data.
        /// </summary>
        [Parameter] public Func<Guid, Task<(double ra, double dec)?>>? GetEquipmentCoordinates { get; set; }

        /// <summary>
        /// Callback when user wants to apply framing coordinates to a target
        /// </summary>
        [Parameter] public EventCallback<TargetSearchResult> OnApplyCoordinates { get; set; }

        /// <summary>
        /// Callback when user wants to add target to scheduler
        /// </summary>
        [Parameter]
        public EventCallback<TargetSearchResult> OnAddToScheduler { get; set; }

        /// <summary>
        /// Passed unchanged to every card. Whether a given card is selected comes from
        /// SelectedTargets, not from this flag.
        /// </summary>
        [Parameter] 
        public bool IsMultiSelectMode { get; set; }

        /// <summary>
        /// Ids of the currently selected targets
        /// </summary>
        [Parameter]
        public HashSet<Guid> SelectedTargets { get; set; } = new();

        /// <summary>
        /// Fed by each card's OnSelectionChanged. This component never changes SelectedTargets
        /// itself, so the parent must update the set and pass it back for a card's IsSelected to
        /// change.
        /// </summary>
        [Parameter] 
        public EventCallback<(Guid targetId, bool isSelected)> OnTargetSelected { get; set; }

        /// <summary>
        /// The chart window is shared by all cards; a null start or end is passed through as is.
        /// </summary>
        [Parameter] 
        public DateTime? ChartStartTime { get; set; }

        [Parameter] 
        public DateTime? ChartEndTime { get; set; }

        /// <summary>
        /// Called once per visible target on each render, so any lookup behind it runs that often.
        /// </summary>
        [Parameter] 
        public Func<TargetSearchResult, DeepSkyObjectDto?> GetDSOForTarget { get; set; }

        [Parameter] 
        public Func<TargetSearchResult, BatchChartDataResponseDto?> GetChartDataForTarget { get; set; }

        [Parameter] 
        public Func<TargetSearchResult, List<DailyImagingPossibility>?> GetImagingPossibilitiesForTarget { get; set; }

        /// <summary>
        /// Queried by target Id on each render; a change shows only once this component renders
        /// again.
        /// </summary>
        [Parameter] 
        public Func<Guid, bool> IsLoadingImagingPossibilities { get; set; }

        [Parameter]
        public Func<Guid, bool> ShouldShowLoadFullYearButton { get; set; }

        [Parameter] 
        public Func<TargetSearchResult, IReadOnlyList<string>> GetAllowedFiltersForTarget { get; set; }

        [Parameter] 
        public Func<TargetSearchResult, IReadOnlyList<string>> GetMissingMoonAvoidanceFiltersForTarget { get; set; }

        /// <summary>
        /// Its result is handed to the card as is, with no copy or check here.
        /// </summary>
        [Parameter] 
        public Func<TargetSearchResult, Dictionary<string, MoonAvoidanceProfileDto>> GetFilterProfilesByNameForTarget { get; set; }

        /// <summary>
        /// The same observatory is passed to every card in the list.
        /// </summary>
        [Parameter] 
        public ObservatoryDto? Observatory { get; set; }

        /// <summary>
        /// Every handler below follows the same pattern. It forwards the card's argument unchanged
        /// only when the parent bound the callback, and it awaits the call so the parent's work
        /// finishes before the card's event completes.
        /// </summary>
        private async Task HandleViewDetails(TargetSearchResult target)
        {
            if (OnViewDetails.HasDelegate)
            {
                await OnViewDetails.InvokeAsync(target);
            }
        }

        /// <summary>
        /// Adding to the scheduler is left entirely to the parent; nothing here changes the list.
        /// </summary>
        private async Task HandleAddToScheduler(TargetSearchResult target)
        {
            if (OnAddToScheduler.HasDelegate)
            {
                await OnAddToScheduler.InvokeAsync(target);
            }
        }

        private async Task HandleEditTarget(TargetSearchResult target)
        {
            if (OnEditTarget.HasDelegate)
            {
                await OnEditTarget.InvokeAsync(target);
            }
        }

        /// <summary>
        /// Deletion does not remove the card here; the list changes only when the parent passes in
        /// new SearchResults.
        /// </summary>
        private async Task HandleDeleteTarget(TargetSearchResult target)
        {
            if (OnDeleteTarget.HasDelegate)
            {
                await OnDeleteTarget.InvokeAsync(target);
            }
        }

        private async Task HandleApplyCoordinates(TargetSearchResult target)
        {
            if (OnApplyCoordinates.HasDelegate)
            {
                await OnApplyCoordinates.InvokeAsync(target);
            }
        }

        private async Task HandleTargetUpdated(TargetSearchResult target)
        {
            if (OnTargetUpdated.HasDelegate)
            {
                await OnTargetUpdated.InvokeAsync(target);
            }
        }

        /// <summary>
        /// The start tab may be null, and it is passed to the parent as is, inside the same tuple.
        /// </summary>
        private async Task HandleOpenSkyAtlas((TargetSearchResult target, Guid? startTab) args)
        {
            if (OnOpenSkyAtlas.HasDelegate)
            {
                await OnOpenSkyAtlas.InvokeAsync(args);
            }
        }

        private async Task HandleQuickEdit((TargetSearchResult target, string editType) args)
        {
            if (OnQuickEdit.HasDelegate)
            {
                await OnQuickEdit.InvokeAsync(args);
            }
        }

        private async Task HandleObservatoryClick((TargetSearchResult target, Guid observatoryId) args)
        {
            if (OnObservatoryClick.HasDelegate)
            {
                await OnObservatoryClick.InvokeAsync(args);
            }
        }
            
        /// <summary>
        /// A null SelectedTargets counts as nothing selected. The HashSet lookup keeps this cheap,
        /// even though it runs once per card on every render.
        /// </summary>
        private bool IsTargetSelected(Guid targetId) => SelectedTargets?.Contains(targetId) ?? false;

        /// <summary>
        /// Selection changed handler
        /// </summary>
        private async Task HandleSelectionChanged((Guid targetId, bool isSelected) args)
        {
            // Without a bound OnTargetSelected, selection clicks are dropped and the cards'
            // IsSelected state never changes.
            if (OnTargetSelected.HasDelegate)
            {
                await OnTargetSelected.InvokeAsync(args);
            }
        }

        /// <summary>
        /// Only the target Id is forwarded; loading the full year and switching off
        /// ShouldShowLoadFullYearButton for that Id are up to the parent.
        /// </summary>
        private async Task HandleLoadFullYear(Guid targetId)
        {
            if (OnLoadFullYear.HasDelegate)
            {
                await OnLoadFullYear.InvokeAsync(targetId);
            }
        }

        private async Task HandleImagingDateSelected((TargetSearchResult target, DateTime date) args)
        {
            if (OnImagingDateSelected.HasDelegate)
            {
                await OnImagingDateSelected.InvokeAsync(args);
            }
        }

        /// <summary>
        /// Fired by a card when it needs imaging data. The parent is expected to load it so that
        /// IsLoadingImagingPossibilities and GetImagingPossibilitiesForTarget reflect the result on
        /// a later render.
        /// </summary>
        private async Task HandleLoadImagingPossibilitiesNeeded(Guid targetId)
        {
            if (OnLoadImagingPossibilitiesNeeded.HasDelegate)
            {
                await OnLoadImagingPossibilitiesNeeded.InvokeAsync(targetId);
            }
        }

        private async Task HandleImagingPossibilitiesRecalc(Guid targetId)
        {
            if (OnImagingPossibilitiesRecalcNeeded.HasDelegate)
            {
                await OnImagingPossibilitiesRecalcNeeded.InvokeAsync(targetId);
            }
        }

        /// <summary>
        /// Returns the same classes whatever the component's state.
        /// </summary>
        private string GetListContainerClass()
        {
            return "mt-1 am-settings-surface";
        }

        /// <summary>
        /// SingleColumnView takes precedence over ViewMode. Otherwise, for example, ViewMode
        /// "compact" gives the compact grid classes, which the embedded CSS turns into two columns
        /// at 1024px and three at 1800px. The match is case-sensitive, so "Compact", null or any
        /// unknown value falls through to the normal grid.
        /// </summary>
        private string GetResultsGridClass()
        {
            if (SingleColumnView)
            {
                // This stacks the cards with vertical spacing instead of using the CSS grid, so
                // none of the breakpoint column rules apply.
                return "space-y-px md:space-y-3";
            }

            return ViewMode switch
            {
                "compact" => "bookmark-results-grid bookmark-results-grid--compact",
                "details" => "bookmark-results-grid bookmark-results-grid--details",
                _ => "bookmark-results-grid bookmark-results-grid--normal"
            };
        }

        /// <summary>
        /// Injected services are set by dependency injection when the component is created; null!
        /// only silences the nullable warning until then.
        /// </summary>
        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private UserPreferenceService _userPreferenceService { get; set; } = null!;
        #endregion
    }
}
