/*
 * Holds the state of a night schedule preview component and builds part of its render tree by
 * hand. Fields keep the fetched preview, a string-keyed preview cache, target and moon-avoidance
 * data, timeline and chart series, and per-target caches. BuildAccordionContent emits one
 * Syncfusion accordion item whose header and body come from BuildHeaderTemplate and
 * BuildContentTemplate. It also attaches AccordionEvents so that expanding the item calls
 * OnAccordionExpanded. The header reads _preview at render time, so its summary figures appear
 * only after a successful preview is assigned and the component renders again.
 */
using Blazor.Services;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Navigations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class NightSchedulePreview: ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Stays null until a preview is assigned; the header tests Success == true, so a null or
    /// failed preview shows only the title.
    /// </summary>
    private SchedulerPreviewDto? _preview;
    /// <summary>
    /// Set once, at construction, to the local date at midnight.
    /// </summary>
    private DateTime _previewDate = DateTime.Today;

    // Cache for preview results to avoid unnecessary API calls
    private readonly Dictionary<string, SchedulerPreviewDto> _previewCache = new();

    // External data needed for timeline calculation
    private List<ScheduledTargetDto> _targets = new();
    private List<UserFilterMoonAvoidanceProfileDto> _moonAvoidanceProfiles = new();
    private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = new();
    private List<SchedulerConfigurationDto> _configurations = new();

    // Timeline data structure for the night timeline visualization
    private List<TimelineItem> _timelineItems = new();

    // Start time selection
    private string _selectedStartTime = "Now";
    /// <summary>
    /// Value and Display hold the same text. After "Now", the times run from 18:00 past midnight to
    /// 06:00, which is the order of a night rather than clock order.
    /// </summary>
    private List<StartTimeOption> _startTimeOptions = new()
    {
        new() { Value = "Now", Display = "Now" },
        new() { Value = "18:00", Display = "18:00" },
        new() { Value = "19:00", Display = "19:00" },
        new() { Value = "20:00", Display = "20:00" },
        new() { Value = "21:00", Display = "21:00" },
        new() { Value = "22:00", Display = "22:00" },
        new() { Value = "23:00", Display = "23:00" },
        new() { Value = "00:00", Display = "00:00" },
        new() { Value = "01:00", Display = "01:00" },
        new() { Value = "02:00", Display = "02:00" },
        new() { Value = "03:00", Display = "03:00" },
        new() { Value = "04:00", Display = "04:00" },
        new() { Value = "05:00", Display = "05:00" },
        new() { Value = "06:00", Display = "06:00" }
    };

    // Chart configuration
    private List<SessionChartData> _chartData = new();
    private List<ChartDataPoint> _moonData = new();
    private List<ChartDataPoint> _horizonData = new();
    private List<ChartDataPoint> _selectedTargetAltitudeData = new();
    private double _minAltitude = 15.0;
    /// <summary>
    /// Captured when the component is constructed and does not advance by itself; it changes only
    /// when reassigned.
    /// </summary>
    private DateTime _nowTime = DateTime.Now;
    private List<ChartDataPoint> _nowLineData = new();

    // Top target cards
    private string _targetCardDisplayName = string.Empty;
    /// <summary>
    /// Keyed by target id, so each target card keeps its own results.
    /// </summary>
    private readonly Dictionary<Guid, List<DailyImagingPossibility>> _targetCardImagingPossibilities = new();  // Cached imaging possibilities per target
    /// <summary>
    /// A set per target lets several cards be loading at once without sharing one flag.
    /// </summary>
    private readonly HashSet<Guid> _loadingTargetCardImagingPossibilities = new();  // Track loading state per target
    private readonly HashSet<Guid> _targetCardShowLoadFullYearButtons = new();  // Track which targets have user requested load button visible

    // Chart theme configuration
    private Theme _chartTheme = Theme.Material3;

    // Color palette for targets (soft colors that work in both light and dark themes)
    private string[] _colorPalette = new[]
    {
        "#4EC9B0",  // Teal (primary session)
        "#569CD6",  // Blue
        "#D69D29",  // Gold
        "#CE91CE",  // Purple
        "#9CDC9C",  // Light green
        "#DC9C9C",  // Soft red
        "#DCDCAA",  // Yellow
        "#C586C0"  // Pink
    };

    // Meridian flip settings per target and configuration
    private readonly Dictionary<(Guid, Guid), MeridianFlipSettingsDto> _meridianFlipSettingsCache = new();

    
    /// <summary>
    /// Renders the accordion items and the accordion events
    /// </summary>
    private void BuildAccordionContent(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed per source position, and Blazor's diffing relies on them
        // staying constant between renders. Gaps such as 9 to 29 and 28 to 613 keep these numbers
        // apart from those used in the header and content templates.
        builder.OpenComponent<AccordionItems>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            itemsBuilder.OpenComponent<AccordionItem>(7);
            // The item starts open unless CollapsedByDefault is true.
            itemsBuilder.AddComponentParameter(8, "Expanded", !CollapsedByDefault);
            itemsBuilder.AddAttribute(9, "HeaderTemplate", (RenderFragment)BuildHeaderTemplate);
            itemsBuilder.AddAttribute(29, "ContentTemplate", (RenderFragment)BuildContentTemplate);
            itemsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        // Adds plain whitespace markup between the items and the events component.
        builder.AddMarkupContent(613, "\r\n    ");
        builder.OpenComponent<AccordionEvents>(614);
        // Creating the callback with this as receiver makes the component re-render after
        // OnAccordionExpanded runs.
        builder.AddComponentParameter(615, "Expanded",
            EventCallback.Factory.Create<ExpandedEventArgs>(this, OnAccordionExpanded));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the accordion header with the preview summary
    /// </summary>
    private void BuildHeaderTemplate(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex items-center gap-2");
        builder.AddMarkupContent(12, "<i class=\"bi bi-calendar-week text-blue-500\"></i>\r\n                    ");
        builder.OpenElement(13, "span");
        builder.AddContent(14, localizer["NightPreview"].Value);
        builder.CloseElement();
        if (_preview?.Success == true)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "text-xs px-2 py-0.5 bg-green-100 dark:bg-green-900 text-green-700 dark:text-green-300 rounded-full ml-2");
            builder.AddContent(17, _preview.Sessions.Count);
            builder.AddContent(18, " ");
            builder.AddContent(19, localizer["Sessions"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n                        ");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "text-xs text-gray-500 ml-1");
            // If Statistics is null, the null-conditional passes null and nothing is written,
            // leaving only the "h / " text before the imaging hours.
            builder.AddContent(23, _preview.Statistics?.TotalPlannedHours.ToString("F1"));
            builder.AddContent(24, "h / ");
            // Converts minutes to hours with one decimal; for example 390 minutes gives 6.5 and
            // shows "6.5". The figure is culture-formatted, so the decimal separator follows the
            // current culture.
            builder.AddContent(25, (_preview.TotalImagingMinutes / 60.0).ToString("F1"));
            builder.AddMarkupContent(26, "h\r\n                            (");
            // F0 rounds to a whole percent, so 72.6 shows as "73".
            builder.AddContent(27, _preview.Statistics?.UtilizationPercent.ToString("F0"));
            builder.AddMarkupContent(28, "%)\r\n                        ");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    

    /// <summary>
    /// Class to represent a point on the chart
    /// </summary>
    private partial class ChartDataPoint
    {
        /// <summary>
        /// X is the time along the chart axis and Y the plotted value; the moon, horizon,
        /// selected-target altitude and now-line series all use this shape.
        /// </summary>
        public DateTime X { get; set; }
        public double Y { get; set; }
    }
    
}
