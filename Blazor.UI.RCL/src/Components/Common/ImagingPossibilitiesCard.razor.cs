/*
 * Shows how many hours of imaging each night offers at the selected observatory. The card switches
 * between a grid of months, a year-overview chart (used when the data spans at least three
 * calendar months) and a per-day chart for one chosen month, and each chart can open in a
 * fullscreen overlay. OnParametersSet and the UI handlers set selectedMonth and the _shouldRender*
 * flags. OnAfterRenderAsync consumes those flags and passes JSON payloads to script functions that
 * draw into canvases with per-instance ids. A day's hours come from its per-filter minutes,
 * limited by AllowedFilters and counted either as the best filter that day or as one chosen
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// IAsyncDisposable is used because teardown has to await several JS interop calls: restoring
    /// overlays, destroying charts and unlocking page scrolling.
    /// </summary>
    public class ImagingPossibilitiesCard : ApplicationComponentBase, IAsyncDisposable
    {
        [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
        [Inject] private UserPreferenceService UserPreferenceService { get; set; } = default!;
        [Inject] private ILogger<ImagingPossibilitiesCard> Logger { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
        [Inject] private SessionData SessionData { get; set; } = default!;
        [Inject] private IImagingPossibilitiesService ImagingPossibilitiesService { get; set; } = default!;

        /// <summary>
        /// The list can be null; every reader checks for that, and a null or empty list ends in the
        /// "no data" message.
        /// </summary>
        [Parameter] public List<DailyImagingPossibility> ImagingPossibilities { get; set; } = default!;
        [Parameter] public bool IsLoading { get; set; } = false;
        [Parameter] public bool CompactMode { get; set; } = false;
        [Parameter] public bool FitToContainer { get; set; } = false;
        [Parameter] public bool ShowInlineFullscreenButtons { get; set; } = true;
        [Parameter] public string? CompactHeightClass { get; set; }
        /// <summary>
        /// A null value, or one holding only blank entries, means every filter counts (see
        /// BuildAllowedFilterSet). Otherwise only filters in the set, compared ignoring case, feed
        /// any total or series.
        /// </summary>
        [Parameter] public IEnumerable<string>? AllowedFilters { get; set; }
        /// <summary>
        /// Any entry here replaces the charts with the moon-avoidance warning, and the entries are
        /// listed by name in that warning.
        /// </summary>
        [Parameter] public IEnumerable<string>? MissingMoonAvoidanceFilters { get; set; }
        /// <summary>
        /// Used only to pick the default filter for single-filter mode: nebula and remnant types
        /// resolve to "Ha" and everything else to "L" (see GetRecommendedDefaultChartFilter).
        /// </summary>
        [Parameter] public string? ChartObjectType { get; set; }
        [Parameter] public bool ShowLoadFullYearButton { get; set; } = false;
        /// <summary>
        /// The "Load full year" button appears only when ShowLoadFullYearButton is true, a handler
        /// is bound and the data covers fewer than three calendar months.
        /// </summary>
        [Parameter] public EventCallback OnLoadFullYear { get; set; }
        /// <summary>
        /// Receives the Date of the day whose point was clicked in the month chart, looked up by
        /// index in _selectedMonthDaysForChart.
        /// </summary>
        [Parameter] public EventCallback<DateTime> OnDateSelected { get; set; }

        /// <summary>
        /// The ids carry a fresh Guid ("N" format: 32 hex digits, no hyphens), so several cards on
        /// one page never share a canvas or overlay id. The script functions find their elements by
        /// these ids.
        /// </summary>
        private readonly string _monthChartCanvasId = $"imaging-month-chart-{Guid.NewGuid():N}";
        private readonly string _yearChartCanvasId = $"imaging-year-chart-{Guid.NewGuid():N}";
        private readonly string _fullscreenMonthChartCanvasId = $"imaging-month-chart-fullscreen-{Guid.NewGuid():N}";
        private readonly string _fullscreenYearChartCanvasId = $"imaging-year-chart-fullscreen-{Guid.NewGuid():N}";
        private readonly string _monthFullscreenHostId = $"imaging-month-fullscreen-host-{Guid.NewGuid():N}";
        private readonly string _monthFullscreenOverlayId = $"imaging-month-fullscreen-overlay-{Guid.NewGuid():N}";
        private readonly string _yearFullscreenHostId = $"imaging-year-fullscreen-host-{Guid.NewGuid():N}";
        private readonly string _yearFullscreenOverlayId = $"imaging-year-fullscreen-overlay-{Guid.NewGuid():N}";
        /// <summary>
        /// The exact days sent to the month chart, in the same order as its labels. A click index
        /// from the script maps back to a day through this list, so the list must be rebuilt each
        /// time the chart is drawn.
        /// </summary>
        private List<DailyImagingPossibility> _selectedMonthDaysForChart = [];
        /// <summary>
        /// First-of-month dates in the order they appear on the year chart, so a clicked bar index
        /// can be turned back into a month number.
        /// </summary>
        private List<DateTime> _yearOverviewMonths = [];
        /// <summary>
        /// Month number 1–12. When null, the year overview is shown if the data allows it;
        /// otherwise no month is selected.
        /// </summary>
        private int? selectedMonth = null;
        /// <summary>
        /// Created on the first render and passed to every chart-creation call. The render helpers
        /// return early while it is still null.
        /// </summary>
        private DotNetObjectReference<ImagingPossibilitiesCard>? _dotNetRef;
        /// <summary>
        /// The _shouldRender* flags mark a chart as needing a redraw. They are only acted on in
        /// OnAfterRenderAsync, once the matching canvas exists in the DOM, and are reset there
        /// before the draw.
        /// </summary>
        private bool _shouldRenderMonthChart;
        private bool _shouldRenderYearChart;
        private bool _shouldRenderFullscreenMonthChart;
        /// <summary>
        /// The stamp for which the year chart was last drawn. A new parameter set redraws the
        /// overview only when its stamp differs.
        /// </summary>
        private string? _yearOverviewDataStamp;
        /// <summary>
        /// Rebuilt on every parameter set from AllowedFilters. Null means no restriction.
        /// </summary>
        private HashSet<string>? _allowedFilterSet;
        private bool _hideZeroImagingDays;
        private bool _isMobilePlatform;
        private bool _showMonthChartFullscreen;
        private bool _shouldRenderFullscreenYearChart;
        private bool _showYearChartFullscreen;
        /// <summary>
        /// Whether the previous parameter set had year-overview data. A change from false to true
        /// sends the card back to the overview.
        /// </summary>
        private bool _hadYearOverviewData;
        /// <summary>
        /// Checked first by every path that reaches JS interop, so nothing runs against the page
        /// after disposal.
        /// </summary>
        private bool _isDisposed;
        private ImagingPossibilitiesChartDisplayMode _chartDisplayMode;
        /// <summary>
        /// The filter shown in single-filter mode, kept valid by SyncChartDisplaySelection. It is
        /// null when the data has no usable filter.
        /// </summary>
        private string? _selectedChartFilter;

        private const string HideZeroImagingDaysPreferenceKey = "imagingPossibilities.HideZeroDays";
        private const string ChartDisplayPreferenceKeyPrefix = "imagingPossibilities.ChartDisplay";
        /// <summary>
        /// Holds the desktop key until OnInitializedAsync detects the platform. On mobile it
        /// becomes "imagingPossibilities.ChartDisplay.mobile", so each platform keeps its own chart
        /// mode.
        /// </summary>
        private string _chartDisplayPreferenceKey = $"{ChartDisplayPreferenceKeyPrefix}.desktop";
        
        /// <summary>
        /// Counts distinct year-month pairs, not month numbers. Jan 2025, Feb 2025 and Jan 2026
        /// give three pairs, so this is true. It is recomputed over the whole list on every access.
        /// </summary>
        private bool HasYearOverviewData =>
        ImagingPossibilities != null &&
        ImagingPossibilities.Select(d => new DateTime(d.Date.Year, d.Date.Month, 1)).Distinct().Count() >= 3;
        /// <summary>
        /// Precedence: FitToContainer fills the parent, then the fixed 430px height when not
        /// compact, then the caller's CompactHeightClass, with 340px when that is blank.
        /// </summary>
        private string CardContainerHeightClass
        {
            get
            {
                if (FitToContainer)
                {
                    return "flex-1 min-h-0";
                }

                if (!CompactMode)
                {
                    return "h-[430px]";
                }

                return string.IsNullOrWhiteSpace(CompactHeightClass) ? "h-[340px]" : CompactHeightClass;
            }
        }

        private string RootContainerClass
        {
            get
            {
                return FitToContainer
                    ? "imaging-possibilities-card h-full min-h-0"
                    : "imaging-possibilities-card";
            }
        }

        private string BodyContainerClass
        {
            get
            {
                return FitToContainer
                    ? "flex flex-col gap-2 h-full min-h-0"
                    : "space-y-4";
            }
        }

        /// <summary>
        /// The backend list of missing filters wins outright. Otherwise the warning appears only
        /// when an observatory is selected, moon avoidance has been updated at least once, and no
        /// filter profile exists.
        /// </summary>
        private bool ShouldShowMoonAvoidanceAssignmentWarning
        {
            get
            {
                var hasMissingFiltersFromBackend = MissingMoonAvoidanceFilters?.Any() == true;
                if (hasMissingFiltersFromBackend)
                {
                    return true;
                }
            
                var selectedObservatory = SessionData?.SelectedObservatory;
                return selectedObservatory != null
                    && SessionData?.LastMoonAvoidanceUpdate.HasValue == true
                    && (SessionData.FilterMoonAvoidanceProfiles == null
                        || !SessionData.FilterMoonAvoidanceProfiles.Any());
            }
        }

        /// <summary>
        /// Stored in preferences by name (see ImagingPossibilitiesChartPreference), not by number.
        /// </summary>
        private enum ImagingPossibilitiesChartDisplayMode
        {
            BestFilterPerDay = 0,
            SingleFilter = 1
        }

        /// <summary>
        /// Serialized as the stored chart preference. On load, any Mode other than "SingleFilter"
        /// falls back to BestFilterPerDay.
        /// </summary>
        private sealed class ImagingPossibilitiesChartPreference
        {
            public string Mode { get; set; } = ImagingPossibilitiesChartDisplayMode.BestFilterPerDay.ToString();
        }

        /// <summary>
        /// The sequence numbers are fixed literals so Blazor's diff can match each call to its
        /// source position. The month-tile loop reuses 54–69 on every pass, which the diff accepts
        /// for repeated siblings. The two fullscreen host divs and the style block come after the
        /// root div and are emitted on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", RootContainerClass);

            // Branch order: loading spinner, then the moon-avoidance warning, then content (which
            // needs both an observatory and data), and otherwise the localized "no data" message.
            if (IsLoading)
            {
                builder.OpenComponent<LoadingSpinner>(2);
                builder.CloseComponent();
            }
            else if (ShouldShowMoonAvoidanceAssignmentWarning)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "rounded-lg border border-amber-300 bg-amber-50 p-4 text-amber-900 dark:border-amber-700 dark:bg-amber-950/40 dark:text-amber-100");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "flex items-start gap-3");
                builder.AddMarkupContent(7, "<i class=\"fas fa-exclamation-triangle mt-0.5 text-base\"></i>");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "space-y-2");
                builder.AddMarkupContent(10, "<div class=\"font-semibold\">Moon avoidance profiles are not assigned yet.</div>");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "text-sm leading-relaxed");
                if (MissingMoonAvoidanceFilters?.Any() == true)
                {
                    builder.OpenElement(13, "span");
                    builder.AddContent(14, "Assign profiles for: ");
                    builder.AddContent(15, string.Join(", ", MissingMoonAvoidanceFilters!));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(16, "<span>To see imaging possibilities, open Moon Avoidance Profiles and assign a profile to your filters first.</span>");
                }
                builder.CloseElement();
                builder.OpenComponent<SfButton>(17);
                builder.AddComponentParameter(18, "CssClass", "e-outline e-primary e-small");
                builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMoonAvoidanceProfiles));
                builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(content => content.AddContent(21, localizer["MoonAvoidanceProfiles"].Value)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (SessionData?.SelectedObservatory != null && ImagingPossibilities?.Any() == true)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", BodyContainerClass);

                // Only the empty canvas is emitted here. The chart itself is drawn into
                // _yearChartCanvasId by OnAfterRenderAsync after this render has reached the DOM.
                if (HasYearOverviewData && !selectedMonth.HasValue)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", $"p-3 bg-gray-50 dark:bg-gray-800 rounded-lg border border-gray-200 dark:border-gray-700 {CardContainerHeightClass} flex flex-col");
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "flex items-center justify-between gap-2 mb-2 shrink-0");
                    builder.AddMarkupContent(28, "<h4 class=\"text-sm font-medium text-gray-900 dark:text-gray-100 mb-0\">Year Overview</h4>");
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "flex items-center gap-2");
                    builder.AddMarkupContent(31, "<span class=\"text-xs text-gray-500 dark:text-gray-400\">Click month to open details</span>");
                    if (ShowInlineFullscreenButtons)
                    {
                        builder.OpenComponent<SfButton>(32);
                        builder.AddComponentParameter(33, "IconCss", "e-icons e-full-screen");
                        builder.AddComponentParameter(34, "CssClass", "am-action-btn am-action-btn--icon");
                        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenYearOverviewFullscreen));
                        builder.AddComponentParameter(36, "Title", "Open year overview fullscreen");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "bg-white dark:bg-gray-900 rounded border border-gray-200 dark:border-gray-700 p-2 flex-1 min-h-0");
                    builder.OpenElement(39, "canvas");
                    builder.AddAttribute(40, "id", _yearChartCanvasId);
                    builder.AddAttribute(41, "class", "h-full w-full");
                    builder.CloseElement();
                    builder.CloseElement();
                    if (HasChartDisplayControls)
                    {
                        builder.OpenElement(42, "div");
                        builder.AddAttribute(43, "class", "mt-2 shrink-0");
                        builder.AddContent(44, RenderChartDisplayControls());
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // Shown only while the data covers fewer than three calendar months, because with
                // more the year overview is already available.
                if (!HasYearOverviewData && ShowLoadFullYearButton && OnLoadFullYear.HasDelegate)
                {
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "flex justify-center");
                    builder.OpenComponent<SfButton>(47);
                    builder.AddComponentParameter(48, "CssClass", "e-outline e-primary e-small");
                    builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadFullYear));
                    builder.AddComponentParameter(50, "ChildContent", (RenderFragment)(content => content.AddContent(51, localizer["LoadFullYear"].Value)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Without year-overview data, a tile grid in forecast order (current month first)
                // takes the place of the year chart.
                if (!HasYearOverviewData)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "grid grid-cols-3 sm:grid-cols-4 md:grid-cols-6 gap-2");
                    foreach (var monthGroup in GetOrderedMonthGroups())
                    {
                        if (!monthGroup.Any())
                        {
                            continue;
                        }

                        var monthKey = monthGroup.Key;
                        // The year is irrelevant because only the month is formatted. Month key 3
                        // gives "Mar" (culture-dependent abbreviation).
                        var monthName = new DateTime(DateTime.Now.Year, monthKey, 1).ToString("MMM");
                        // Effective minutes, so this follows the chart mode and the allowed
                        // filters. For example, 1850 minutes is about 30.83 h, shown as "31h" in
                        // blue (30 ≤ h < 50).
                        var monthHours = GetEffectiveMonthTotalImagingMinutes(monthGroup) / 60.0;
                        // Counts days with strictly more than 180 effective minutes. A day of
                        // exactly 3 h is not counted.
                        var daysOverThreeHours = monthGroup.Count(d => GetEffectiveDayTotalImagingMinutes(d) > 180);
                        var isSelected = selectedMonth == monthKey;

                        builder.OpenElement(54, "div");
                        builder.AddAttribute(55, "class", $"{GetMonthCardCssClass(isSelected)} border rounded cursor-pointer transition-all duration-200 hover:shadow-sm");
                        // Each foreach pass has its own monthKey variable, so every tile's lambda
                        // selects its own month.
                        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMonth(monthKey)));
                        builder.OpenElement(57, "div");
                        builder.AddAttribute(58, "class", "p-1.5");
                        builder.OpenElement(59, "div");
                        builder.AddAttribute(60, "class", "text-center");
                        builder.OpenElement(61, "div");
                        builder.AddAttribute(62, "class", "font-medium text-xs");
                        builder.AddContent(63, monthName);
                        builder.CloseElement();
                        builder.OpenElement(64, "div");
                        builder.AddAttribute(65, "class", $"text-sm font-bold {GetMonthHoursColorClass(monthHours)}");
                        builder.AddContent(66, $"{monthHours:F0}h");
                        builder.CloseElement();
                        builder.OpenElement(67, "div");
                        builder.AddAttribute(68, "class", "text-xs text-gray-400");
                        builder.AddContent(69, daysOverThreeHours);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // The detail panel for one month. Its canvas is drawn by RenderMonthChartAsync
                // after render.
                if (selectedMonth.HasValue && ImagingPossibilities.Any())
                {
                    builder.OpenElement(70, "div");
                    builder.AddAttribute(71, "class", $"border rounded-lg overflow-hidden {CardContainerHeightClass} flex flex-col");
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "p-2 bg-gradient-to-r from-blue-50 to-indigo-50 dark:from-blue-900/20 dark:to-indigo-900/20 border-b shrink-0");
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "flex items-center justify-between gap-2");
                    builder.OpenElement(76, "h3");
                    builder.AddAttribute(77, "class", "text-lg font-semibold text-gray-800 dark:text-gray-200");
                    builder.AddContent(78, GetSelectedMonthTitle());
                    builder.CloseElement();
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "flex items-center gap-3");
                    // "Back to Year" is offered only when an overview exists to go back to.
                    if (HasYearOverviewData)
                    {
                        builder.OpenComponent<SfButton>(81);
                        builder.AddComponentParameter(82, "CssClass", "e-outline e-small");
                        builder.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToYearOverview));
                        builder.AddComponentParameter(84, "ChildContent", (RenderFragment)(content => content.AddContent(85, "Back to Year")));
                        builder.CloseComponent();
                    }
                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "flex items-center gap-2 text-xs text-gray-600 dark:text-gray-400");
                    builder.AddMarkupContent(88, "<span>Hide 0h days</span>");
                    // The switch controls which days are sent to the month chart. The choice is
                    // saved as a preference and loaded in OnInitializedAsync.
                    builder.OpenComponent<SfSwitch<bool>>(89);
                    builder.AddComponentParameter(90, "CssClass", "e-small");
                    builder.AddComponentParameter(91, "Checked", _hideZeroImagingDays);
                    builder.AddComponentParameter(92, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, OnHideZeroDaysChanged));
                    builder.CloseComponent();
                    builder.CloseElement();
                    if (selectedMonth.HasValue && ShowInlineFullscreenButtons)
                    {
                        builder.OpenComponent<SfButton>(93);
                        builder.AddComponentParameter(94, "IconCss", "e-icons e-full-screen");
                        builder.AddComponentParameter(95, "CssClass", "am-action-btn am-action-btn--icon");
                        builder.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMonthChartFullscreen));
                        builder.AddComponentParameter(97, "Title", "Open chart fullscreen");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(98, "div");
                    builder.AddAttribute(99, "class", "p-2 flex flex-1 min-h-0 flex-col");
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "bg-white dark:bg-gray-900 rounded border border-gray-200 dark:border-gray-700 p-2 flex-1 min-h-0");
                    builder.OpenElement(102, "canvas");
                    builder.AddAttribute(103, "id", _monthChartCanvasId);
                    builder.AddAttribute(104, "class", "h-full w-full");
                    builder.CloseElement();
                    builder.CloseElement();
                    if (HasChartDisplayControls)
                    {
                        builder.OpenElement(105, "div");
                        builder.AddAttribute(106, "class", "mt-2 shrink-0");
                        builder.AddContent(107, RenderChartDisplayControls());
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "text-center py-4 text-gray-500");
                builder.AddMarkupContent(110, "<i class=\"fas fa-calendar-times text-2xl mb-2\"></i>");
                builder.OpenElement(111, "p");
                builder.AddContent(112, localizer["NoDataAvailable"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // The host div is emitted with a stable id even when empty, so the overlay can be
            // moved to the body on open and put back under this host on close.
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "id", _monthFullscreenHostId);
            // The overlay needs both the open flag and a selected month. Clearing either removes
            // it from the render tree on the next render.
            if (_showMonthChartFullscreen && selectedMonth.HasValue)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "id", _monthFullscreenOverlayId);
                builder.AddAttribute(117, "class", "am-dso-chart-dialog-overlay");
                // A click on the dimmed backdrop closes the fullscreen view.
                builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMonthChartFullscreen));
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "am-modal-shell am-dso-chart-dialog");
                // Stops clicks inside the dialog from reaching the backdrop handler, so only
                // clicks outside the dialog close it.
                builder.AddEventStopPropagationAttribute(121, "onclick", true);
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "am-modal-shell__header");
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "min-w-0");
                builder.OpenElement(126, "h3");
                builder.AddAttribute(127, "class", "am-modal-shell__title truncate");
                builder.AddContent(128, GetSelectedMonthTitle());
                builder.CloseElement();
                builder.AddMarkupContent(129, "<p class=\"am-modal-shell__subtitle\">Fullscreen imaging possibilities chart</p>");
                builder.CloseElement();
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "type", "button");
                builder.AddAttribute(132, "class", "am-action-btn am-action-btn--icon-sm shrink-0");
                builder.AddAttribute(133, "title", "Close fullscreen chart");
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMonthChartFullscreen));
                builder.AddMarkupContent(135, "<i class=\"e-icons e-close\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "am-modal-shell__body am-dso-chart-dialog__body");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "am-dso-chart-dialog__canvas-shell");
                builder.OpenElement(140, "canvas");
                builder.AddAttribute(141, "id", _fullscreenMonthChartCanvasId);
                builder.AddAttribute(142, "class", "h-full w-full");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "id", _yearFullscreenHostId);
            // Mirrors the month overlay, but is tied to HasYearOverviewData, so the overlay
            // disappears if new parameters drop below three months.
            if (_showYearChartFullscreen && HasYearOverviewData)
            {
                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "id", _yearFullscreenOverlayId);
                builder.AddAttribute(147, "class", "am-dso-chart-dialog-overlay");
                builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseYearOverviewFullscreen));
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "am-modal-shell am-dso-chart-dialog");
                builder.AddEventStopPropagationAttribute(151, "onclick", true);
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "am-modal-shell__header");
                builder.AddMarkupContent(154, "<div class=\"min-w-0\"><h3 class=\"am-modal-shell__title truncate\">Year Overview</h3>\n                        <p class=\"am-modal-shell__subtitle\">Fullscreen imaging possibilities chart</p></div>");
                builder.OpenElement(155, "button");
                builder.AddAttribute(156, "type", "button");
                builder.AddAttribute(157, "class", "am-action-btn am-action-btn--icon-sm shrink-0");
                builder.AddAttribute(158, "title", "Close fullscreen chart");
                builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseYearOverviewFullscreen));
                builder.AddMarkupContent(160, "<i class=\"e-icons e-close\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(161, "div");
                builder.AddAttribute(162, "class", "am-modal-shell__body am-dso-chart-dialog__body");
                builder.OpenElement(163, "div");
                builder.AddAttribute(164, "class", "am-dso-chart-dialog__canvas-shell");
                builder.OpenElement(165, "canvas");
                builder.AddAttribute(166, "id", _fullscreenYearChartCanvasId);
                builder.AddAttribute(167, "class", "h-full w-full");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The style block is emitted by every card instance. It places the overlay above the
            // page at a high z-index and pads it for device safe areas, with extra top padding
            // when html has the maui-android class.
            builder.AddMarkupContent(168, @"<style>
    .am-dso-chart-dialog-overlay {
        position: fixed;
        inset: 0;
        z-index: 10050;
        display: grid;
        place-items: center;
        background: rgba(2, 6, 23, 0.8);
        backdrop-filter: blur(8px);
        -webkit-backdrop-filter: blur(8px);
        padding-top: max(env(safe-area-inset-top, 0px), 0.75rem);
        padding-right: max(env(safe-area-inset-right, 0px), 0.75rem);
        padding-bottom: max(env(safe-area-inset-bottom, 0px), 0.75rem);
        padding-left: max(env(safe-area-inset-left, 0px), 0.75rem);
    }

    .am-dso-chart-dialog {
        width: min(96vw, 78rem);
        height: min(88dvh, 56rem);
        max-width: 100%;
        max-height: 100%;
        display: flex;
        flex-direction: column;
        overflow: hidden;
    }

    .am-dso-chart-dialog__body {
        flex: 1;
        display: flex;
        min-height: 0;
        padding: 0.8rem;
    }

    .am-dso-chart-dialog__canvas-shell {
        flex: 1;
        min-height: 0;
        overflow: hidden;
        border-radius: calc(var(--am-card-radius-md) + 0.15rem);
        border: 1px solid rgba(148, 163, 184, 0.16);
        background: #000;
        padding: 0.55rem;
    }

    html.maui-android .am-dso-chart-dialog-overlay {
        padding-top: calc(max(env(safe-area-inset-top, 0px), 24px) + 0.35rem);
        padding-right: max(env(safe-area-inset-right, 0px), 0.75rem);
        padding-bottom: max(env(safe-area-inset-bottom, 0px), 1rem);
        padding-left: max(env(safe-area-inset-left, 0px), 0.75rem);
    }

    @media (min-width: 640px) {
        .am-dso-chart-dialog-overlay {
            padding: 1.5rem;
        }
    }
</style>");
        }

        /// <summary>
        /// _allowedFilterSet is rebuilt first because SyncChartDisplaySelection, the stamp and
        /// every total read it. HasYearOverviewData depends only on dates, so reading it before the
        /// sync gives the same value as after.
        /// </summary>
        protected override void OnParametersSet()
        {
            _allowedFilterSet = BuildAllowedFilterSet(AllowedFilters);
            var hasYearOverviewDataBeforeRefresh = HasYearOverviewData;
            SyncChartDisplaySelection();

            // With no data, selectedMonth is kept, but the overview history is cleared. Year data
            // that arrives later then counts as a new transition.
            if (ImagingPossibilities is null || !ImagingPossibilities.Any())
            {
                _hadYearOverviewData = false;
                return;
            }

            // A change from a short range to year data, for example after "Load full year", drops
            // any selected month and shows the overview.
            if (hasYearOverviewDataBeforeRefresh && !_hadYearOverviewData)
            {
                selectedMonth = null;
                _shouldRenderMonthChart = false;
                _shouldRenderYearChart = true;
            }

            if (hasYearOverviewDataBeforeRefresh)
            {
                // The year chart is redrawn only when the stamp changes, so re-sending identical
                // data does not redraw it. SyncChartDisplaySelection may already have raised the
                // flag.
                if (selectedMonth == null)
                {
                    var newStamp = BuildYearOverviewDataStamp(ImagingPossibilities);
                    if (!string.Equals(_yearOverviewDataStamp, newStamp, StringComparison.Ordinal))
                    {
                        _yearOverviewDataStamp = newStamp;
                        _shouldRenderYearChart = true;
                    }
                }
                _hadYearOverviewData = true;
            }
            else
            {
                // Picks the current month if it still has a day on or after today, and otherwise
                // the month of the earliest day. Example: today is May 20 and the data runs from
                // Apr 25 to May 10. No May day is on or after today, so April (4) is chosen.
                if (selectedMonth == null)
                {
                    selectedMonth = ImagingPossibilities.Any(d => d.Date.Month == DateTime.Today.Month && d.Date.Date >= DateTime.Today)
                        ? DateTime.Today.Month
                        : ImagingPossibilities.OrderBy(d => d.Date).First().Date.Month;
                    _shouldRenderMonthChart = true;
                }

                _hadYearOverviewData = false;
            }
        }

        /// <summary>
        /// Loads the hide-zero flag and the platform-specific chart mode. A missing preference
        /// leaves _chartDisplayMode at its default, BestFilterPerDay. The final sync resolves the
        /// selected filter against whatever data has been set.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _hideZeroImagingDays = await UserPreferenceService.GetPreferenceAsync(HideZeroImagingDaysPreferenceKey, false);
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
            _chartDisplayPreferenceKey = $"{ChartDisplayPreferenceKeyPrefix}.{(_isMobilePlatform ? "mobile" : "desktop")}";
            var storedChartPreference = await UserPreferenceService
                .GetPreferenceAsync<ImagingPossibilitiesChartPreference?>(_chartDisplayPreferenceKey, null);
            if (storedChartPreference is not null)
            {
                var mode = storedChartPreference.Mode == nameof(ImagingPossibilitiesChartDisplayMode.SingleFilter)
                    ? ImagingPossibilitiesChartDisplayMode.SingleFilter
                    : ImagingPossibilitiesChartDisplayMode.BestFilterPerDay;
                _chartDisplayMode = mode;
            }

            SyncChartDisplaySelection();
        }

        /// <summary>
        /// Zero-day hiding applies only in RenderMonthChartAsync, so only the inline month chart is
        /// flagged, and only while a month is selected.
        /// </summary>
        private async Task OnHideZeroDaysChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            _hideZeroImagingDays = args.Checked;
            await UserPreferenceService.SetPreferenceAsync(HideZeroImagingDaysPreferenceKey, _hideZeroImagingDays, true);
            _shouldRenderMonthChart = selectedMonth != null;
            StateHasChanged();
        }

        /// <summary>
        /// Clicking the month that is already selected deselects it. The chart flag follows the
        /// selection and is acted on after the next render.
        /// </summary>
        private void SelectMonth(int month)
        {
            selectedMonth = selectedMonth == month ? null : month;
            _shouldRenderMonthChart = selectedMonth != null;
        }

        /// <summary>
        /// Clears the month so the next render shows the overview, and flags the year canvas for a
        /// redraw.
        /// </summary>
        private void BackToYearOverview()
        {
            selectedMonth = null;
            _shouldRenderMonthChart = false;
            _shouldRenderYearChart = true;
        }

        /// <summary>
        /// Canvases exist only after a render, so all drawing happens here. Each flag is cleared
        /// before its await, so a render that happens during the await does not start the same draw
        /// again. The reference is created before the draws on the first render, which lets them
        /// proceed.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_isDisposed)
            {
                return;
            }

            if (firstRender)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
            }

            if (_shouldRenderMonthChart)
            {
                _shouldRenderMonthChart = false;
                await RenderMonthChartAsync();
            }

            if (_shouldRenderFullscreenMonthChart)
            {
                _shouldRenderFullscreenMonthChart = false;
                await RenderMonthChartAsync(_fullscreenMonthChartCanvasId);
            }

            if (_shouldRenderYearChart)
            {
                _shouldRenderYearChart = false;
                await RenderYearOverviewChartAsync();
            }

            if (_shouldRenderFullscreenYearChart)
            {
                _shouldRenderFullscreenYearChart = false;
                await RenderYearOverviewChartAsync(_fullscreenYearChartCanvasId);
            }
        }

        /// <summary>
        /// Draws into the inline canvas by default, or into the fullscreen canvas when
        /// targetCanvasId is given.
        /// </summary>
        private async Task RenderYearOverviewChartAsync(string? targetCanvasId = null)
        {
            if (_isDisposed)
            {
                return;
            }

            // When no overview can be shown, the charts on both year canvases are destroyed
            // instead.
            if (!HasYearOverviewData || ImagingPossibilities is null || !ImagingPossibilities.Any())
            {
                await DestroyYearOverviewChartAsync();
                return;
            }

            // Grouped by year and month in chronological order, unlike the tile grid, which groups
            // by month number in forecast order.
            var monthGroups = ImagingPossibilities
                .GroupBy(d => new DateTime(d.Date.Year, d.Date.Month, 1))
                .OrderBy(g => g.Key)
                .ToList();

            // Stored for OnImagingYearChartPointClicked: a clicked bar index selects this list's
            // month.
            _yearOverviewMonths = monthGroups.Select(g => g.Key).ToList();

            var chartFilters = GetChartFiltersForRendering(ImagingPossibilities);
            var labels = _yearOverviewMonths.Select(d => d.ToString("MMM")).ToList();
            // Each value is a month's effective minutes in hours, rounded to 2 places. For
            // example, 1850 min → 30.83.
            var totalHours = monthGroups
                .Select(g => Math.Round(GetEffectiveMonthTotalImagingMinutes(g) / 60.0, 2))
                .ToList();
            // One series per filter, each aligned with labels. A month sums that filter's allowed
            // minutes across its days, with 0 for days without it. In single-filter mode the only
            // series is the selected filter.
            var filterHours = chartFilters
                .ToDictionary(
                    f => f,
                    f => monthGroups
                        .Select(g => Math.Round(g.Sum(
                            d => GetDayFilterGroups(d).TryGetValue(f, out var minutes) ? minutes : 0) / 60.0, 2))
                        .ToList()
                );

            // Serialized with default JsonSerializer options, so the property names reach the
            // script exactly as written here.
            var payload = new
            {
                labels,
                totalHours,
                totalSeriesName = GetChartTotalLabel(),
                filterHours
            };

            try
            {
                // Copied and rechecked after the earlier awaits, because DisposeAsync may have run
                // in between.
                var dotNetRef = _dotNetRef;
                if (_isDisposed || dotNetRef == null)
                {
                    return;
                }

                await EnsureImagingMonthChartModuleLoaded();
                var payloadJson = JsonSerializer.Serialize(payload);
                // The object reference is passed along so the script can call back into the
                // [JSInvokable] click handlers.
                await JSRuntime.InvokeVoidAsync(
                    "createImagingPossibilitiesYearChart",
                    targetCanvasId ?? _yearChartCanvasId,
                    payloadJson,
                    dotNetRef);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed chart does not break the render
                // cycle that triggered it.
                Logger.LogError(ex, "Failed to render imaging possibilities year overview chart");
            }
        }

        private async Task RenderMonthChartAsync(string? targetCanvasId = null)
        {
            if (_isDisposed)
            {
                return;
            }

            if (!selectedMonth.HasValue || ImagingPossibilities is null || !ImagingPossibilities.Any())
            {
                await DestroyMonthChartAsync();
                return;
            }

            // Days are matched on month number only, and ordered by date so that label i, every
            // series i and _selectedMonthDaysForChart[i] describe the same day.
            _selectedMonthDaysForChart = ImagingPossibilities
                .Where(d => d.Date.Month == selectedMonth.Value)
                .OrderBy(d => d.Date)
                .ToList();

            if (_hideZeroImagingDays)
            {
                // Uses effective minutes, so in single-filter mode this also drops days on which
                // the selected filter has no time.
                _selectedMonthDaysForChart = _selectedMonthDaysForChart
                    .Where(d => GetEffectiveDayTotalImagingMinutes(d) > 0)
                    .ToList();
            }

            // If hiding zero days leaves nothing, both month canvases are cleared.
            if (!_selectedMonthDaysForChart.Any())
            {
                await DestroyMonthChartAsync();
                return;
            }

            var chartFilters = GetChartFiltersForRendering(_selectedMonthDaysForChart);
            // Labels such as "05 Mon": day of month, then the abbreviated weekday.
            var labels = _selectedMonthDaysForChart.Select(d => d.Date.ToString("dd ddd")).ToList();
            var totalHours = _selectedMonthDaysForChart
                .Select(d => Math.Round(GetEffectiveDayTotalImagingMinutes(d) / 60.0, 2))
                .ToList();
            // Illumination is sent as a percentage with one decimal. For example, 0.4567 → 45.7.
            var moonIllumination = _selectedMonthDaysForChart
                .Select(d => Math.Round(d.MoonIllumination * 100.0, 1))
                .ToList();
            var moonDistance = _selectedMonthDaysForChart
                .Select(d => Math.Round(d.AvgMoonDistance, 1))
                .ToList();
            // Each entry is "HH:mm-HH:mm" from the day's window, or "N/A" when either end is
            // missing.
            var imagingWindow = _selectedMonthDaysForChart
                .Select(GetImagingWindowDisplay)
                .ToList();
            var filterHours = chartFilters
                .ToDictionary(
                    f => f,
                    f => _selectedMonthDaysForChart
                        .Select(d => Math.Round((GetDayFilterGroups(d).TryGetValue(f, out var minutes) ? minutes : 0) / 60.0, 2))
                        .ToList()
                );

            var payload = new
            {
                labels,
                totalHours,
                totalSeriesName = GetChartTotalLabel(),
                moonIllumination,
                moonDistance,
                imagingWindow,
                filters = chartFilters,
                filterHours
            };

            try
            {
                var dotNetRef = _dotNetRef;
                if (_isDisposed || dotNetRef == null)
                {
                    return;
                }

                await EnsureImagingMonthChartModuleLoaded();
                var payloadJson = JsonSerializer.Serialize(payload);
                await JSRuntime.InvokeVoidAsync(
                    "createImagingPossibilitiesMonthChart",
                    targetCanvasId ?? _monthChartCanvasId,
                    payloadJson,
                    dotNetRef);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to render imaging possibilities month chart");
            }
        }

        /// <summary>
        /// The existence of window.createImagingPossibilitiesMonthChart is taken as the sign that
        /// the chart script is loaded. Both chart renderers rely on this check before calling into
        /// the script.
        /// </summary>
        private async Task EnsureImagingMonthChartModuleLoaded()
        {
            if (_isDisposed)
            {
                return;
            }

            var hasFunctionLocal = await JSRuntime.InvokeAsync<bool>("eval", "typeof window.createImagingPossibilitiesMonthChart === 'function'");
            if (hasFunctionLocal)
            {
                return;
            }

            // The evaluated code returns a Promise, so the interop call waits for the script's
            // onload. A load error rejects the Promise, surfaces as an exception and is logged by
            // the calling renderer. The Date.now() query string makes each injected URL unique.
            await JSRuntime.InvokeVoidAsync("eval", @"
            (function() {
                return new Promise((resolve, reject) => {
                    const script = document.createElement('script');
                    script.src = '_content/Blazor.UI.RCL/js/imaging-possibilities-chart.js?' + Date.now();
                    script.onload = resolve;
                    script.onerror = reject;
                    document.head.appendChild(script);
                });
            })()
        ");
        }

        /// <summary>
        /// Called from script with a zero-based point index. Indexes outside
        /// _selectedMonthDaysForChart are ignored.
        /// </summary>
        [JSInvokable]
        public async Task OnImagingMonthChartPointClicked(int index)
        {
            if (_isDisposed)
            {
                return;
            }

            if (index >= 0 && index < _selectedMonthDaysForChart.Count)
            {
                await OnDateSelected.InvokeAsync(_selectedMonthDaysForChart[index].Date);
            }
        }

        /// <summary>
        /// Called from script, so StateHasChanged is called explicitly to render the month view.
        /// The month chart is then drawn in OnAfterRenderAsync.
        /// </summary>
        [JSInvokable]
        public Task OnImagingYearChartPointClicked(int index)
        {
            if (_isDisposed)
            {
                return Task.CompletedTask;
            }

            // Only the month number is taken from the clicked bar. The detail view then shows
            // every day with that month number.
            if (index >= 0 && index < _yearOverviewMonths.Count)
            {
                selectedMonth = _yearOverviewMonths[index].Month;
                _shouldRenderMonthChart = true;
                StateHasChanged();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Destroys the charts on both month canvases. Failures are swallowed so teardown never
        /// interrupts rendering.
        /// </summary>
        private async Task DestroyMonthChartAsync()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesMonthChart", _monthChartCanvasId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesMonthChart", _fullscreenMonthChartCanvasId);
            }
            catch
            {
                // Ignore teardown errors.
            }
        }

        /// <summary>
        /// The year-chart counterpart of DestroyMonthChartAsync, covering the inline and fullscreen
        /// year canvases.
        /// </summary>
        private async Task DestroyYearOverviewChartAsync()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesYearChart", _yearChartCanvasId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesYearChart", _fullscreenYearChartCanvasId);
            }
            catch
            {
                // Ignore teardown errors.
            }
        }

        /// <summary>
        /// The delegate check repeats the guard on the button, in case the callback is unbound.
        /// </summary>
        private async Task LoadFullYear()
        {
            if (OnLoadFullYear.HasDelegate)
            {
                await OnLoadFullYear.InvokeAsync();
            }
        }

        /// <summary>
        /// Order matters: set the flag and lock scrolling, then render so the overlay exists, then
        /// wait 50 ms before moving it to the body. Only after that is the fullscreen canvas
        /// flagged and rendered so OnAfterRenderAsync can draw into it. The early return stops a
        /// second open.
        /// </summary>
        private async Task OpenMonthChartFullscreen()
        {
            if (_showMonthChartFullscreen || selectedMonth == null)
            {
                return;
            }
            
            _showMonthChartFullscreen = true;
            await SetFullscreenChromeAsync(true);
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);
            await MoveOverlayToBodyAsync(_monthFullscreenOverlayId, _monthFullscreenHostId);
            _shouldRenderFullscreenMonthChart = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Same sequence as OpenMonthChartFullscreen, for the year overview. It is refused when the
        /// data covers fewer than three months.
        /// </summary>
        private async Task OpenYearOverviewFullscreen()
        {
            if (_showYearChartFullscreen || !HasYearOverviewData)
            {
                return;
            }

            _showYearChartFullscreen = true;
            await SetFullscreenChromeAsync(true);
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);
            await MoveOverlayToBodyAsync(_yearFullscreenOverlayId, _yearFullscreenHostId);
            _shouldRenderFullscreenYearChart = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The overlay is put back under its host before the flag is cleared. The render that
        /// removes it then finds it where Blazor placed it. The finally block ensures the overlay
        /// hides and scrolling unlocks even when the script calls fail.
        /// </summary>
        private async Task CloseMonthChartFullscreen()
        {
            try
            {
                await RestoreOverlayToHostAsync(_monthFullscreenOverlayId, _monthFullscreenHostId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesMonthChart", _fullscreenMonthChartCanvasId);
            }
            catch
            {
                // Ignore teardown errors.
            }
            finally
            {
                _showMonthChartFullscreen = false;
                await SetFullscreenChromeAsync(false);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The year-overview counterpart of CloseMonthChartFullscreen, with the same ordering and
        /// the same finally guarantees.
        /// </summary>
        private async Task CloseYearOverviewFullscreen()
        {
            try
            {
                await RestoreOverlayToHostAsync(_yearFullscreenOverlayId, _yearFullscreenHostId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesYearChart", _fullscreenYearChartCanvasId);
            }
            catch
            {
                // Ignore teardown errors.
            }
            finally
            {
                _showYearChartFullscreen = false;
                await SetFullscreenChromeAsync(false);
                await InvokeAsync(StateHasChanged);
            }
        }

        // Opens whichever imaging chart view is currently on screen: the per-day
        // detail view when a month is selected, else the year overview. A no-op
        // when there is nothing to show.
        public Task OpenFullscreenAsync()
        {
            // The selected month takes priority, matching what is on screen, because the year
            // chart is hidden while a month is selected.
            if (selectedMonth.HasValue)
            {
                return OpenMonthChartFullscreen();
            }

            if (HasYearOverviewData)
            {
                return OpenYearOverviewFullscreen();
            }

            return Task.CompletedTask;
        }

        // Pins the document behind an open overlay (no background scrolling).
        // Reverted on close/dispose.
        private Task SetFullscreenChromeAsync(bool active)
        {
            if (_isDisposed)
            {
                return Task.CompletedTask;
            }

            // Both html and body get the class and overflow:hidden. On close, overflow is set to
            // an empty string, which removes the inline value.
            var js = active
                ? "document.documentElement.classList.add('am-card-fullscreen-active');" +
                  "document.body.classList.add('am-card-fullscreen-active');" +
                  "document.documentElement.style.overflow='hidden';" +
                  "document.body.style.overflow='hidden';"
                : "document.documentElement.classList.remove('am-card-fullscreen-active');" +
                  "document.body.classList.remove('am-card-fullscreen-active');" +
                  "document.documentElement.style.overflow='';" +
                  "document.body.style.overflow='';";
            return JSRuntime.InvokeVoidAsync("eval", js).AsTask();
        }

        /// <summary>
        /// Calls the page's moveElementToBody with the overlay id and its host id, so the host can
        /// be found again by RestoreOverlayToHostAsync.
        /// </summary>
        private Task MoveOverlayToBodyAsync(string overlayId, string hostId)
        {
            if (_isDisposed)
            {
                return Task.CompletedTask;
            }

            return JSRuntime.InvokeVoidAsync("moveElementToBody", overlayId, hostId).AsTask();
        }

        /// <summary>
        /// Undoes MoveOverlayToBodyAsync through restoreElementToParent with the same pair of ids.
        /// </summary>
        private Task RestoreOverlayToHostAsync(string overlayId, string hostId)
        {
            if (_isDisposed)
            {
                return Task.CompletedTask;
            }

            return JSRuntime.InvokeVoidAsync("restoreElementToParent", overlayId, hostId).AsTask();
        }

        private string GetSelectedMonthTitle()
        {
            if (selectedMonth == null)
            {
                return "Imaging Possibilities";
            }

            // The year comes from the earliest matching day. With selectedMonth 2 and data in Feb
            // 2026, the title is "February 2026". With no matching day, the current year is used.
            var data = ImagingPossibilities?
                .Where(d => d.Date.Month == selectedMonth.Value)
                .OrderBy(d => d.Date)
                .ToList();

            var year = data?.Any() == true ? data.First().Date.Year : DateTime.Now.Year;
            return new DateTime(year, selectedMonth.Value, 1).ToString("MMMM yyyy");
        }

        private string GetBestImagingMonth()
        {
            if (ImagingPossibilities is not { Count: > 0 })
            {
                return "N/A";
            }

            var bestMonth = ImagingPossibilities
                .GroupBy(d => d.Date.Month)
                .OrderByDescending(g => GetEffectiveMonthTotalImagingMinutes(g))
                .FirstOrDefault();

            return bestMonth != null
                ? new DateTime(DateTime.Now.Year, bestMonth.Key, 1).ToString("MMM")
                : "N/A";
        }

        private string GetPeakSeason()
        {
            if (ImagingPossibilities == null || !ImagingPossibilities.Any())
                return "N/A";

            var monthlyTotals = ImagingPossibilities
                .GroupBy(d => d.Date.Month)
                .ToDictionary(g => g.Key, g => GetEffectiveMonthTotalImagingMinutes(g));

            var seasons = new Dictionary<string, int[]>
            {
                ["Spring"] = new[] { 3, 4, 5 },
                ["Summer"] = new[] { 6, 7, 8 },
                ["Autumn"] = new[] { 9, 10, 11 },
                ["Winter"] = new[] { 12, 1, 2 }
            };

            var bestSeason = seasons
                .ToDictionary(s => s.Key, s => s.Value.Sum(month => monthlyTotals.GetValueOrDefault(month, 0)))
                .OrderByDescending(s => s.Value).FirstOrDefault();

            return bestSeason.Key ?? "N/A";
        }

        /// <summary>
        /// Groups by month number, so different years of the same month share one tile.
        /// </summary>
        private IEnumerable<IGrouping<int, DailyImagingPossibility>> GetOrderedMonthGroups()
        {
            if (ImagingPossibilities == null || !ImagingPossibilities.Any())
                return Enumerable.Empty<IGrouping<int, DailyImagingPossibility>>();

            var currentMonth = DateTime.Now.Month;

            var monthGroups = ImagingPossibilities
                .GroupBy(d => d.Date.Month)
                .ToList();

            // Sort by forecast order: current month first, then the following months in chronological order with year wrap
            return monthGroups
                .OrderBy(g =>
                {
                    // Calculate months from now for proper forecast ordering
                    var monthsFromNow = g.Key >= currentMonth
                        ? g.Key - currentMonth // Current month (0) and future months in same year
                        : g.Key + 12 - currentMonth; // Past months wrap to next year

                    return monthsFromNow;
                })
               .ToList();
        }
        
        /// <summary>
        /// The selected tile gets the blue highlight. Other tiles keep the neutral style with a
        /// hover tint.
        /// </summary>
        private string GetMonthCardCssClass(bool isSelected)
        {
            return isSelected
                ? "bg-blue-100 dark:bg-blue-900 border-blue-300 dark:border-blue-600"
                : "bg-white dark:bg-gray-700 border-gray-200 dark:border-gray-600 hover:bg-gray-50 dark:hover:bg-gray-600";
        }

        /// <summary>
        /// Thresholds in hours, checked from the top. For example, 31 → blue, 14.9 → orange, and
        /// exactly 0 → gray.
        /// </summary>
        private string GetMonthHoursColorClass(double hours)
        {
            if (hours >= 50) return "text-green-600 dark:text-green-400";
            if (hours >= 30) return "text-blue-600 dark:text-blue-400";
            if (hours >= 15) return "text-yellow-600 dark:text-yellow-400";
            if (hours >= 5) return "text-orange-600 dark:text-orange-400";
            if (hours > 0) return "text-red-600 dark:text-red-400";
            return "text-gray-400 dark:text-gray-500";
        }

        private Dictionary<string, int> GetMonthlyFilterTotals(List<DailyImagingPossibility> monthData)
        {
            var totals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var day in monthData)
            {
                var dayGroups = GetDayFilterGroups(day);
                foreach (var kvp in dayGroups)
                {
                    if (!totals.ContainsKey(kvp.Key)) totals[kvp.Key] = 0;
                    totals[kvp.Key] += kvp.Value;
                }
            }

            return totals;
        }

        /// <summary>
        /// Keeps only allowed filters with positive minutes, in a case-insensitive dictionary. For
        /// example, {L:240, Ha:0, Oiii:-5} gives {L:240}. If two entries differ only by case, the
        /// later one wins.
        /// </summary>
        private Dictionary<string, int> GetDayFilterGroups(DailyImagingPossibility day)
        {
            var groups = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in GetFilterDataEntries(day))
            {
                var filterName = kvp.Key;
                var minutes = kvp.Value.ImagingMinutes;
                if (minutes <= 0 || !IsFilterAllowed(filterName)) continue;
                groups[filterName] = minutes;
            }

            return groups;
        }

        private string GetFilterHoursStyleClass(double hours)
        {
            if (hours >= 4) return "text-green-600 dark:text-green-400 font-semibold";
            if (hours >= 2) return "text-blue-600 dark:text-blue-400 font-medium";
            if (hours >= 1) return "text-yellow-600 dark:text-yellow-400";
            if (hours >= 0.5) return "text-orange-600 dark:text-orange-400";
            if (hours > 0) return "text-red-600 dark:text-red-400";
            return "text-gray-400 dark:text-gray-500";
        }

        /// <summary>
        /// Both ends must be present. A window with only a start time also shows "N/A".
        /// </summary>
        private string GetImagingWindowDisplay(DailyImagingPossibility day)
        {
            if (day.ImagingWindowStart.HasValue && day.ImagingWindowEnd.HasValue)
            {
                return $"{day.ImagingWindowStart.Value:HH:mm}-{day.ImagingWindowEnd.Value:HH:mm}";
            }

            return "N/A";
        }

        /// <summary>
        /// The match is case-sensitive, so "ha" or any unlisted filter gets 999. OrderBy is stable,
        /// so such filters keep their first-seen order after the known ones.
        /// </summary>
        private int GetFilterSortOrder(string filterName)
            => filterName switch
            {
                "L" => 0,
                "R" => 1,
                "G" => 2,
                "B" => 3,
                "Ha" => 4,
                "Sii" => 5,
                "Oiii" => 6,
                _ => 999
            };

        private int GetDayTotalImagingMinutes(DailyImagingPossibility day)
        => GetEffectiveDayTotalImagingMinutes(day);

        /// <summary>
        /// A null set admits every filter. Otherwise the lookup uses the set's case-insensitive
        /// comparer.
        /// </summary>
        private bool IsFilterAllowed(string filterName)
            => _allowedFilterSet == null || _allowedFilterSet.Contains(filterName);

        /// <summary>
        /// Named data is preferred whenever it has any entry. Otherwise FilterData keys are turned
        /// into strings with ToString(). ToDictionary requires those strings to stay unique
        /// ignoring case.
        /// </summary>
        private IEnumerable<KeyValuePair<string, FilterImagingData>> GetFilterDataEntries(DailyImagingPossibility day)
        {
            if (day.NamedFilterData != null && day.NamedFilterData.Any())
            {
                return day.NamedFilterData;
            }

            if (day.FilterData != null && day.FilterData.Any())
            {
                return day.FilterData.ToDictionary(
                    kvp => kvp.Key.ToString(),
                    kvp => kvp.Value,
                    StringComparer.OrdinalIgnoreCase);
            }

            return Enumerable.Empty<KeyValuePair<string, FilterImagingData>>();
        }

        /// <summary>
        /// Blank entries are dropped and the rest trimmed. [" Ha ", "", "ha", "L"] gives {Ha, L}. A
        /// list of only blanks returns null, meaning no restriction.
        /// </summary>
        private static HashSet<string>? BuildAllowedFilterSet(IEnumerable<string>? filters)
        {
            if (filters is null)
            {
                return null;
            }

            var normalized = filters
                .Where(f => !string.IsNullOrWhiteSpace(f))
                .Select(f => f.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            return normalized.Count > 0 ? normalized : null;
        }

        /// <summary>
        /// Captures everything that changes the year chart: per-month effective totals, the allowed
        /// filters, the mode and the selected filter. Example:
        /// "202501:1850|202502:960|filters:*|mode:BestFilterPerDay|selected:L".
        /// </summary>
        private string BuildYearOverviewDataStamp(List<DailyImagingPossibility> data)
        {
            var baseStamp = string.Join(
                '|',
                data
                    .GroupBy(d => new DateTime(d.Date.Year, d.Date.Month, 1))
                    .OrderBy(g => g.Key)
                    .Select(g => $"{g.Key:yyyyMM}:{GetEffectiveMonthTotalImagingMinutes(g)}")
            );

            // The allowed filters are sorted so the same set always yields the same stamp,
            // whatever order AllowedFilters arrived in.
            var allowedFilterStamp = _allowedFilterSet is null
                ? "*"
                : string.Join(',', _allowedFilterSet.OrderBy(GetFilterSortOrder));

            var selectedFilterStamp = string.IsNullOrWhiteSpace(_selectedChartFilter) ? "*" : _selectedChartFilter;

            return $"{baseStamp}|filters:{allowedFilterStamp}|mode:{_chartDisplayMode}|selected:{selectedFilterStamp}";
        }

        /// <summary>
        /// Based on the whole data set. The controls appear as soon as any day has an allowed
        /// filter with positive minutes.
        /// </summary>
        private bool HasChartDisplayControls =>
        GetAvailableChartFilters(ImagingPossibilities).Count > 0;

        private bool IsSingleFilterChartMode => _chartDisplayMode == ImagingPossibilitiesChartDisplayMode.SingleFilter;

        /// <summary>
        /// A separate fragment with its own sequence numbers starting at 0, placed by both the year
        /// and month panels.
        /// </summary>
        private RenderFragment RenderChartDisplayControls() => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-wrap items-center gap-3 rounded-lg border border-gray-200 bg-gray-50 px-3 py-2 dark:border-gray-700 dark:bg-gray-800/70");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex items-center gap-2 text-xs text-gray-700 dark:text-gray-200");
            builder.AddMarkupContent(4, "<span class=\"font-medium\">Single filter</span>");
            builder.OpenComponent<SfSwitch<bool>>(5);
            builder.AddComponentParameter(6, "CssClass", "e-small");
            builder.AddComponentParameter(7, "Checked", IsSingleFilterChartMode);
            builder.AddComponentParameter(8, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, OnSingleFilterModeChanged));
            builder.CloseComponent();
            builder.CloseElement();
            if (IsSingleFilterChartMode)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "flex items-center gap-2 text-xs text-gray-700 dark:text-gray-200");
                builder.AddMarkupContent(11, "<span class=\"font-medium\">Filter</span>");
                builder.OpenElement(12, "select");
                builder.AddAttribute(13, "class", "rounded-md border border-gray-300 bg-white px-2 py-1 text-xs text-gray-800 dark:border-gray-600 dark:bg-gray-900 dark:text-gray-100");
                // The value reflects the resolved filter, which SyncChartDisplaySelection keeps
                // among the listed options.
                builder.AddAttribute(14, "value", _selectedChartFilter ?? string.Empty);
                builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectedChartFilterChanged));
                foreach (var filter in GetAvailableChartFilters(ImagingPossibilities))
                {
                    builder.OpenElement(16, "option");
                    builder.AddAttribute(17, "value", filter);
                    builder.AddContent(18, filter);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // In best-filter mode the dropdown is replaced by a note that totals use the best
                // filter per day.
                builder.AddMarkupContent(19, "<div class=\"text-[11px] text-gray-500 dark:text-gray-400\">\r\n                    Totals use the best filter per day.\r\n                </div>");
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Order: switch mode, re-resolve the filter, persist only the mode (the selected filter is
        /// not stored), then flag every visible canvas. That last step is unconditional because the
        /// totals change even when the filter stays the same.
        /// </summary>
        private async Task OnSingleFilterModeChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            _chartDisplayMode = args.Checked
                ? ImagingPossibilitiesChartDisplayMode.SingleFilter
                : ImagingPossibilitiesChartDisplayMode.BestFilterPerDay;

            SyncChartDisplaySelection();
            await PersistChartDisplayPreferenceAsync();
            MarkChartsDirty();
            await InvokeAsync(StateHasChanged);
        }

        private async Task OnSelectedChartFilterChanged(ChangeEventArgs args)
        {
            // Blank values are ignored, and so is a choice that matches the current filter
            // ignoring case, so nothing is redrawn for them.
            var selectedValue = args?.Value?.ToString();
            if (string.IsNullOrWhiteSpace(selectedValue))
            {
                return;
            }

            if (string.Equals(_selectedChartFilter, selectedValue, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _selectedChartFilter = selectedValue.Trim();
            MarkChartsDirty();
            await InvokeAsync(StateHasChanged);
        }

        private async Task PersistChartDisplayPreferenceAsync()
        {
            await UserPreferenceService.SetPreferenceAsync(
                _chartDisplayPreferenceKey,
                new ImagingPossibilitiesChartPreference
                {
                    Mode = _chartDisplayMode.ToString()
                },
                true);
        }

        /// <summary>
        /// Charts are flagged only when the resolved filter actually changes. With no usable filter
        /// the selection is simply cleared.
        /// </summary>
        private void SyncChartDisplaySelection()
        {
            var availableFilters = GetAvailableChartFilters(ImagingPossibilities);
            if (availableFilters.Count == 0)
            {
                _selectedChartFilter = null;
                return;
            }

            var resolvedFilter = ResolvePreferredChartFilter(availableFilters);
            if (!string.Equals(_selectedChartFilter, resolvedFilter, StringComparison.OrdinalIgnoreCase))
            {
                _selectedChartFilter = resolvedFilter;
                MarkChartsDirty();
            }
        }

        /// <summary>
        /// Every flag comes from the current view, so only canvases that exist after the next
        /// render are redrawn.
        /// </summary>
        private void MarkChartsDirty()
        {
            _shouldRenderYearChart = HasYearOverviewData && selectedMonth == null;
            _shouldRenderMonthChart = selectedMonth != null;
            _shouldRenderFullscreenYearChart = _showYearChartFullscreen;
            _shouldRenderFullscreenMonthChart = _showMonthChartFullscreen && selectedMonth != null;
        }

        /// <summary>
        /// Distinct ignoring case, keeping the first spelling, then in L, R, G, B, Ha, Sii, Oiii
        /// order. For example, days {Ha, L} and {l, Oiii} give L, Ha, Oiii.
        /// </summary>
        private List<string> GetAvailableChartFilters(IEnumerable<DailyImagingPossibility>? data)
        {
            if (data is null)
            {
                return new List<string>();
            }

            return data
                .SelectMany(d => GetDayFilterGroups(d).Keys)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(GetFilterSortOrder)
                .ToList();
        }

        /// <summary>
        /// In single-filter mode only the selected filter's series is sent. Otherwise every filter
        /// present in the given days is sent.
        /// </summary>
        private List<string> GetChartFiltersForRendering(IEnumerable<DailyImagingPossibility> data)
        {
            if (IsSingleFilterChartMode && !string.IsNullOrWhiteSpace(_selectedChartFilter))
            {
                return [_selectedChartFilter];
            }

            return GetAvailableChartFilters(data);
        }

        /// <summary>
        /// Priority: keep the current filter if it is still available, then the recommended
        /// default, then the first in sort order. The list's own spelling is returned.
        /// </summary>
        private string? ResolvePreferredChartFilter(IReadOnlyCollection<string> availableFilters)
        {
            if (availableFilters.Count == 0)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(_selectedChartFilter) &&
                availableFilters.Contains(_selectedChartFilter, StringComparer.OrdinalIgnoreCase))
            {
                return availableFilters.First(f => string.Equals(f, _selectedChartFilter, StringComparison.OrdinalIgnoreCase));
            }

            var recommendedDefault = GetRecommendedDefaultChartFilter();
            if (availableFilters.Contains(recommendedDefault, StringComparer.OrdinalIgnoreCase))
            {
                return availableFilters.First(f => string.Equals(f, recommendedDefault, StringComparison.OrdinalIgnoreCase));
            }

            return availableFilters.First();
        }

        /// <summary>
        /// Works on normalized tokens. "Emission Nebula" → "emissionnebula" → Ha, "PN" → "pn" → Ha,
        /// and "Galaxy" → L. The short forms must match exactly, while the long forms may appear
        /// anywhere in the token.
        /// </summary>
        private string GetRecommendedDefaultChartFilter()
        {
            var normalized = NormalizeObjectTypeToken(ChartObjectType);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return "L";
            }

            return normalized switch
            {
                var x when x.Contains("emissionnebula", StringComparison.Ordinal) => "Ha",
                var x when x.Contains("emnebula", StringComparison.Ordinal) => "Ha",
                var x when x.Contains("planetarynebula", StringComparison.Ordinal) => "Ha",
                var x when x.Equals("pn", StringComparison.Ordinal) => "Ha",
                var x when x.Contains("supernovaremnant", StringComparison.Ordinal) => "Ha",
                var x when x.Equals("snr", StringComparison.Ordinal) => "Ha",
                _ => "L"
            };
        }

        /// <summary>
        /// Keeps only letters and digits and lowercases them. "Planetary-Nebula" becomes
        /// "planetarynebula". Input with no letters or digits, such as "--", returns null.
        /// </summary>
        private static string? NormalizeObjectTypeToken(string? objectType)
        {
            if (string.IsNullOrWhiteSpace(objectType))
            {
                return null;
            }

            var normalized = new string(objectType
                .Where(char.IsLetterOrDigit)
                .Select(char.ToLowerInvariant)
                .ToArray());
            return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
        }

        /// <summary>
        /// This string names the total series in both chart payloads.
        /// </summary>
        private string GetChartTotalLabel()
        {
            if (!IsSingleFilterChartMode || string.IsNullOrWhiteSpace(_selectedChartFilter))
            {
                return "Best filter total";
            }

            return $"{_selectedChartFilter} total";
        }

        private int GetEffectiveMonthTotalImagingMinutes(IEnumerable<DailyImagingPossibility> monthData)
            => monthData.Sum(GetEffectiveDayTotalImagingMinutes);

        /// <summary>
        /// Best-filter mode takes the largest allowed filter's minutes, not their sum. For example,
        /// {L:240, Ha:300} gives 300. In single-filter mode "L" gives 240, and a missing "Oiii"
        /// gives 0.
        /// </summary>
        private int GetEffectiveDayTotalImagingMinutes(DailyImagingPossibility day)
        {
            var dayGroups = GetDayFilterGroups(day);
            if (dayGroups.Count == 0)
            {
                return 0;
            }

            if (IsSingleFilterChartMode && !string.IsNullOrWhiteSpace(_selectedChartFilter))
            {
                return dayGroups.TryGetValue(_selectedChartFilter, out var singleFilterMinutes) ? singleFilterMinutes : 0;
            }

            return dayGroups.Values.Max();
        }

        /// <summary>
        /// Reached from the warning's button, which sends the user to the profile settings page.
        /// </summary>
        private void OpenMoonAvoidanceProfiles()
        {
            NavigationManager.NavigateTo("/settings/moon-avoidance-profiles");
        }

        /// <summary>
        /// Safe to call more than once. Clearing the flags first stops a pending OnAfterRenderAsync
        /// from drawing. The JS cleanup runs in order inside one try, so an exception ends it at
        /// that step and is swallowed. The object reference is disposed last.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _shouldRenderMonthChart = false;
            _shouldRenderYearChart = false;
            _shouldRenderFullscreenMonthChart = false;
            _shouldRenderFullscreenYearChart = false;

            try
            {
                await JSRuntime.InvokeVoidAsync("restoreElementToParent", _monthFullscreenOverlayId, _monthFullscreenHostId);
                await JSRuntime.InvokeVoidAsync("restoreElementToParent", _yearFullscreenOverlayId, _yearFullscreenHostId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesMonthChart", _monthChartCanvasId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesMonthChart", _fullscreenMonthChartCanvasId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesYearChart", _yearChartCanvasId);
                await JSRuntime.InvokeVoidAsync("destroyImagingPossibilitiesYearChart", _fullscreenYearChartCanvasId);
                await JSRuntime.InvokeVoidAsync("eval",
                    "document.documentElement.classList.remove('am-card-fullscreen-active');" +
                    "document.body.classList.remove('am-card-fullscreen-active');" +
                    "document.documentElement.style.overflow='';" +
                    "document.body.style.overflow='';");
            }
            catch
            {
                // Ignore teardown errors.
            }

            _dotNetRef?.Dispose();
            _dotNetRef = null;
        }
    }
}
