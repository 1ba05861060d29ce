/*
 * Shows a list of image-grading criteria sets in a Syncfusion grid and pages it in this component
 * rather than in the grid. The parent passes the full list. `_currentPage` and `_pageSize` cut one
 * slice of it for the grid. The `PaginationComponent` below the grid sends page or size changes
 * back through `OnPageChanged`, which stores them and re-renders. Each row shows its name and
 * description, up to three metric keys read from the set's profile JSON, four grade-threshold
 * pills, and edit, copy and delete buttons that pass the row's set to the parent's callbacks.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Shared.Services.ImageGrading;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Blazor.UI.RCL.Components.Pages.Settings.ImageGrading
{
    /// <summary>
    /// The whole UI is built in code through `BuildRenderTree`, with no Razor markup.
    /// </summary>
    public class ImageGradingCriteriaGridView : ApplicationComponentBase
    {
        [Inject]
        private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = default!;

        [Parameter]
        public List<ImageGradingCriteriaSetDto> CriteriaSets { get; set; } = new List<ImageGradingCriteriaSetDto>();

        [Parameter]
        public EventCallback<ImageGradingCriteriaSetDto> OnEdit { get; set; }

        [Parameter]
        public EventCallback<ImageGradingCriteriaSetDto> OnCopy { get; set; }

        [Parameter]
        public EventCallback<ImageGradingCriteriaSetDto> OnDelete { get; set; }

        /// <summary>
        /// The page number is 1-based, so page 1 gives a `Skip` offset of zero in
        /// `_pagedCriteriaSets`.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 10;
        /// <summary>
        /// For example, 23 sets with a page size of 10 gives Ceiling(2.3) = 3 pages; a null or
        /// empty list gives 0.
        /// </summary>
        private int _totalPages => (int)Math.Ceiling((double)(this.CriteriaSets?.Count ?? 0) / this._pageSize);
        /// <summary>
        /// This is worked out again on every read. Page 2 at size 10 skips 10 sets and takes the
        /// next 10, and a page past the end gives an empty list.
        /// </summary>
        private List<ImageGradingCriteriaSetDto> _pagedCriteriaSets
            => this.CriteriaSets?.Skip((this._currentPage - 1) * this._pageSize).Take(this._pageSize).ToList() ?? new List<ImageGradingCriteriaSetDto>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-grid-shell");

            builder.OpenComponent<SfGrid<ImageGradingCriteriaSetDto>>(2);
            builder.AddComponentParameter(3, "CssClass", "am-settings-grid");
            builder.AddComponentParameter(4, "DataSource", this._pagedCriteriaSets);
            // The grid's own paging is off because it only ever gets the current slice, so sorting
            // reorders the rows of that page only.
            builder.AddComponentParameter(5, "AllowPaging", false);
            builder.AddComponentParameter(6, "AllowSorting", true);
            builder.AddComponentParameter(7, "AllowResizing", true);
            builder.AddComponentParameter(8, "Width", "100%");
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)this.BuildColumns);
            builder.CloseComponent();

            builder.CloseElement();

            // The pagination control is a sibling of the shell div, not inside it. Its total count
            // comes from the full list, not the slice.
            builder.OpenComponent<PaginationComponent>(10);
            builder.AddComponentParameter(11, "CurrentPage", this._currentPage);
            builder.AddComponentParameter(12, "CurrentPageSize", this._pageSize);
            builder.AddComponentParameter(13, "TotalCount", this.CriteriaSets?.Count ?? 0);
            builder.AddComponentParameter(14, "TotalPages", this._totalPages);
            // The callback gets a (page, size) tuple, which `OnPageChanged` unpacks.
            builder.AddComponentParameter(15, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, this.OnPageChanged));
            builder.AddComponentParameter(16, "CompactMode", true);
            builder.AddComponentParameter(17, "ItemTypeName", "Criteria Set");
            builder.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumns>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(2);
                columns.AddComponentParameter(3, "Field", "Name");
                columns.AddComponentParameter(4, "HeaderText", "Name");
                columns.AddComponentParameter(5, "Width", "180");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(6);
                columns.AddComponentParameter(7, "Field", "Description");
                columns.AddComponentParameter(8, "HeaderText", "Description");
                columns.AddComponentParameter(9, "Width", "220");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(10);
                columns.AddComponentParameter(11, "HeaderText", "Metrics");
                columns.AddComponentParameter(12, "Width", "220");
                // Syncfusion hands the row to the template as an object, so it is cast back to the
                // DTO before the metric summary is built.
                columns.AddComponentParameter(13, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var set = context as ImageGradingCriteriaSetDto;
                    cell.OpenElement(14, "span");
                    cell.AddAttribute(15, "class", "text-xs text-slate-600 dark:text-slate-300");
                    cell.AddContent(16, GetMetricSummary(set!));
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(17);
                columns.AddComponentParameter(18, "HeaderText", "Grades");
                columns.AddComponentParameter(19, "Width", "170");
                columns.AddComponentParameter(20, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var set = context as ImageGradingCriteriaSetDto;
                    cell.OpenElement(21, "div");
                    cell.AddAttribute(22, "class", "flex flex-wrap gap-1 text-xs");
                    // The pills appear in A to D order. A null threshold renders only the grade
                    // letter and the plus sign.
                    BuildGradePill(cell, "A", set?.MinScoreForA);
                    BuildGradePill(cell, "B", set?.MinScoreForB);
                    BuildGradePill(cell, "C", set?.MinScoreForC);
                    BuildGradePill(cell, "D", set?.MinScoreForD);
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(23);
                columns.AddComponentParameter(24, "HeaderText", "Actions");
                columns.AddComponentParameter(25, "Width", "130");
                columns.AddComponentParameter(26, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var set = context as ImageGradingCriteriaSetDto;
                    cell.OpenElement(27, "div");
                    cell.AddAttribute(28, "class", "flex gap-1");
                    // Each lambda captures the set for its own row, so every button reports its
                    // row to the parent. A callback the parent did not bind finishes without doing
                    // anything.
                    this.BuildActionButton(cell, "am-action-btn am-action-btn--icon", "e-icons e-edit", () => this.OnEdit.InvokeAsync(set));
                    this.BuildActionButton(cell, "am-action-btn am-action-btn--icon", "e-icons e-copy", () => this.OnCopy.InvokeAsync(set));
                    this.BuildActionButton(cell, "am-action-btn am-action-btn--icon am-action-btn--danger", "e-icons e-trash", () => this.OnDelete.InvokeAsync(set));
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// For example, grade "B" with a minimum of 75 renders "B 75+" inside one pill span.
        /// Sequence numbers start again at 0 because this helper is called at several places in the
        /// tree.
        /// </summary>
        private static void BuildGradePill(RenderTreeBuilder builder, string grade, object? minScore)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "am-settings-pill");
            builder.AddContent(2, grade + " ");
            builder.AddContent(3, minScore);
            builder.AddContent(4, "+");
            builder.CloseElement();
        }

        private void BuildActionButton(RenderTreeBuilder builder, string cssClass, string iconCss, Func<Task> onClick)
        {
            builder.OpenComponent<SfButton>(0);
            builder.AddComponentParameter(1, "CssClass", cssClass);
            builder.AddComponentParameter(2, "IconCss", iconCss);
            // The callback's receiver is this component, so it re-renders after the click handler
            // finishes.
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
        }

        /// <summary>
        /// Storing the size too means a size change from the pagination control takes effect.
        /// `StateHasChanged` then rebuilds the grid with the new slice.
        /// </summary>
        private Task OnPageChanged((int page, int size) args)
        {
            this._currentPage = args.page;
            this._pageSize = args.size;
            StateHasChanged();
            return Task.CompletedTask;
        }

        private static string GetMetricSummary(ImageGradingCriteriaSetDto set)
        {
            // Blank keys are dropped and duplicates are removed without regard to case, keeping
            // the first spelling. For example, the keys "Stars", "stars", "", "HFR", "FWHM",
            // "Noise" give "Stars, HFR, FWHM".
            var metricKeys = ParseProfile(set).Metrics
                .Select(metric => metric.MetricKey)
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(3)
                .ToList();

            // This case covers a profile with no metrics as well as one whose metrics all have
            // blank keys.
            if (metricKeys.Count == 0)
            {
                return "No metrics";
            }

            return string.Join(", ", metricKeys);
        }

        private static AstroImageAutoScoreProfile ParseProfile(ImageGradingCriteriaSetDto? set)
        {
            // Parsing of the stored JSON is left to the shared grading service. A null set passes
            // a null string to it.
            return AstroManagerImageGrading.ParseProfile(set?.AutoScoreProfileJson);
        }
    }
}
