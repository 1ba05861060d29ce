/*
 * Shows a capture history as a quality chart plus either a large grid or a compact list of image
 * rows, all built by hand in BuildRenderTree with explicit sequence numbers and regions.
 * ImageHistory feeds both the rows and BuildChartDataJson, whose JSON goes to the global JS
 * function createHfrStarsChart together with a DotNetObjectReference, so the chart can call back
 * into OnChartHover, OnChartLeave and OnChartClick, which forward to the host's callbacks.
 * _displayLimit caps the large list, the chart points and the HFR axis range together, and the two
 * overlay selections are read from user key storage once and written back on each change. The
 * first render must create the .NET reference and load saved overlays before any chart is created;
 * afterwards the chart is rebuilt after renders and on parameter changes, and Dispose tears down
 * both the inline and the fullscreen chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.DTO.Client;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Helpers;

namespace Blazor.UI.RCL.Components.Client;

/// <summary>
/// Implements IDisposable so the JS chart instances and the .NET reference handed to JS are
/// released when the component leaves the render tree.
/// </summary>
public class RecentCapturesCard : ApplicationComponentBase, IDisposable
{
    [Inject] private IClipboardService ClipboardService { get; set; }
    /// <summary>
    /// Holds the overlay choices under MetadataPrefsKey as one "Meta1|Meta2" string; see
    /// LoadMetadataPreferencesAsync and SaveMetadataPreferencesAsync.
    /// </summary>
    [Inject] private Blazor.Services.Api.Settings.Interfaces.IUserKeyStorageApiService UserKeyStorage { get; set; }
    /// <summary>
    /// Used both to probe and inject the chart script through eval and to create and destroy chart
    /// instances by canvas id.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; }

    /// <summary>
    /// The list of recent images to display
    /// </summary>
    [Parameter] public List<ImageHistoryItemDto> ImageHistory { get; set; }

    /// <summary>
    /// Time of the last image (legacy support)
    /// </summary>
    [Parameter] public DateTime? LastImageTime { get; set; }

    /// <summary>
    /// Thumbnail of the last image (legacy support)
    /// </summary>
    [Parameter] public string LastImageThumbnail { get; set; }

    /// <summary>
    /// Whether we have a last image to show
    /// </summary>
    [Parameter] public bool HasLastImage { get; set; }

    /// <summary>
    /// Index of the currently highlighted image (for synchronization with charts)
    /// </summary>
    [Parameter] public int? HighlightedImageIndex { get; set; }

    /// <summary>
    /// Observatory timezone for time display conversion
    /// </summary>
    [Parameter] public string ObservatoryTimezone { get; set; }

    /// <summary>
    /// Event when an image is clicked (to show detail popup)
    /// </summary>
    [Parameter] public EventCallback<ImageHistoryItemDto> OnImageClick { get; set; }

    /// <summary>
    /// Event when an image is hovered (to sync with chart)
    /// </summary>
    [Parameter] public EventCallback<int> OnImageHover { get; set; }

    /// <summary>
    /// Event when hover ends (to remove chart highlight)
    /// </summary>
    [Parameter] public EventCallback OnImageLeave { get; set; }

    /// <summary>
    /// Event when the last image legacy item is clicked
    /// </summary>
    [Parameter] public EventCallback OnLastImageClick { get; set; }

    /// <summary>
    /// Event when a chart point is clicked (to open detail popup)
    /// </summary>
    [Parameter] public EventCallback<int> OnChartPointClick { get; set; }

    /// <summary>
    /// Enable hover sync from chart points to list items. Historical pages may disable this.
    /// </summary>
    [Parameter] public bool EnableChartHoverListSync { get; set; } = true;

    /// <summary>
    /// Whether to use large mode with bigger thumbnails and charts
    /// </summary>
    [Parameter] public bool LargeMode { get; set; } = false;

    /// <summary>
    /// When true, list area uses internal scroll (max-height 400px).
    /// When false, the component outer div scrolls.
    /// </summary>
    [Parameter] public bool UseInternalScroll { get; set; } = false;

    /// <summary>
    /// Whether to show the image list. When false, only the chart is displayed.
    /// </summary>
    [Parameter] public bool ShowImageList { get; set; } = true;

    /// <summary>
    /// Whether to show target name in image list items
    /// </summary>
    [Parameter] public bool ShowTargetName { get; set; } = false;

    /// <summary>
    /// When true, show extra badges in addition to the cloud/library state badge.
    /// </summary>
    [Parameter] public bool ShowCalibrationAndDiskBadges { get; set; } = false;

    /// <summary>
    /// Delegate to resolve the first extra badge text for an image.
    /// </summary>
    [Parameter] public Func<ImageHistoryItemDto, string> ExtraBadgePrimaryTextSelector { get; set; } = null;

    /// <summary>
    /// Delegate to resolve the first extra badge css class for an image.
    /// </summary>
    [Parameter] public Func<ImageHistoryItemDto, string> ExtraBadgePrimaryCssSelector { get; set; } = null;

    /// <summary>
    /// Delegate to resolve the first extra badge tooltip for an image.
    /// </summary>
    [Parameter] public Func<ImageHistoryItemDto, string> ExtraBadgePrimaryTooltipSelector { get; set; } = null;

    /// <summary>
    /// Delegate to resolve the second extra badge text for an image.
    /// </summary>
    [Parameter] public Func<ImageHistoryItemDto, string> ExtraBadgeSecondaryTextSelector { get; set; } = null;

    /// <summary>
    /// Delegate to resolve the second extra badge css class for an image.
    /// </summary>
    [Parameter] public Func<ImageHistoryItemDto, string> ExtraBadgeSecondaryCssSelector { get; set; } = null;

    /// <summary>
    /// Delegate to resolve the second extra badge tooltip for an image.
    /// </summary>
    [Parameter] public Func<ImageHistoryItemDto, string> ExtraBadgeSecondaryTooltipSelector { get; set; } = null;

    /// <summary>
    /// Optional eccentricity lookup by original image index for overlay metrics.
    /// </summary>
    [Parameter] public IReadOnlyDictionary<int, double?> EccentricityByOriginalIndex { get; set; } = null;

    /// <summary>
    /// Label shown in the chart and compact metrics for the primary metric.
    /// Default keeps the night activity behavior.
    /// </summary>
    [Parameter] public string PrimaryMetricLabel { get; set; } = "HFR";

    /// <summary>
    /// Whether to show the secondary metric point and metric row.
    /// Default keeps night activity behavior.
    /// </summary>
    [Parameter] public bool ShowSecondaryMetric { get; set; } = true;

    /// <summary>
    /// Label used for secondary metric tooltips.
    /// </summary>
    [Parameter] public string SecondaryMetricLabel { get; set; } = "Stars";

    /// <summary>
    /// Previews currently being generated by the host page.
    /// </summary>
    [Parameter] public IReadOnlySet<Guid> GeneratingPreviewImageIds { get; set; } = null;

    /// <summary>
    /// A GUID in "N" format (32 hex digits, no hyphens) makes the canvas id unique per instance, so
    /// several cards on one page never share a chart target.
    /// </summary>
    private string _chartCanvasId = $"hfr_chart_{Guid.NewGuid():N}";
    /// <summary>
    /// Also the prefix for each large-list row id ("&lt;id&gt;_img_&lt;index&gt;"), and it is
    /// handed to JS as the scroll container only in LargeMode.
    /// </summary>
    private string _imageListContainerId = $"img_list_{Guid.NewGuid():N}";
    /// <summary>
    /// Shared cap for the large list, the chart payload and the HFR axis range, so all three use
    /// the same first N items; the compact list ignores it and always takes 10. LoadAllImages lifts
    /// it to int.MaxValue.
    /// </summary>
    private int _displayLimit = 100;
    /// <summary>
    /// Created on the first render and disposed in Dispose; JS uses it to call the [JSInvokable]
    /// methods. It is null until the first OnAfterRenderAsync.
    /// </summary>
    private DotNetObjectReference<RecentCapturesCard> _dotNetRef;
    /// <summary>
    /// Set only after createHfrStarsChart returned without throwing; OnParametersSetAsync rebuilds
    /// the chart only once this is true.
    /// </summary>
    private bool _chartInitialized = false;
    /// <summary>
    /// Set by Dispose so later renders or parameter updates no longer call into JS.
    /// </summary>
    private bool _isDisposed = false;
    private string _fullscreenChartCanvasId = $"hfr_chart_fullscreen_{Guid.NewGuid():N}";
    /// <summary>
    /// Adds the fullscreen overlay to the render tree and makes InitializeChartAsync also draw the
    /// chart on the fullscreen canvas.
    /// </summary>
    private bool _showFullscreenChart = false;
    /// <summary>
    /// Holds a MetadataOption.Value; "None", or any value GetMetadataValue doesn't map, produces no
    /// overlay series.
    /// </summary>
    private string _selectedMetadata1 = "None";
    private string _selectedMetadata2 = "None";
    private const string MetadataPrefsKey = "HfrChart_MetadataOverlay";
    /// <summary>
    /// Guards LoadMetadataPreferencesAsync so storage is read at most once per component instance.
    /// </summary>
    private bool _prefsLoaded = false;

    /// <summary>
    /// SVG path data shared by the copy buttons of both list layouts.
    /// </summary>
    private const string CopyIconPath = "M8 16H6a2 2 0 01-2-2V6a2 2 0 012-2h8a2 2 0 012 2v2m-6 12h8a2 2 0 002-2v-8a2 2 0 00-2-2h-8a2 2 0 00-2 2z";

    /// <summary>
    /// Every Value except "None" must match a case in GetMetadataValue, otherwise the series has no
    /// values and stays disabled; the Label is shown in the selects and sent to the chart as the
    /// series name.
    /// </summary>
    private static readonly List<MetadataOption> _metadataOptions = new()
    {
        new MetadataOption { Value = "None", Label = "None" },
        new MetadataOption { Value = "GradeScore", Label = "Grade Score" },
        new MetadataOption { Value = "GuidingRms", Label = "Guiding RMS" },
        new MetadataOption { Value = "SkyQuality", Label = "SQM" },
        new MetadataOption { Value = "Altitude", Label = "Altitude °" },
        new MetadataOption { Value = "CloudCover", Label = "Clouds %" },
        new MetadataOption { Value = "Humidity", Label = "Humidity %" },
        new MetadataOption { Value = "WindSpeed", Label = "Wind m/s" },
        new MetadataOption { Value = "Temperature", Label = "Temp °C" },
        new MetadataOption { Value = "DewPoint", Label = "Dew Point °C" },
        new MetadataOption { Value = "Pressure", Label = "Pressure hPa" },
        new MetadataOption { Value = "CameraTemp", Label = "Cam Temp" },
        new MetadataOption { Value = "Median", Label = "Median ADU" },
        new MetadataOption { Value = "FocuserPos", Label = "Focuser" },
        new MetadataOption { Value = "Eccentricity", Label = "Eccentricity" }
    };

    /// <summary>
    /// One entry of the overlay select: Value is what gets stored and matched, Label is what is
    /// displayed.
    /// </summary>
    private class MetadataOption
    {
        public string Value { get; set; } = "";
        public string Label { get; set; } = "";
    }

    /// <summary>
    /// Sequence numbers are hard-coded; each helper renderer runs inside its own region, so its
    /// numbering starting at 0 cannot clash with the numbers used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "recent-captures-card");

        // With no history list, the legacy single image counts as one item. Example: 150 items in
        // LargeMode with the limit at 100 renders "Load All (150)"; after LoadAllImages the limit
        // is int.MaxValue and the button is gone.
        var totalCount = ImageHistory?.Count ?? (HasLastImage ? 1 : 0);
        if (LargeMode && totalCount > _displayLimit)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex justify-end mb-1");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "text-[10px] px-2 py-0.5 rounded bg-blue-600 hover:bg-blue-700 text-white");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAllImages));
            builder.AddContent(7, "Load All (");
            builder.AddContent(8, totalCount);
            builder.AddContent(9, ")");
            builder.CloseElement();
            builder.CloseElement();
        }

        // "== true" also treats a null list as empty. The chart appears only when HasChartData
        // finds at least two plottable points, while the list shows even a single item.
        if (ImageHistory?.Any() == true)
        {
            // The chart is rendered before the list, so the canvas already exists when
            // OnAfterRenderAsync calls into JS.
            if (HasChartData())
            {
                builder.OpenRegion(10);
                RenderChart(builder);
                builder.CloseRegion();
            }

            if (ShowImageList)
            {
                if (LargeMode)
                {
                    builder.OpenRegion(11);
                    RenderLargeList(builder);
                    builder.CloseRegion();
                }
                else
                {
                    builder.OpenRegion(12);
                    RenderCompactList(builder);
                    builder.CloseRegion();
                }
            }
        }
        else if (HasLastImage && !string.IsNullOrEmpty(LastImageThumbnail))
        {
            // Fallback when there is no history list: one thumbnail for the legacy last image,
            // whose string is put after a JPEG base64 data-URI prefix.
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex-shrink-0 cursor-pointer");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLastImageClick.InvokeAsync()));
            builder.OpenElement(16, "img");
            builder.AddAttribute(17, "src", "data:image/jpeg;base64," + LastImageThumbnail);
            builder.AddAttribute(18, "alt", "Last capture");
            builder.AddAttribute(19, "class", "w-20 h-14 object-cover rounded border border-gray-300 dark:border-gray-600 hover:border-blue-500");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The card closes before the fullscreen overlay, so the overlay is a sibling element that
        // fills the viewport with fixed positioning.
        builder.CloseElement();

        if (_showFullscreenChart)
        {
            builder.OpenRegion(20);
            RenderFullscreenChart(builder);
            builder.CloseRegion();
        }

        // The style block is emitted on every render of every instance, after the card and any
        // overlay.
        builder.AddMarkupContent(21, ComponentStyles);
    }

    private void RenderChart(RenderTreeBuilder builder)
    {
        // LargeMode also adds the overlay selector row above the chart; in compact mode the
        // overlays can only be changed from the fullscreen view.
        var chartHeight = LargeMode ? "220px" : "164px";

        if (LargeMode)
        {
            builder.OpenRegion(0);
            RenderOverlayRow(builder, "recent-captures-overlay-row mb-1 text-[10px]");
            builder.CloseRegion();
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "recent-captures-chart-frame relative mb-2 overflow-visible");
        builder.AddAttribute(3, "style", "height: " + chartHeight + ";");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "recent-captures-chart-fullscreen-btn absolute right-2 top-2 z-10 inline-flex h-7 w-7 items-center justify-center p-0 text-slate-50 transition-opacity hover:opacity-100");
        builder.AddAttribute(7, "style", "color: #f8fafc; text-shadow: 0 1px 2px rgba(0, 0, 0, 0.95); opacity: 0.92;");
        builder.AddAttribute(8, "title", "Open chart fullscreen");
        // Opens the fullscreen view, which renders its own canvas and creates a second chart from
        // the same data.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFullscreenChart));
        builder.AddMarkupContent(10, "<i class=\"e-icons e-full-screen text-sm\" style=\"color: inherit;\"></i>");
        builder.CloseElement();
        builder.OpenElement(11, "canvas");
        // JS finds the chart by this id, so the element must be in the DOM before
        // createHfrStarsChart runs.
        builder.AddAttribute(12, "id", _chartCanvasId);
        builder.AddAttribute(13, "style", "width: 100%; height: 100%;");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Used by both the inline LargeMode chart and the fullscreen view; both pairs of selects read
    /// and write the same two fields, so they always show the same choice.
    /// </summary>
    private void RenderOverlayRow(RenderTreeBuilder builder, string rowClass)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", rowClass);
        builder.AddMarkupContent(2, "<span class=\"recent-captures-overlay-label font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Overlay</span>");

        builder.OpenRegion(3);
        // Each select sits in its own region because RenderMetadataSelect numbers its elements
        // from 0 every time it is called.
        RenderMetadataSelect(builder, _selectedMetadata1, HandleMetadata1Changed);
        builder.CloseRegion();

        builder.OpenRegion(4);
        RenderMetadataSelect(builder, _selectedMetadata2, HandleMetadata2Changed);
        builder.CloseRegion();

        builder.CloseElement();
    }

    private void RenderMetadataSelect(RenderTreeBuilder builder, string selected, Func<ChangeEventArgs, Task> onChange)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "am-native-select am-native-select--compact recent-captures-overlay-select");
        // Setting "value" on the select picks the option that matches the stored choice; a null
        // choice shows "None".
        builder.AddAttribute(2, "value", selected ?? "None");
        // The change handler stores the new value, rebuilds the chart and saves the preference
        // (OnMetadataChanged).
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        foreach (var option in _metadataOptions)
        {
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value", option.Value);
            builder.AddContent(6, option.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderLargeList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _imageListContainerId);
        // UseInternalScroll caps the list at 400px with its own scrollbar; otherwise the list
        // grows and an outer element scrolls.
        builder.AddAttribute(2, "class", " " + (UseInternalScroll ? "max-h-[400px] overflow-y-auto" : string.Empty));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "grid grid-cols-1 gap-2 xl:grid-cols-2");

        var index = 0;
        // Take keeps list order, so index here equals the item's position in ImageHistory and
        // matches originalIndex in the chart payload.
        foreach (var img in ImageHistory.Take(_displayLimit))
        {
            // Only an explicit true adds the accepted highlight.
            var acceptedClass = img.IsAccepted == true ? "accepted-capture-item" : string.Empty;

            builder.OpenElement(5, "div");
            // Row ids use the same index as the chart's originalIndex, which ties a chart point to
            // its row in the scroll container given to JS.
            builder.AddAttribute(6, "id", $"{_imageListContainerId}_img_{index}");
            builder.AddAttribute(7, "class", "recent-captures-large-item flex items-center gap-3 p-2 rounded cursor-pointer group/img transition-colors duration-150 hover:bg-gray-200 dark:hover:bg-gray-700 " + acceptedClass);
            // The lambda captures this loop's img, so each row reports its own item to the host.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnImageClick.InvokeAsync(img)));

            // Without a usable thumbnail a placeholder box is drawn: a spinner with "Generating"
            // while the id is in GeneratingPreviewImageIds, otherwise an image icon.
            if (ImageDisplayHelpers.HasDisplayableThumbnail(img.ThumbnailBase64, img.MicroThumbnailBase64))
            {
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "src", "data:image/jpeg;base64," + ImageDisplayHelpers.GetPreferredThumbnail(img.ThumbnailBase64, img.MicroThumbnailBase64, true));
                builder.AddAttribute(11, "alt", img.FileName);
                builder.AddAttribute(12, "class", "w-20 h-14 object-cover rounded border border-gray-300 dark:border-gray-600 group-hover/img:border-blue-500 flex-shrink-0");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "w-20 h-14 bg-slate-700/70 rounded border border-slate-500/60 flex items-center justify-center flex-shrink-0");
                if (IsPreviewGenerating(img))
                {
                    builder.AddMarkupContent(15, "<div class=\"flex flex-col items-center gap-1 text-[10px] font-semibold text-slate-200\"><span class=\"h-4 w-4 animate-spin rounded-full border-2 border-slate-400 border-t-transparent\"></span> <span>Generating</span></div>");
                }
                else
                {
                    builder.AddMarkupContent(16, "<i class=\"e-icons e-image text-xs text-slate-300\"></i>");
                }
                builder.CloseElement();
            }

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex-1 min-w-0");

            // The target line appears only when enabled and the item has a target; the panel
            // number is appended, e.g. "Target (P2)".
            if (ShowTargetName && !string.IsNullOrEmpty(img.TargetName))
            {
                var targetName = GetTargetDisplayName(img);
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "text-[11px] font-medium text-gray-800 dark:text-gray-200 truncate");
                builder.AddAttribute(21, "title", targetName);
                builder.AddContent(22, targetName);
                builder.CloseElement();
            }

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "flex items-center gap-1.5 text-[11px] flex-wrap");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "text-gray-500");
            // "g" is the culture's short date plus short time, after converting to the observatory
            // timezone.
            builder.AddContent(27, ToObservatoryTime(img.CapturedAt).ToString("g"));
            builder.CloseElement();

            // The storage badge appears only when at least one of cloud or library is set; its
            // label, tooltip and colour all come from the same flag pair.
            if (img.IsCloudAvailable || img.IsInImageLibrary)
            {
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", GetStorageStatusBadgeClass(img, false));
                builder.AddAttribute(30, "title", GetStorageStatusTooltip(img));
                builder.AddContent(31, GetStorageStatusLabel(img, false));
                builder.CloseElement();
            }

            // An extra badge needs both the flag and non-blank text from the host's selector; the
            // text selector is called twice per badge, once to test and once to display.
            if (ShowCalibrationAndDiskBadges && !string.IsNullOrWhiteSpace(GetExtraBadgePrimaryText(img)))
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", GetExtraBadgePrimaryCssClass(img));
                builder.AddAttribute(34, "title", GetExtraBadgePrimaryTooltip(img));
                builder.AddContent(35, GetExtraBadgePrimaryText(img));
                builder.CloseElement();
            }

            if (ShowCalibrationAndDiskBadges && !string.IsNullOrWhiteSpace(GetExtraBadgeSecondaryText(img)))
            {
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", GetExtraBadgeSecondaryCssClass(img));
                builder.AddAttribute(38, "title", GetExtraBadgeSecondaryTooltip(img));
                builder.AddContent(39, GetExtraBadgeSecondaryText(img));
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(img.Filter))
            {
                builder.OpenElement(40, "span");
                // Filter colours come from ImageDisplayHelpers; the compact list uses one fixed
                // amber style instead.
                builder.AddAttribute(41, "class", "px-1.5 py-0.5 text-[10px] font-bold rounded " + GetFilterBadgeClass(img.Filter));
                builder.AddContent(42, img.Filter);
                builder.CloseElement();
            }

            if (img.ExposureTime.HasValue)
            {
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "text-gray-400");
                builder.AddContent(45, img.ExposureTime.Value);
                builder.AddContent(46, "s");
                builder.CloseElement();
            }

            if (img.Gain.HasValue)
            {
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "text-gray-400");
                builder.AddContent(49, "G");
                builder.AddContent(50, img.Gain);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "flex items-center gap-2 text-[11px] mt-0.5");

            if (img.GradeScore.HasValue)
            {
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", GetGradeTextClass(img.GradeBand) + " font-semibold");
                // Shown as "<band> <score>", with "-" standing in for a missing band, and coloured
                // by GetGradeTextClass.
                builder.AddContent(55, $"{img.GradeBand ?? "-"} {img.GradeScore.Value}");
                builder.CloseElement();
            }

            if (img.HFR.HasValue)
            {
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "text-green-600 dark:text-green-400 font-medium");
                builder.AddContent(58, PrimaryMetricLabel);
                builder.AddContent(59, " ");
                // The HFR value is printed under whatever label the host passes as
                // PrimaryMetricLabel, with two decimals.
                builder.AddContent(60, img.HFR.Value.ToString("F2"));
                builder.CloseElement();
            }

            // Star counts are hidden when the host turns off the secondary metric, matching the
            // chart.
            if (ShowSecondaryMetric && img.DetectedStars.HasValue)
            {
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "text-blue-600 dark:text-blue-400");
                builder.AddMarkupContent(63, "★");
                builder.AddContent(64, img.DetectedStars);
                builder.CloseElement();
            }

            if (img.CameraTemp.HasValue)
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "text-cyan-600 dark:text-cyan-400");
                builder.AddContent(67, img.CameraTemp.Value.ToString("F0"));
                builder.AddMarkupContent(68, "°C");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Coordinates need both RA and Dec; RA gets 4 decimals with an "h" suffix and Dec 2
            // decimals. Altitude sits inside this block, so it is hidden when coordinates are
            // missing.
            if (img.RightAscension.HasValue && img.Declination.HasValue)
            {
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "flex items-center gap-2 text-[10px] mt-0.5 text-gray-500 dark:text-gray-400");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "font-mono");
                builder.AddContent(73, "RA ");
                builder.AddContent(74, img.RightAscension.Value.ToString("F4"));
                builder.AddContent(75, "h Dec ");
                builder.AddContent(76, img.Declination.Value.ToString("F2"));
                builder.AddMarkupContent(77, "°");
                builder.CloseElement();

                if (img.Altitude.HasValue)
                {
                    builder.OpenElement(78, "span");
                    builder.AddAttribute(79, "class", "text-amber-600 dark:text-amber-400");
                    builder.AddContent(80, "Alt ");
                    builder.AddContent(81, img.Altitude.Value.ToString("F1"));
                    builder.AddMarkupContent(82, "°");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "class", "recent-captures-copy-btn opacity-0 group-hover/img:opacity-100 p-1 text-gray-400 hover:text-blue-500 transition-opacity");
            builder.AddAttribute(85, "title", "Copy filename");
            // Stops the click from bubbling to the row, so copying a filename does not also open
            // the detail popup.
            builder.AddEventStopPropagationAttribute(86, "onclick", true);
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyFilename(img.FileName)));
            builder.AddMarkupContent(88, $"<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"{CopyIconPath}\"></path></svg>");
            builder.CloseElement();

            builder.CloseElement();
            // Incremented once per rendered row, so indices stay in step with the Take order used
            // by the chart.
            index++;
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Always shows at most the first 10 items regardless of _displayLimit, so the chart can plot
    /// more points than the list shows.
    /// </summary>
    private void RenderCompactList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With UseInternalScroll the list caps at 320px with its own scrollbar.
        builder.AddAttribute(1, "class", "recent-captures-compact-list space-y-1 " + (UseInternalScroll ? "max-h-[320px] overflow-y-auto pr-1" : string.Empty));

        foreach (var img in ImageHistory.Take(10))
        {
            // Uses the border and inset-shadow highlight variant rather than the background tint
            // used in the large list.
            var acceptedClass = img.IsAccepted == true ? "accepted-capture-item-dark" : string.Empty;

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "recent-captures-compact-item relative flex items-center gap-2 p-1.5 rounded-md cursor-pointer group/img transition-colors duration-150 " + acceptedClass);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnImageClick.InvokeAsync(img)));

            if (ImageDisplayHelpers.HasDisplayableThumbnail(img.ThumbnailBase64, img.MicroThumbnailBase64))
            {
                builder.OpenElement(5, "img");
                builder.AddAttribute(6, "src", "data:image/jpeg;base64," + ImageDisplayHelpers.GetPreferredThumbnail(img.ThumbnailBase64, img.MicroThumbnailBase64, true));
                builder.AddAttribute(7, "alt", img.FileName);
                builder.AddAttribute(8, "class", "w-16 h-11 object-cover rounded border border-slate-500/60 group-hover/img:border-blue-400 flex-shrink-0");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "w-16 h-11 bg-slate-700/70 rounded border border-slate-500/60 flex items-center justify-center flex-shrink-0");
                if (IsPreviewGenerating(img))
                {
                    builder.AddMarkupContent(11, "<span class=\"h-4 w-4 animate-spin rounded-full border-2 border-slate-400 border-t-transparent\" title=\"Generating preview\"></span>");
                }
                else
                {
                    builder.AddMarkupContent(12, "<i class=\"e-icons e-image text-xs text-slate-300\"></i>");
                }
                builder.CloseElement();
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "recent-captures-compact-content flex-1 min-w-0 leading-tight");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "recent-captures-compact-topline flex items-center gap-2 text-[10px] flex-wrap");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "font-mono text-slate-300");
            // Compact rows use a fixed "MM-dd HH:mm" format instead of the culture's short date
            // and time.
            builder.AddContent(19, ToObservatoryTime(img.CapturedAt).ToString("MM-dd HH:mm"));
            builder.CloseElement();

            if (img.IsCloudAvailable || img.IsInImageLibrary)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", GetStorageStatusBadgeClass(img, true));
                builder.AddAttribute(22, "title", GetStorageStatusTooltip(img));
                builder.AddContent(23, GetStorageStatusLabel(img, true));
                builder.CloseElement();
            }

            if (ShowCalibrationAndDiskBadges && !string.IsNullOrWhiteSpace(GetExtraBadgePrimaryText(img)))
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", GetExtraBadgePrimaryCssClass(img));
                builder.AddAttribute(26, "title", GetExtraBadgePrimaryTooltip(img));
                // Badge text is shortened for compact rows (e.g. "Calibrated" becomes "Cal"); the
                // tooltip keeps the full wording.
                builder.AddContent(27, GetCompactExtraBadgeText(GetExtraBadgePrimaryText(img)));
                builder.CloseElement();
            }

            if (ShowCalibrationAndDiskBadges && !string.IsNullOrWhiteSpace(GetExtraBadgeSecondaryText(img)))
            {
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", GetExtraBadgeSecondaryCssClass(img));
                builder.AddAttribute(30, "title", GetExtraBadgeSecondaryTooltip(img));
                builder.AddContent(31, GetCompactExtraBadgeText(GetExtraBadgeSecondaryText(img)));
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(img.Filter))
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "px-1.5 py-0.5 rounded bg-amber-700/80 text-amber-100 font-semibold uppercase");
                builder.AddContent(34, img.Filter);
                builder.CloseElement();
            }

            if (img.ExposureTime.HasValue)
            {
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "text-slate-300 font-semibold");
                builder.AddContent(37, img.ExposureTime.Value);
                builder.AddContent(38, "s");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "recent-captures-compact-metrics mt-0.5 text-[11px]");

            if (img.GradeScore.HasValue)
            {
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "recent-captures-compact-metric " + GetGradeTextClass(img.GradeBand) + " font-semibold");
                builder.AddContent(43, $"{img.GradeBand ?? "-"} {img.GradeScore.Value}");
                builder.CloseElement();
            }

            if (img.HFR.HasValue)
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "recent-captures-compact-metric text-emerald-400 font-semibold");
                builder.AddContent(46, PrimaryMetricLabel);
                builder.AddContent(47, ": ");
                builder.AddContent(48, img.HFR.Value.ToString("F2"));
                builder.CloseElement();
            }

            if (ShowSecondaryMetric && img.DetectedStars.HasValue)
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "recent-captures-compact-metric flex items-center gap-0.5 text-blue-300 font-semibold");
                builder.OpenElement(51, "span");
                builder.AddMarkupContent(52, "★");
                builder.AddContent(53, img.DetectedStars);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (img.Median.HasValue)
            {
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "recent-captures-compact-metric text-violet-300 font-semibold");
                builder.AddContent(56, "Med: ");
                // Math.Round with no mode rounds half to even, so a median of 1234.5 shows as 1234
                // and 1235.5 as 1236.
                builder.AddContent(57, Math.Round(img.Median.Value));
                builder.CloseElement();
            }
            builder.CloseElement();

            // In compact rows the target name comes last, below the metrics, unlike the large
            // layout where it comes first.
            if (ShowTargetName && !string.IsNullOrEmpty(img.TargetName))
            {
                var targetName = GetTargetDisplayName(img);
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "text-[10px] text-slate-300 truncate mt-0.5");
                builder.AddAttribute(60, "title", targetName);
                builder.AddContent(61, targetName);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "recent-captures-copy-btn recent-captures-copy-btn--compact opacity-0 group-hover/img:opacity-100 p-1 text-slate-400 hover:text-blue-300 transition-opacity");
            builder.AddAttribute(64, "title", "Copy filename");
            // Stops the click from reaching the row, so only the filename is copied.
            builder.AddEventStopPropagationAttribute(65, "onclick", true);
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyFilename(img.FileName)));
            builder.AddMarkupContent(67, $"<svg class=\"w-3.5 h-3.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"{CopyIconPath}\"></path></svg>");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFullscreenChart(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-[1200] flex items-start justify-center bg-black/80 p-3 pb-[max(0.75rem,env(safe-area-inset-bottom))] pt-[max(0.75rem,env(safe-area-inset-top))] sm:p-6");
        // A click on the dimmed backdrop closes the fullscreen view.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFullscreenChart));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "am-modal-shell mx-auto flex w-full max-w-6xl flex-col overflow-hidden");
        builder.AddAttribute(5, "style", "height: min(72vh, 620px);");
        // Stops clicks inside the dialog from bubbling to the backdrop, so using the selects or
        // the chart doesn't close it.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "am-modal-shell__header");
        builder.AddMarkupContent(9, "<div class=\"min-w-0\"><h3 class=\"am-modal-shell__title truncate\">Captured images chart</h3> <p class=\"am-modal-shell__subtitle\">Fullscreen capture quality chart</p></div>");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "am-action-btn am-action-btn--icon");
        builder.AddAttribute(13, "title", "Close fullscreen chart");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFullscreenChart));
        builder.AddMarkupContent(15, "<i class=\"e-icons e-close text-xs\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "am-modal-shell__body flex min-h-0 flex-1 flex-col sm:p-4");

        builder.OpenRegion(18);
        // The fullscreen view always offers the overlay selectors, even when the card itself is in
        // compact mode.
        RenderOverlayRow(builder, "recent-captures-overlay-row mb-3 text-[10px]");
        builder.CloseRegion();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "min-h-0 flex-1 overflow-hidden rounded-xl border border-slate-800/80 bg-black p-2");
        builder.OpenElement(21, "canvas");
        // A separate canvas id gives a second, independent chart instance that can be destroyed
        // alone when the view closes.
        builder.AddAttribute(22, "id", _fullscreenChartCanvasId);
        builder.AddAttribute(23, "class", "h-full w-full");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private static string GetTargetDisplayName(ImageHistoryItemDto img)
    {
        // Adds the panel number when there is one, e.g. "Target (P2)"; otherwise it returns the
        // target name unchanged.
        return img.PanelNumber.HasValue ? $"{img.TargetName} (P{img.PanelNumber})" : img.TargetName;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The reference and the saved overlays must exist before the first chart is built, so the
        // first chart already includes the stored overlay series.
        if (firstRender)
        {
            _dotNetRef = DotNetObjectReference.Create(this);
            await LoadMetadataPreferencesAsync();
        }
        
        // Initialize chart when we have data
        if (HasChartData() && !_isDisposed)
        {
            // Runs after every render that has at least two plottable points, so the chart is
            // rebuilt whenever the canvas may have been re-rendered.
            await InitializeChartAsync();
        }
    }

    /// <summary>
    /// Runs before the render that follows a parameter change; it rebuilds only after a first
    /// successful build, because before that the canvas and the .NET reference may not exist yet.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Re-render chart when data changes
        if (_chartInitialized && ImageHistory?.Any() == true && !_isDisposed)
        {
            await InitializeChartAsync();
        }
    }

    private async Task InitializeChartAsync()
    {
        try
        {
            // First ensure the JS module is loaded
            await EnsureHfrChartModuleLoaded();
            
            // Then create the chart
            var chartData = BuildChartDataJson();
            // Only the large list has a container with row ids, so compact mode and the fullscreen
            // chart get no scroll container.
            var scrollContainerId = LargeMode ? _imageListContainerId : null;
            await JSRuntime.InvokeVoidAsync("createHfrStarsChart", _chartCanvasId, chartData, _dotNetRef, scrollContainerId, EnableChartHoverListSync);
            if (_showFullscreenChart)
            {
                // The fullscreen chart gets the same payload and hover-sync setting but no scroll
                // container.
                await JSRuntime.InvokeVoidAsync("createHfrStarsChart", _fullscreenChartCanvasId, chartData, _dotNetRef, null, EnableChartHoverListSync);
            }
            // Reached only when both JS calls succeed; on any exception the flag keeps its old
            // value and the error is swallowed.
            _chartInitialized = true;
        }
        catch
        {
            // Ignore errors during chart initialization
        }
    }

    private string BuildChartDataJson()
    {
        // "{}" also covers the case with no plottable points.
        if (ImageHistory == null) return "{}";
        
        // Take the last N images (oldest first for chart) but keep original index for navigation
        var images = ImageHistory.Take(_displayLimit).ToList();
        // Indices are attached before filtering and sorting, so each point keeps its position in
        // ImageHistory. Example: A(HFR), B(no HFR, no stars), C(HFR) gives points with
        // originalIndex 0 and 2; the points are then sorted by capture time, oldest first.
        var chartImages = images
            .Select((img, idx) => new { Image = img, OriginalIndex = idx })
            .Where(x => x.Image.HFR.HasValue || (ShowSecondaryMetric && x.Image.DetectedStars.HasValue))
            .OrderBy(x => x.Image.CapturedAt)
            .ToList();

        if (!chartImages.Any()) return "{}";

        // Track previous day to detect session changes
        DateTime? prevDay = null;
        var labels = new List<object>();
        
        foreach (var x in chartImages)
        {
            var time = ToObservatoryTime(x.Image.CapturedAt);
            var currentDay = time.Date;
            // The first point and every point whose observatory-local date differs from the
            // previous one are flagged; a 23:50 capture followed by one at 00:10 flags the 00:10
            // point.
            bool isNewSession = prevDay == null || currentDay != prevDay.Value;
            prevDay = currentDay;
            
            // The anonymous property names are the JSON keys the chart script reads. hfr falls
            // back to 0.0 for star-only points, and stars is null when the secondary metric is
            // off.
            labels.Add(new
            {
                timeStr = time.ToString("t"),    // Short time on X axis
                timeFull = time.ToString("g"),   // Full date+time for tooltip title
                isNewSession = isNewSession,      // Flag for custom mark line
                tooltip = $"{time:g} - {x.Image.Filter ?? ""}", // y will be set client-side (chart-aware)
                hfr = x.Image.HFR ?? 0.0,
                stars = ShowSecondaryMetric ? (x.Image.DetectedStars ?? 0) : (int?)null,
                meta1 = GetMetadataValue(x.Image, _selectedMetadata1, x.OriginalIndex),
                meta2 = GetMetadataValue(x.Image, _selectedMetadata2, x.OriginalIndex),
                originalIndex = x.OriginalIndex, // Original index in ImageHistory for navigation
                filter = x.Image.Filter,
                exposureTime = x.Image.ExposureTime,
                gain = x.Image.Gain,
                cameraTemp = x.Image.CameraTemp
            });
        }

        // An overlay counts as enabled only if one is chosen and at least one plotted point has a
        // value for it; otherwise its name is sent as null.
        var hasMeta1 = !string.IsNullOrEmpty(_selectedMetadata1) && _selectedMetadata1 != "None" && chartImages.Any(x => GetMetadataValue(x.Image, _selectedMetadata1, x.OriginalIndex) != null);
        var hasMeta2 = !string.IsNullOrEmpty(_selectedMetadata2) && _selectedMetadata2 != "None" && chartImages.Any(x => GetMetadataValue(x.Image, _selectedMetadata2, x.OriginalIndex) != null);
        // The axis range is taken from the same first _displayLimit items, so every plotted HFR
        // value falls inside it.
        var (hfrMin, hfrMax) = GetHfrAxisRange();

        return System.Text.Json.JsonSerializer.Serialize(new { 
            labels = labels, 
            hfrAxisMin = hfrMin,
            hfrAxisMax = hfrMax,
            primaryMetricLabel = PrimaryMetricLabel,
            showSecondaryMetric = ShowSecondaryMetric && chartImages.Any(x => x.Image.DetectedStars.HasValue),
            secondaryMetricLabel = SecondaryMetricLabel,
            meta1Enabled = hasMeta1,
            meta1Name = hasMeta1 ? GetMetadataLabel(_selectedMetadata1) : null,
            meta2Enabled = hasMeta2,
            meta2Name = hasMeta2 ? GetMetadataLabel(_selectedMetadata2) : null
        });
    }

    /// <summary>
    /// Called from JavaScript when a chart point is hovered
    /// </summary>
    [JSInvokable]
    public void OnChartHover(int originalIndex)
    {
        // The host callback's task is not awaited, so the call from JS returns as soon as the
        // callback has started.
        OnImageHover.InvokeAsync(originalIndex);
    }

    /// <summary>
    /// Called from JavaScript when mouse leaves chart
    /// </summary>
    [JSInvokable]
    public void OnChartLeave()
    {
        // Lets the host clear its highlight when the pointer leaves the chart; the host's task is
        // not awaited.
        OnImageLeave.InvokeAsync();
    }

    /// <summary>
    /// Called from JavaScript when a chart point is clicked
    /// </summary>
    [JSInvokable]
    public void OnChartClick(int originalIndex)
    {
        // Passes the point's original ImageHistory index so the host can open that item's detail
        // popup; the host's task is not awaited.
        OnChartPointClick.InvokeAsync(originalIndex);
    }

    private async Task EnsureHfrChartModuleLoaded()
    {
        try
        {
            // Checks for the global function first, so the script is injected only if no earlier
            // load has defined it.
            var isLoaded = await JSRuntime.InvokeAsync<bool>("eval", "typeof window.createHfrStarsChart === 'function'");
            if (isLoaded) return;

            // Load the module dynamically
            await JSRuntime.InvokeVoidAsync("eval", @"
                (function() {
                    return new Promise((resolve, reject) => {
                        const script = document.createElement('script');
                        script.src = '_content/Blazor.UI.RCL/js/hfr-chart.js?' + Date.now();
                        script.onload = resolve;
                        script.onerror = reject;
                        document.head.appendChild(script);
                    });
                })()
            ");
            
            // Wait a bit for the module to initialize
            for (int i = 0; i < 20; i++)
            {
                // Polls up to 20 times at 100 ms (about 2 seconds) and then returns silently; if
                // the function never appears, the following createHfrStarsChart call throws and
                // InitializeChartAsync swallows it.
                await Task.Delay(100);
                isLoaded = await JSRuntime.InvokeAsync<bool>("eval", "typeof window.createHfrStarsChart === 'function'");
                if (isLoaded) return;
            }
        }
        catch
        {
            // Ignore loading errors
        }
    }

    /// <summary>
    /// Load all images beyond the display limit
    /// </summary>
    private void LoadAllImages()
    {
        // int.MaxValue makes every Take return all items, so the large list, the chart points and
        // the axis range grow together; the chart is rebuilt after the next render.
        _displayLimit = int.MaxValue;
        StateHasChanged();
    }

    /// <summary>
    /// Convert a UTC DateTime to observatory local time
    /// </summary>
    private DateTime ToObservatoryTime(DateTime inputTime)
    {
        // Every displayed time and the chart's session breaks go through this conversion, so
        // changing ObservatoryTimezone moves day boundaries as well as labels.
        return Shared.Services.Helper.TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }

    private string GetTimeAgo(DateTime time)
    {
        var diff = DateTime.UtcNow - time;
        if (diff.TotalSeconds < 60) 
            return $"{(int)diff.TotalSeconds}s ago";
        if (diff.TotalMinutes < 60) 
            return $"{(int)diff.TotalMinutes}m ago";
        if (diff.TotalHours < 24) 
            return $"{(int)diff.TotalHours}h ago";
        return $"{(int)diff.TotalDays}d ago";
    }

    private string GetFilterBadgeClass(string filter)
    {
        return ImageDisplayHelpers.GetFilterBadgeClass(filter);
    }

    /// <summary>
    /// Example: HFR values from 1.83 to 2.41 give min = floor(16.3)/10 = 1.6 and max =
    /// ceil(26.1)/10 = 2.7. The lower bound is never below 0, and with no HFR values the range is
    /// (0, 4).
    /// </summary>
    private (double Min, double Max) GetHfrAxisRange()
    {
        if (ImageHistory == null || !ImageHistory.Any(i => i.HFR.HasValue))
            return (0, 4);

        var values = ImageHistory
            .Take(_displayLimit)
            .Where(i => i.HFR.HasValue)
            .Select(i => i.HFR.Value)
            .ToList();

        // The first check looks at the whole list, so this second check covers lists whose HFR
        // values all lie beyond the display limit.
        if (!values.Any())
            return (0, 4);

        var minRaw = values.Min();
        var maxRaw = values.Max();

        // Aggressive zoom: small fixed headroom and 0.4 HFR minimum window
        // to remove vertical dead space and make small HFR changes clearly visible.
        double min = Math.Max(0, Math.Floor((minRaw - 0.2) * 10.0) / 10.0);
        double max = Math.Ceiling((maxRaw + 0.2) * 10.0) / 10.0;
        // Floor and ceiling already add about 0.2 on each side, so this branch is reached only
        // when clamping at zero cut the lower bound, which takes very small HFR values.
        if (max - min < 0.4)
        {
            var center = (minRaw + maxRaw) / 2.0;
            min = Math.Max(0, Math.Round((center - 0.2) * 10.0) / 10.0);
            max = Math.Round((center + 0.2) * 10.0) / 10.0;
        }

        return (min, max);
    }

    private bool HasChartData()
    {
        // A null list gives a null count, which compares as false. Counts over the whole list, not
        // just the first _displayLimit items.
        return ImageHistory?.Count(i => i.HFR.HasValue || (ShowSecondaryMetric && i.DetectedStars.HasValue)) >= 2;
    }

    private async Task HandleMetadata1Changed(ChangeEventArgs args)
    {
        // A null value from the select falls back to "None", which disables this overlay.
        _selectedMetadata1 = args.Value?.ToString() ?? "None";
        await OnMetadataChanged();
    }

    private async Task HandleMetadata2Changed(ChangeEventArgs args)
    {
        _selectedMetadata2 = args.Value?.ToString() ?? "None";
        await OnMetadataChanged();
    }

    private async Task OnMetadataChanged()
    {
        // The order is: re-render the selects, rebuild the chart with the new overlay series, then
        // persist, so the chart update doesn't wait on storage.
        StateHasChanged();
        await InitializeChartAsync();
        await SaveMetadataPreferencesAsync();
    }

    private async Task LoadMetadataPreferencesAsync()
    {
        if (_prefsLoaded) return;
        // The flag is set before the first await, so a second call during the read returns right
        // away instead of reading again.
        _prefsLoaded = true;

        try
        {
            var value = await UserKeyStorage.GetByKeyAsync(MetadataPrefsKey);
            if (value != null && !string.IsNullOrEmpty(value.Value))
            {
                // Format: "Meta1|Meta2"
                var parts = value.Value.Split('|');
                // Empty parts keep the "None" defaults; stored values are not checked against the
                // options, and an unknown value simply yields no series.
                if (parts.Length >= 1 && !string.IsNullOrEmpty(parts[0])) _selectedMetadata1 = parts[0];
                if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[1])) _selectedMetadata2 = parts[1];
            }
        }
        catch { }
    }

    private async Task SaveMetadataPreferencesAsync()
    {
        try
        {
            // Stored as "Meta1|Meta2", e.g. "Altitude|None", the same format the loader splits.
            var value = $"{_selectedMetadata1 ?? "None"}|{_selectedMetadata2 ?? "None"}";
            // The lookup decides between updating the existing entry and adding a new one; any
            // storage error is swallowed and the choice lasts only for this instance.
            var existing = await UserKeyStorage.GetByKeyAsync(MetadataPrefsKey);
            if (existing != null)
            {
                await UserKeyStorage.UpdateByKeyAsync(MetadataPrefsKey, value);
            }
            else
            {
                var dto = new Shared.Model.DTO.Settings.UserKeyStorageDTO
                {
                    Key = MetadataPrefsKey,
                    Value = value
                };
                await UserKeyStorage.AddAsync(dto);
            }
        }
        catch { }
    }

    private string GetMetadataLabel(string value)
    {
        var opt = _metadataOptions.FirstOrDefault(m => m.Value == value);
        // Falls back to the raw value when it is not in the option list, and to "" when it is
        // null.
        return opt?.Label ?? value ?? "";
    }

    private double? GetMetadataValue(ImageHistoryItemDto img, string field, int originalIndex)
    {
        // Each key matches a MetadataOption.Value; anything else, including "None", gives null, so
        // the series is left out.
        return field switch
        {
            "GradeScore" => img.GradeScore,
            "GuidingRms" => img.GuidingRmsTotal,
            "SkyQuality" => img.WeatherSkyQuality,
            "Altitude" => img.Altitude,
            "CloudCover" => img.WeatherCloudCover,
            "Humidity" => img.WeatherHumidity,
            "WindSpeed" => img.WeatherWindSpeed,
            "Temperature" => img.WeatherTemperature,
            "DewPoint" => img.WeatherDewPoint,
            "Pressure" => img.WeatherPressure,
            "CameraTemp" => img.CameraTemp,
            "Median" => img.Median,
            "FocuserPos" => img.FocuserPosition,
            "Eccentricity" => GetMetadataEccentricity(img, originalIndex),
            _ => null
        };
    }

    private double? GetMetadataEccentricity(ImageHistoryItemDto img, int originalIndex)
    {
        // A non-null host value for this index takes precedence; a missing or null entry falls
        // back to the value read from the item itself.
        if (EccentricityByOriginalIndex?.TryGetValue(originalIndex, out var overlayValue) == true && overlayValue.HasValue)
        {
            return overlayValue.Value;
        }

        return ImageHistoryItemCompat.GetOptionalEccentricity(img);
    }

    private static string GetStorageStatusLabel(ImageHistoryItemDto img, bool compact)
    {
        // Example: an item in both cloud and library shows "C&L" compact or "Cloud&Library" large;
        // neither gives "", but callers render the badge only when at least one flag is set.
        if (img.IsCloudAvailable && img.IsInImageLibrary)
            return compact ? "C&L" : "Cloud&Library";
        if (img.IsCloudAvailable)
            return "Cloud";
        if (img.IsInImageLibrary)
            return compact ? "Lib" : "Library";
        return string.Empty;
    }

    private static string GetStorageStatusTooltip(ImageHistoryItemDto img)
    {
        if (img.IsCloudAvailable && img.IsInImageLibrary)
            return "Original available in AstroManager Cloud and assigned into the AstroManager image library";
        if (img.IsCloudAvailable)
            return "Original available in AstroManager Cloud";
        if (img.IsInImageLibrary)
            return "Assigned into the AstroManager image library";
        return string.Empty;
    }

    private static string GetStorageStatusBadgeClass(ImageHistoryItemDto img, bool compact)
    {
        // The modifier class added below picks the colour and uses the same flag order as the
        // label and the tooltip.
        var baseClass = compact
            ? "recent-captures-state-badge recent-captures-state-badge--compact"
            : "recent-captures-state-badge";

        if (img.IsCloudAvailable && img.IsInImageLibrary)
            return baseClass + " recent-captures-state-badge--mixed";
        if (img.IsCloudAvailable)
            return baseClass + " recent-captures-state-badge--cloud";
        if (img.IsInImageLibrary)
            return baseClass + " recent-captures-state-badge--library";

        return baseClass;
    }

    private string GetExtraBadgePrimaryText(ImageHistoryItemDto img)
    {
        // Returns null when the host gave no selector, which hides the badge since rows check for
        // blank text.
        return ExtraBadgePrimaryTextSelector?.Invoke(img);
    }

    private string GetExtraBadgePrimaryCssClass(ImageHistoryItemDto img)
    {
        // When the host gives no CSS selector, or it returns null, the badge falls back to the
        // compact library badge style.
        return ExtraBadgePrimaryCssSelector?.Invoke(img) ??
               "recent-captures-state-badge recent-captures-state-badge--compact recent-captures-state-badge--library";
    }

    private string GetExtraBadgePrimaryTooltip(ImageHistoryItemDto img)
    {
        return ExtraBadgePrimaryTooltipSelector?.Invoke(img);
    }

    private string GetExtraBadgeSecondaryText(ImageHistoryItemDto img)
    {
        return ExtraBadgeSecondaryTextSelector?.Invoke(img);
    }

    private string GetExtraBadgeSecondaryCssClass(ImageHistoryItemDto img)
    {
        return ExtraBadgeSecondaryCssSelector?.Invoke(img) ??
               "recent-captures-state-badge recent-captures-state-badge--compact recent-captures-state-badge--library";
    }

    private string GetExtraBadgeSecondaryTooltip(ImageHistoryItemDto img)
    {
        return ExtraBadgeSecondaryTooltipSelector?.Invoke(img);
    }

    private bool IsPreviewGenerating(ImageHistoryItemDto img)
    {
        // A null set means nothing is generating, so the placeholder shows the plain image icon.
        return GeneratingPreviewImageIds?.Contains(img.Id) == true;
    }

    private static string GetCompactExtraBadgeText(string text)
    {
        // Exact, case-sensitive matches are shortened; any other text passes through unchanged,
        // and null becomes "".
        return text switch
        {
            "Calibrated" => "Cal",
            "Uncalibrated" => "Raw",
            "On disk" => "Disk",
            "Missing" => "Miss",
            _ => text ?? string.Empty
        };
    }

    private string GetGradeTextClass(string gradeBand)
    {
        // Input is trimmed and upper-cased first, so " b" maps to the same class as "B"; unknown
        // or missing bands get neutral slate text.
        return (gradeBand ?? string.Empty).Trim().ToUpperInvariant() switch
        {
            "A" => "text-green-600 dark:text-green-300",
            "B" => "text-emerald-600 dark:text-emerald-300",
            "C" => "text-yellow-600 dark:text-yellow-300",
            "D" => "text-orange-600 dark:text-orange-300",
            "E" => "text-red-600 dark:text-red-300",
            _ => "text-slate-300"
        };
    }

    private async Task CopyFilename(string filename)
    {
        // Items without a filename copy nothing; clipboard errors are swallowed, so a failed copy
        // is silent.
        if (string.IsNullOrEmpty(filename)) return;
        
        try
        {
            await ClipboardService.SetTextAsync(filename);
        }
        catch
        {
            // Clipboard write not available (e.g., non-secure context)
        }
    }

    private async Task OpenFullscreenChart()
    {
        // The flag is set and a render requested first, so the fullscreen canvas is in the tree
        // when InitializeChartAsync also targets its id.
        _showFullscreenChart = true;
        await InvokeAsync(StateHasChanged);
        // Yields before creating the charts, giving the requested render a chance to place the
        // fullscreen canvas in the DOM.
        await Task.Yield();
        await InitializeChartAsync();
    }

    private async Task CloseFullscreenChart()
    {
        // The flag drops the overlay from the next render, and the JS instance for the fullscreen
        // canvas is destroyed; a failed destroy is ignored.
        _showFullscreenChart = false;
        try
        {
            await JSRuntime.InvokeVoidAsync("destroyHfrStarsChart", _fullscreenChartCanvasId);
        }
        catch
        {
            // Ignore fullscreen chart destroy errors
        }
    }

    public void Dispose()
    {
        // Set first, so any chart initialization still on its way skips further JS calls.
        _isDisposed = true;
        _dotNetRef?.Dispose();
        try
        {
            // Destroy the chart instance on component dispose
            JSRuntime.InvokeVoidAsync("destroyHfrStarsChart", _chartCanvasId);
            JSRuntime.InvokeVoidAsync("destroyHfrStarsChart", _fullscreenChartCanvasId);
        }
        catch
        {
            // Ignore disposal errors
        }
    }

    /// <summary>
    /// Component-scoped CSS: state badge colours for cloud, library and mixed, the accepted
    /// highlights, and breakpoints at 639px, 430px and 390px. Below 639px the copy buttons are
    /// always visible, and below 430px compact metrics switch to a two-column grid, then to one
    /// column below 390px.
    /// </summary>
    private const string ComponentStyles = @"<style>
    .recent-captures-card {
        padding: 0;
        background: transparent;
        border: 0;
        box-shadow: none;
    }

    .recent-captures-chart-frame {
        border: 0;
        border-radius: 0;
        background: transparent;
        width: 100%;
    }

    .recent-captures-chart-fullscreen-btn {
        backdrop-filter: blur(10px);
        background: rgba(15, 23, 42, 0.38);
        border-radius: 9999px;
    }

    .recent-captures-overlay-row {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: 0.5rem;
    }

    .recent-captures-overlay-label {
        flex: 0 0 auto;
    }

    .recent-captures-overlay-select {
        width: 128px;
        min-width: 0;
        font-size: 0.74rem;
    }

    .accepted-capture-item {
        background-color: rgba(34, 197, 94, 0.06);
    }

    .accepted-capture-item-dark {
        border-color: rgba(74, 222, 128, 0.35);
        box-shadow: inset 0 0 0 1px rgba(74, 222, 128, 0.15);
    }

    .recent-captures-compact-list {
        overflow: visible;
        max-height: none;
    }

    .recent-captures-compact-item {
        border: 0;
        background: transparent;
        padding-inline: 0;
        padding-block: 0.45rem;
        align-items: flex-start;
    }

    .recent-captures-compact-item:hover {
        background: rgba(15, 23, 42, 0.42);
    }

    .recent-captures-compact-content {
        display: flex;
        flex-direction: column;
        gap: 0.18rem;
        min-width: 0;
        padding-right: 1.9rem;
    }

    .recent-captures-compact-topline {
        min-width: 0;
    }

    .recent-captures-compact-metrics {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: 0.2rem 0.55rem;
        min-width: 0;
    }

    .recent-captures-compact-metric {
        min-width: 0;
        max-width: 100%;
        overflow-wrap: anywhere;
        white-space: nowrap;
    }

    .recent-captures-copy-btn--compact {
        position: absolute;
        top: 0.35rem;
        right: 0;
        margin-left: 0;
    }

    .recent-captures-state-badge {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-width: 1.8rem;
        height: 1rem;
        padding: 0 0.32rem;
        border-radius: 9999px;
        font-size: 0.58rem;
        font-weight: 700;
        line-height: 1;
        letter-spacing: 0.01em;
    }

    .recent-captures-state-badge--cloud {
        background: rgba(14, 165, 233, 0.18);
        color: rgb(14, 165, 233);
    }

    .recent-captures-state-badge--library {
        background: rgba(168, 85, 247, 0.18);
        color: rgb(168, 85, 247);
    }

    .recent-captures-state-badge--missing {
        background: rgba(244, 63, 94, 0.18);
        color: rgb(251, 113, 133);
    }

    .recent-captures-state-badge--mixed {
        background: linear-gradient(135deg, rgba(14, 165, 233, 0.2), rgba(168, 85, 247, 0.24));
        color: rgb(226, 232, 240);
        border: 1px solid rgba(125, 211, 252, 0.2);
    }

    .recent-captures-state-badge--compact {
        min-width: 1.45rem;
        height: 0.92rem;
        font-size: 0.53rem;
        padding: 0 0.25rem;
    }

    @media (max-width: 639px) {
        .recent-captures-overlay-select {
            flex: 1 1 100%;
            width: 100%;
        }

        .recent-captures-large-item,
        .recent-captures-compact-item {
            align-items: flex-start;
        }

        .recent-captures-copy-btn {
            opacity: 1 !important;
            margin-left: auto;
        }
    }

    @media (max-width: 430px) {
        .recent-captures-chart-frame {
            margin-bottom: 0.4rem;
        }

        .recent-captures-chart-fullscreen-btn {
            right: 0.15rem;
            top: -0.35rem;
            height: 1.5rem;
            width: 1.5rem;
        }

        .recent-captures-compact-item {
            display: grid;
            grid-template-columns: auto minmax(0, 1fr);
            align-items: start;
            gap: 0.45rem 0.55rem;
            padding-block: 0.28rem;
        }

        .recent-captures-compact-content {
            padding-right: 1.5rem;
        }

        .recent-captures-compact-topline {
            gap: 0.18rem 0.45rem;
        }

        .recent-captures-compact-metrics {
            display: grid;
            grid-template-columns: repeat(2, minmax(0, 1fr));
            gap: 0.16rem 0.4rem;
            font-size: 0.65rem;
        }

        .recent-captures-compact-metric {
            white-space: normal;
            line-height: 1.15;
        }
    }

    @media (max-width: 390px) {
        .recent-captures-compact-metrics {
            grid-template-columns: 1fr;
        }

        .recent-captures-compact-content {
            padding-right: 1.35rem;
        }
    }
</style>";
}
