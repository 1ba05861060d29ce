/*
 * Renders two parts of the night schedule preview and keeps a few small helpers beside them. The
 * first part is the altitude-versus-time chart body: a date-time X axis running from the chart
 * start time to astronomical dawn, and a 0–90° Y axis. It draws one line per planned session plus
 * optional moon, horizon, selected-target and "now" series. The second part is the target card
 * dialog, which shows a loading message, a fully wired ScheduledTargetCard, or a fallback message,
 * depending on the component's loading flag and loaded target. Both builders read the component's
 * fields at render time, so updating a field and re-rendering is what changes the chart or dialog.
 */
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Schedule;
using System.Net.Http.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class NightSchedulePreview
{
    /// <summary>
    /// Display model for one row of a schedule timeline, held as preformatted strings; IsGap
    /// separates idle stretches from session rows, and Session may be null.
    /// </summary>
    private class TimelineItem
    {
        public bool IsGap { get; set; }
        public string StartTime { get; set; } = "";
        public string EndTime { get; set; } = "";
        public string Title { get; set; } = "";
        public string Filter { get; set; } = "";
        public string FilterSummary { get; set; } = "";
        public string Duration { get; set; } = "";
        public string Exposures { get; set; } = "";
        /// <summary>
        /// Defaults to the text "0" rather than an empty string, so a row that never gets a moon
        /// distance still shows a number.
        /// </summary>
        public string MoonDistance { get; set; } = "0";
        public string BorderColor { get; set; } = "";
        public string FilterBadgeClass { get; set; } = "";
        public string Tooltip { get; set; } = "";
        public SchedulerPreviewSessionDto? Session { get; set; }
        public bool IsExpanded { get; set; }
    }

    /// <summary>
    /// Writes the chart's axes, series collection, tooltip, crosshair and legend into the caller's
    /// builder. Each Open/Add call carries a fixed sequence number that Blazor uses to match frames
    /// between renders. These numbers must stay unique and unchanged per call site; reusing or
    /// shifting them makes the diff rebuild or mismatch parts of the chart.
    /// </summary>
    private void BuildChartSection(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
    {
        __builder2.OpenComponent<ChartPrimaryXAxis>(777);
        __builder2.AddComponentParameter(778, "ValueType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Syncfusion.Blazor.Charts.ValueType>(Syncfusion.Blazor.Charts.ValueType.DateTime));
        // The left edge comes from GetChartStartTime(); the right edge is set next from
        // astronomical dawn.
        __builder2.AddComponentParameter(779, "Minimum", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object?>(GetChartStartTime()));
        global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder = __builder2;
        int __seq = 780;
        string __field = "Maximum";
        // When AstronomicalDawn is null, null is passed and no maximum is set. Otherwise dawn is
        // converted with ToObservatoryTime, so the right edge is in observatory time rather than
        // in the raw stored value.
        global::System.Nullable<global::System.DateTime> __arg = _preview.AstronomicalDawn;
        global::System.Nullable<global::System.DateTime> __arg0;
        if (!__arg.HasValue)
        {
            __arg = default(global::System.Nullable<global::System.DateTime>);
            __arg0 = __arg;
        }
        else
        {
            __arg = _preview.AstronomicalDawn;
            __arg0 = new global::System.Nullable<global::System.DateTime>(ToObservatoryTime(__arg.Value));
        }
        __builder.AddComponentParameter(__seq, __field, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object?>(__arg0));
        // Labels show day.month and 24-hour time, so ticks that cross midnight still read clearly
        // across two dates.
        __builder2.AddComponentParameter(781, "LabelFormat", (object?)"dd.MM HH:mm");
        __builder2.AddComponentParameter(782, "IntervalType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Syncfusion.Blazor.Charts.IntervalType>(global::Syncfusion.Blazor.Charts.IntervalType.Hours));
        // With hourly interval type and an interval of 2.0, ticks fall every two hours, for
        // example 20:00, 22:00, 00:00, 02:00.
        __builder2.AddComponentParameter(783, "Interval", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(2.0));
        // Shift moves the first and last labels inward, so labels at the axis ends are not cut off
        // at the chart border.
        __builder2.AddComponentParameter(784, "EdgeLabelPlacement", (object?)Syncfusion.Blazor.Charts.EdgeLabelPlacement.Shift);
        __builder2.AddAttribute(785, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
        {
            __builder3.OpenComponent<ChartAxisMajorGridLines>(786);
            __builder3.AddComponentParameter(787, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(0.5));
            __builder3.AddComponentParameter(788, "Color", (object?)"#333");
            __builder3.CloseComponent();
        }
        ));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(789, "\r\n                                    ");
        __builder2.OpenComponent<ChartPrimaryYAxis>(790);
        // The fixed 0–90 range with an interval of 30 gives gridlines at 0°, 30°, 60° and 90°, and
        // the "{value}°" format turns 30 into "30°". Altitudes below 0 fall outside the plotted
        // range.
        __builder2.AddComponentParameter(791, "Minimum", (object?)0);
        __builder2.AddComponentParameter(792, "Maximum", (object?)90);
        __builder2.AddComponentParameter(793, "Interval", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(30.0));
        __builder2.AddComponentParameter(794, "LabelFormat", (object?)"{value}°");
        __builder2.AddAttribute(795, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
        {
            __builder3.OpenComponent<ChartAxisMajorGridLines>(796);
            __builder3.AddComponentParameter(797, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<double>(0.5));
            __builder3.AddComponentParameter(798, "Color", (object?)"#333");
            __builder3.CloseComponent();
        }
        ));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(799, "\r\n                                    ");
        __builder2.OpenComponent<ChartSeriesCollection>(800);
        __builder2.AddAttribute(801, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
        {
            // Emits one line series per entry in _chartData, in list order. Each series binds its
            // DataPoints through the property names "Time" and "Altitude".
            foreach (var session in _chartData)
            {
                // The match is by TargetId, so every session for the selected target is
                // highlighted: gold at width 4 instead of its own color at width 2.
                bool isSelected = _selectedSessionTargetId == session.TargetId;
                __builder3.OpenComponent<ChartSeries>(802);
                __builder3.AddComponentParameter(803, "DataSource", session.DataPoints);
                __builder3.AddComponentParameter(804, "XName", (object?)"Time");
                __builder3.AddComponentParameter(805, "YName", (object?)"Altitude");
                __builder3.AddComponentParameter(806, "Type", (object?)Syncfusion.Blazor.Charts.ChartSeriesType.Line);
                __builder3.AddComponentParameter(807, "Name", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(session.TargetName));
                __builder3.AddComponentParameter(808, "Fill", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(isSelected ? "#FFD700" : session.Color));
                __builder3.AddComponentParameter(809, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(isSelected ? 4 : 2));
                __builder3.AddAttribute(810, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<ChartSeriesAnimation>(811);
                    // Animation is turned off on every series, so a re-render, such as a selection
                    // change, redraws the lines at once instead of replaying the intro animation.
                    __builder4.AddComponentParameter(812, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            // The moon line is added only when there are moon points, as a thin grey dashed line.
            if (_moonData.Any())
            {
                __builder3.OpenComponent<ChartSeries>(813);
                __builder3.AddComponentParameter(814, "DataSource", _moonData);
                __builder3.AddComponentParameter(815, "XName", (object?)"Time");
                __builder3.AddComponentParameter(816, "YName", (object?)"Altitude");
                __builder3.AddComponentParameter(817, "Type", (object?)Syncfusion.Blazor.Charts.ChartSeriesType.Line);
                __builder3.AddComponentParameter(818, "Name", (object?)"Moon");
                __builder3.AddComponentParameter(819, "Fill", (object?)"#888888");
                __builder3.AddComponentParameter(820, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(1.0));
                __builder3.AddComponentParameter(821, "DashArray", (object?)"4,2");
                __builder3.AddAttribute(822, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<ChartSeriesAnimation>(823);
                    __builder4.AddComponentParameter(824, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            // The horizon is an area series, filled red at 0.15 opacity with a solid red border.
            // It shades the region under the horizon profile so that target lines below it stand
            // out.
            if (_horizonData.Any())
            {
                __builder3.OpenComponent<ChartSeries>(825);
                __builder3.AddComponentParameter(826, "DataSource", _horizonData);
                __builder3.AddComponentParameter(827, "XName", (object?)"Time");
                __builder3.AddComponentParameter(828, "YName", (object?)"Altitude");
                __builder3.AddComponentParameter(829, "Type", (object?)Syncfusion.Blazor.Charts.ChartSeriesType.Area);
                __builder3.AddComponentParameter(830, "Name", (object?)"Horizon");
                __builder3.AddComponentParameter(831, "Fill", (object?)"#ff4444");
                __builder3.AddComponentParameter(832, "Opacity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(0.15));
                __builder3.AddComponentParameter(833, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(1.0));
                __builder3.AddAttribute(834, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<ChartSeriesAnimation>(835);
                    __builder4.AddComponentParameter(836, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(837, "\r\n                                                ");
                    __builder4.OpenComponent<ChartSeriesBorder>(838);
                    __builder4.AddComponentParameter(839, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(1.0));
                    __builder4.AddComponentParameter(840, "Color", (object?)"#ff4444");
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            // The highlight line for a selected skipped target needs both a selected id and
            // altitude points. It uses the same gold as a selected session, at width 3.
            if (_selectedSkippedTargetId.HasValue && _selectedTargetAltitudeData.Any())
            {
                __builder3.OpenComponent<ChartSeries>(841);
                __builder3.AddComponentParameter(842, "DataSource", _selectedTargetAltitudeData);
                __builder3.AddComponentParameter(843, "XName", (object?)"Time");
                __builder3.AddComponentParameter(844, "YName", (object?)"Altitude");
                __builder3.AddComponentParameter(845, "Type", (object?)Syncfusion.Blazor.Charts.ChartSeriesType.Line);
                __builder3.AddComponentParameter(846, "Name", (object?)"Selected");
                __builder3.AddComponentParameter(847, "Fill", (object?)"#FFD700");
                __builder3.AddComponentParameter(848, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(3.0));
                __builder3.AddAttribute(849, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<ChartSeriesAnimation>(850);
                    __builder4.AddComponentParameter(851, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            // The now-line depends only on _showNowLine; its points in _nowLineData are not
            // checked here.
            if (_showNowLine)
            {
                __builder3.OpenComponent<ChartSeries>(852);
                __builder3.AddComponentParameter(853, "DataSource", _nowLineData);
                __builder3.AddComponentParameter(854, "XName", (object?)"Time");
                __builder3.AddComponentParameter(855, "YName", (object?)"Altitude");
                __builder3.AddComponentParameter(856, "Type", (object?)Syncfusion.Blazor.Charts.ChartSeriesType.Line);
                __builder3.AddComponentParameter(857, "Name", (object?)"Now");
                __builder3.AddComponentParameter(858, "Fill", (object?)"#00ff00");
                __builder3.AddComponentParameter(859, "Width", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(2.0));
                __builder3.AddComponentParameter(860, "DashArray", (object?)"4,2");
                __builder3.AddAttribute(861, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<ChartSeriesAnimation>(862);
                    __builder4.AddComponentParameter(863, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
        }
        ));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(864, "\r\n                                    ");
        // Shared mode shows one tooltip listing every series at the hovered time. The template
        // makes a new ChartTooltipRenderer for each tooltip context, with this component as Page,
        // and returns its RenderTooltip fragment.
        __builder2.OpenComponent<ChartTooltipSettings>(865);
        __builder2.AddComponentParameter(866, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder2.AddComponentParameter(867, "Shared", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder2.AddAttribute(868, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object>)((context) =>
        {
            var renderer = new ChartTooltipRenderer { Page = this, context = context };
            return renderer.RenderTooltip;
        }
        ));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(927, "\r\n                                    ");
        // Draws a vertical crosshair only, which lines up with the shared tooltip at a single
        // time.
        __builder2.OpenComponent<ChartCrosshairSettings>(928);
        __builder2.AddComponentParameter(929, "Enable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder2.AddComponentParameter(930, "LineType", (object?)Syncfusion.Blazor.Charts.LineType.Vertical);
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(931, "\r\n                                    ");
        __builder2.OpenComponent<ChartLegendSettings>(932);
        __builder2.AddComponentParameter(933, "Visible", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder2.AddComponentParameter(934, "Position", (object?)Syncfusion.Blazor.Charts.LegendPosition.Left);
        __builder2.CloseComponent();
    }

    /// <summary>
    /// Only assigns the flag. It does not trigger a render or load anything itself.
    /// </summary>
    private void SetTargetCardDialogVisible(bool __value) => _targetCardDialogVisible = __value;
    /// <summary>
    /// One plotted session line. Color is used as the series fill unless the session's target is
    /// the selected one.
    /// </summary>
    private class SessionChartData
    {
        public Guid TargetId { get; set; }
        public string TargetName { get; set; } = "";
        public string Color { get; set; } = "";
        /// <summary>
        /// Starts as an empty list, so a session with no points still gives an empty series rather
        /// than a null DataSource.
        /// </summary>
        public List<ChartDataPoint> DataPoints { get; set; } = new();
    }
    private partial class ChartDataPoint
    {
        /// <summary>
        /// These property names must stay "Time" and "Altitude", because every series above binds
        /// through those exact strings in XName and YName. Renaming them would leave the lines
        /// without data.
        /// </summary>
        public DateTime Time { get; set; }
        public double Altitude { get; set; }
    }

    /// <summary>
    /// Builds the target card dialog. The header holds the title and a close button, and the
    /// content changes with the loading flag and the loaded target.
    /// </summary>
    private void BuildTargetCardDialog(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
    {
        __builder2.OpenComponent<DialogTemplates>(1205);
        __builder2.AddAttribute(1206, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
        {
            __builder3.OpenElement(1207, "div");
            __builder3.AddAttribute(1208, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
            __builder3.OpenElement(1209, "div");
            __builder3.AddAttribute(1210, "class", "min-w-0");
            __builder3.OpenElement(1211, "h2");
            __builder3.AddAttribute(1212, "class", "am-dialog-title am-settings-dialog__title mb-0");
            __builder3.AddMarkupContent(1213, "\r\n                        Target Card ");
            // The suffix is added only for a non-blank display name. For example, a name of
            // "Orion" gives "Target Card - Orion", while a null, empty or whitespace name leaves
            // just "Target Card".
            __builder3.AddContent(1214, !string.IsNullOrWhiteSpace(_targetCardDisplayName) ? $"- {_targetCardDisplayName}" : string.Empty);
            __builder3.CloseElement();
            __builder3.CloseElement();
            __builder3.AddMarkupContent(1215, "\r\n                ");
            __builder3.OpenComponent<SfButton>(1216);
            __builder3.AddComponentParameter(1217, "IconCss", (object?)"e-icons e-close");
            __builder3.AddComponentParameter(1218, "CssClass", (object?)"am-action-btn am-action-btn--icon");
            // The close button clears the visibility flag directly. Because the callback is
            // created with this component as receiver, the component re-renders after the click
            // and the dialog hides.
            __builder3.AddComponentParameter(1219, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _targetCardDialogVisible = false)));
            __builder3.AddComponentParameter(1220, "Type", (object?)"Button");
            __builder3.CloseComponent();
            __builder3.CloseElement();
        }
        ));
        __builder2.AddAttribute(1221, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
        {
            // The loading check comes first, so while a load is running the message replaces the
            // card even if an earlier _targetCardTarget is still set.
            if (_isLoadingTargetCard)
            {
                __builder3.AddMarkupContent(1222, "<div class=\"py-8 text-center text-gray-500\">Loading target card...</div>");
            }
            else if (_targetCardTarget != null)
            {
                // Passes the loaded target to the card and routes each card action back to this
                // component's handlers. Edit goals, AstroBin assignment and sky atlas are wrapped
                // in lambdas; the rest are passed as method groups.
                __builder3.OpenComponent<ScheduledTargetCard>(1223);
                __builder3.AddComponentParameter(1224, "Target", (object?)_targetCardTarget);
                __builder3.AddComponentParameter(1225, "OnEdit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Scheduler.ScheduledTargetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Scheduler.ScheduledTargetDto>(this, HandleTargetCardEditAsync)));
                __builder3.AddComponentParameter(1226, "OnDelete", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Guid>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Guid>(this, HandleTargetCardDeleteAsync)));
                __builder3.AddComponentParameter(1227, "OnViewSessions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Guid>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Guid>(this, HandleTargetCardViewSessionsAsync)));
                __builder3.AddComponentParameter(1228, "OnViewCaptures", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Scheduler.ScheduledTargetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Scheduler.ScheduledTargetDto>(this, HandleTargetCardViewCapturesAsync)));
                __builder3.AddComponentParameter(1229, "OnTargetUpdated", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Scheduler.ScheduledTargetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Scheduler.ScheduledTargetDto>(this, HandleTargetCardUpdatedAsync)));
                __builder3.AddComponentParameter(1230, "OnEditImagingGoals", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Scheduler.ScheduledTargetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Scheduler.ScheduledTargetDto>(this, t => HandleEditImagingGoals(t))));
                __builder3.AddComponentParameter(1231, "OnAssignAstroBinImage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Scheduler.ScheduledTargetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Scheduler.ScheduledTargetDto>(this, t => HandleAssignAstroBinImage(t))));
                __builder3.AddComponentParameter(1232, "OnViewInSkyAtlas", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Scheduler.ScheduledTargetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Scheduler.ScheduledTargetDto>(this, t => HandleViewInSkyAtlas(t))));
                __builder3.AddComponentParameter(1233, "ImageHistory", (object?)_targetCardImageHistory);
                // These getters run on every render of the dialog content, so the card always gets
                // the current deep-sky object, possibilities and button state.
                __builder3.AddComponentParameter(1234, "DeepSkyObject", (object?)GetTargetCardDeepSkyObject());
                __builder3.AddComponentParameter(1235, "ImagingPossibilities", (object?)GetTargetCardImagingPossibilities());
                __builder3.AddComponentParameter(1236, "IsLoadingImagingPossibilities", (object?)IsTargetCardImagingPossibilitiesLoading());
                __builder3.AddComponentParameter(1237, "ShowLoadFullYearButton", (object?)ShouldShowTargetCardLoadFullYearButton());
                // The card asks for the first possibilities through this callback, and for a full
                // year through the next one; both pass the target's Guid.
                __builder3.AddComponentParameter(1238, "OnLoadImagingPossibilitiesNeeded", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Guid>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Guid>(this, HandleTargetCardLoadInitialImagingPossibilities)));
                __builder3.AddComponentParameter(1239, "OnLoadFullYear", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Guid>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Guid>(this, HandleTargetCardLoadFullYear)));
                // The card reports a chosen imaging date as a pair of the target and the DateTime.
                __builder3.AddComponentParameter(1240, "OnImagingDateSelected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.ValueTuple<Shared.Model.DTO.Scheduler.ScheduledTargetDto, System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.ValueTuple<Shared.Model.DTO.Scheduler.ScheduledTargetDto, System.DateTime>>(this, HandleTargetCardImagingDateSelected)));
                // Not compact, with charts and imaging possibilities turned on, so the dialog
                // shows the full card.
                __builder3.AddComponentParameter(1241, "CompactMode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                __builder3.AddComponentParameter(1242, "ShowCharts", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder3.AddComponentParameter(1243, "ShowImagingPossibilities", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder3.CloseComponent();
            }
            else
            {
                // Shown when nothing is loading and no target is set.
                __builder3.AddMarkupContent(1244, "<div class=\"py-8 text-center text-gray-500\">Target details are not available.</div>");
            }
        }
        ));
        __builder2.CloseComponent();
    }

    private void SetEditTargetDialogVisible(bool __value) => _editTargetDialogVisible = __value;
    /// <summary>
    /// Casts the incoming reference to the dialog type. Null is stored as null, and a value of any
    /// other type throws InvalidCastException.
    /// </summary>
    private void SetEditImagingGoalsDialog(object __value) => _editImagingGoalsDialog = (EditImagingGoalsDialog)__value;
    /// <summary>
    /// Same as the setter above, for the AstroBin image dialog.
    /// </summary>
    private void SetAstroBinImageDialog(object __value) => _astroBinDialog = (Blazor.UI.RCL.Components.Dialogs.AssignAstroBinImageDialog)__value;
    /// <summary>
    /// True only when the configuration's observatory matches _observatory.Id and its equipment
    /// matches EquipmentId. EquipmentId must have a value, because calling .Value on an empty
    /// nullable throws InvalidOperationException.
    /// </summary>
    private bool MatchesCurrentConfiguration(ClientConfigurationDto c) => c.ObservatoryId == _observatory.Id && c.EquipmentId == EquipmentId!.Value;
}
