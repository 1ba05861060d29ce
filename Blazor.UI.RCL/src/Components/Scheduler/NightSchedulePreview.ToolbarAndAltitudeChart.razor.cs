/*
 * Holds the toolbar and altitude-chart part of the NightSchedulePreview component: plain field
 * setters, two refresh handlers, and RenderTreeBuilder fragments for the Syncfusion dropdowns,
 * date picker and chart. Each toolbar control has a primary and a secondary Build method, and both
 * delegate to one shared Add*Content method, so both copies get identical field mappings and the
 * same change callbacks. BuildAltitudeChart reads state held elsewhere in the class (_preview,
 * _chartData, _moonData, _horizonData, _selectedTargetAltitudeData, _nowLineData and the selection
 * ids) and dereferences _preview with the null-forgiving operator, so it must only run once a
 * preview exists. Both refresh handlers funnel into GeneratePreview(true).
 */
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using CommonServices = Shared.Services;
using System.Linq;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using ChartValueType = Syncfusion.Blazor.Charts.ValueType;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Night Schedule Preview - displays scheduled sessions in the full night view
    /// with visual timeline of imaging windows.
    /// </summary>
    public partial class NightSchedulePreview : ApplicationComponentBase, IDisposable
    {
        #region Value Setters

        /// <summary>
        /// Only assigns the backing field; it does not call GeneratePreview itself, so callers that
        /// need the preview rebuilt must do that separately.
        /// </summary>
        private void SetSelectedConfigId(Guid? value)
        {
            _selectedConfigId = value;
        }

        private void SetPreviewDate(DateTime value)
        {
            _previewDate = value;
        }

        private void SetSelectedStartTime(string value)
        {
            _selectedStartTime = value;
        }

        /// <summary>
        /// Same body as SetSelectedConfigId: a bare assignment with no refresh.
        /// </summary>
        private void ApplySelectedConfigId(Guid? value)
        {
            _selectedConfigId = value;
        }

        /// <summary>
        /// Same body as SetPreviewDate.
        /// </summary>
        private void ApplyPreviewDate(DateTime value)
        {
            _previewDate = value;
        }

        /// <summary>
        /// Same body as SetSelectedStartTime.
        /// </summary>
        private void ApplyStartTime(string value)
        {
            _selectedStartTime = value;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Both refresh entry points pass the same true argument, so the primary and secondary
        /// controls trigger exactly the same regeneration.
        /// </summary>
        private Task RefreshPreview()
        {
            return GeneratePreview(true);
        }

        private Task RefreshPreviewSecondary()
        {
            return GeneratePreview(true);
        }

        #endregion

        #region Render Fragments

        private void BuildConfigDropdown(RenderTreeBuilder builder)
        {
            AddConfigDropdownContent(builder);
        }

        private void BuildConfigDropdownSecondary(RenderTreeBuilder builder)
        {
            AddConfigDropdownContent(builder);
        }

        /// <summary>
        /// Sequence numbers 0 to 4 are literals so Blazor's diff sees the same positions on every
        /// render. The field settings map the dropdown's display text to Name and its value to Id.
        /// The events component's type arguments mirror the dropdown's value type (Guid?) and item
        /// type (SchedulerConfigurationDto).
        /// </summary>
        private void AddConfigDropdownContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DropDownListFieldSettings>(0);
            builder.AddComponentParameter(1, "Text", "Name");
            builder.AddComponentParameter(2, "Value", "Id");
            builder.CloseComponent();

            builder.OpenComponent<DropDownListEvents<Guid?, SchedulerConfigurationDto>>(3);
            // The callback is created with this component as its receiver, so the ValueChange
            // event is dispatched to OnConfigChanged on this component.
            builder.AddComponentParameter(4, "ValueChange",
                EventCallback.Factory.Create<ChangeEventArgs<Guid?, SchedulerConfigurationDto>>(this, OnConfigChanged));
            builder.CloseComponent();
        }

        private void BuildPreviewDatePicker(RenderTreeBuilder builder)
        {
            AddPreviewDatePickerContent(builder);
        }

        private void BuildPreviewDatePickerSecondary(RenderTreeBuilder builder)
        {
            AddPreviewDatePickerContent(builder);
        }

        /// <summary>
        /// Only the ValueChange event is wired here; the picker's value itself is not set in this
        /// fragment.
        /// </summary>
        private void AddPreviewDatePickerContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DatePickerEvents<DateTime>>(0);
            builder.AddComponentParameter(1, "ValueChange",
                EventCallback.Factory.Create<ChangedEventArgs<DateTime>>(this, OnDateChanged));
            builder.CloseComponent();
        }

        private void BuildStartTimeDropdown(RenderTreeBuilder builder)
        {
            AddStartTimeDropdownContent(builder);
        }

        private void BuildStartTimeDropdownSecondary(RenderTreeBuilder builder)
        {
            AddStartTimeDropdownContent(builder);
        }

        /// <summary>
        /// Same structure as the config dropdown, but the value is a string: text comes from
        /// Display and value from Value on StartTimeOption.
        /// </summary>
        private void AddStartTimeDropdownContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DropDownListFieldSettings>(0);
            builder.AddComponentParameter(1, "Text", "Display");
            builder.AddComponentParameter(2, "Value", "Value");
            builder.CloseComponent();

            builder.OpenComponent<DropDownListEvents<string, StartTimeOption>>(3);
            builder.AddComponentParameter(4, "ValueChange",
                EventCallback.Factory.Create<ChangeEventArgs<string, StartTimeOption>>(this, OnStartTimeChanged));
            builder.CloseComponent();
        }

        /// <summary>
        /// majorGridLines is one fragment shared by both axes (0.5 px, #333). disabledAnimation is
        /// reused by every series except the horizon series, which builds its own child content.
        /// </summary>
        private void BuildAltitudeChart(RenderTreeBuilder builder)
        {
            RenderFragment majorGridLines = gridBuilder =>
            {
                gridBuilder.OpenComponent<ChartAxisMajorGridLines>(0);
                gridBuilder.AddComponentParameter(1, "Width", 0.5);
                gridBuilder.AddComponentParameter(2, "Color", "#333");
                gridBuilder.CloseComponent();
            };

            RenderFragment disabledAnimation = animationBuilder =>
            {
                animationBuilder.OpenComponent<ChartSeriesAnimation>(0);
                animationBuilder.AddComponentParameter(1, "Enable", false);
                animationBuilder.CloseComponent();
            };

            // X axis spans from the selected start time to astronomical dawn
            DateTime? chartEnd = _preview!.AstronomicalDawn.HasValue
                ? ToObservatoryTime(_preview.AstronomicalDawn.Value)
                : null;

            // Minimum comes from GetChartStartTime. When the preview has no astronomical dawn,
            // chartEnd is null and null is passed as Maximum. Labels show day.month hour:minute
            // every 2 hours, and Shift moves the first and last labels inward so they are not
            // clipped at the edges.
            builder.OpenComponent<ChartPrimaryXAxis>(0);
            builder.AddComponentParameter(1, "ValueType", ChartValueType.DateTime);
            builder.AddComponentParameter(2, "Minimum", GetChartStartTime());
            builder.AddComponentParameter(3, "Maximum", chartEnd);
            builder.AddComponentParameter(4, "LabelFormat", "dd.MM HH:mm");
            builder.AddComponentParameter(5, "IntervalType", IntervalType.Hours);
            builder.AddComponentParameter(6, "Interval", 2d);
            builder.AddComponentParameter(7, "EdgeLabelPlacement", EdgeLabelPlacement.Shift);
            builder.AddAttribute(8, "ChildContent", majorGridLines);
            builder.CloseComponent();

            // Y axis shows altitude in degrees
            builder.OpenComponent<ChartPrimaryYAxis>(9);
            // The range is fixed at 0 to 90 with an interval of 30, giving ticks labelled 0°, 30°,
            // 60° and 90°. Points below 0 or above 90 fall outside the plotted range.
            builder.AddComponentParameter(10, "Minimum", 0);
            builder.AddComponentParameter(11, "Maximum", 90);
            builder.AddComponentParameter(12, "Interval", 30d);
            builder.AddComponentParameter(13, "LabelFormat", "{value}°");
            builder.AddAttribute(14, "ChildContent", majorGridLines);
            builder.CloseComponent();

            builder.OpenComponent<ChartSeriesCollection>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(seriesBuilder =>
            {
                // One line series per session. Sequence numbers 17 to 25 repeat on each loop pass,
                // which Blazor allows inside loops.
                foreach (var session in _chartData)
                {
                    // A session is highlighted when its TargetId equals _selectedSessionTargetId.
                    // The highlighted series is drawn gold (#FFD700) at width 4; the others use
                    // their own Color at width 2.
                    bool isSelected = _selectedSessionTargetId == session.TargetId;

                    seriesBuilder.OpenComponent<ChartSeries>(17);
                    seriesBuilder.AddComponentParameter(18, "DataSource", (IEnumerable<object>)session.DataPoints);
                    seriesBuilder.AddComponentParameter(19, "XName", "Time");
                    seriesBuilder.AddComponentParameter(20, "YName", "Altitude");
                    seriesBuilder.AddComponentParameter(21, "Type", ChartSeriesType.Line);
                    seriesBuilder.AddComponentParameter(22, "Name", session.TargetName);
                    seriesBuilder.AddComponentParameter(23, "Fill", isSelected ? "#FFD700" : session.Color);
                    seriesBuilder.AddComponentParameter(24, "Width", (double)(isSelected ? 4 : 2));
                    seriesBuilder.AddAttribute(25, "ChildContent", disabledAnimation);
                    seriesBuilder.CloseComponent();
                }

                // The moon series is added only when there is moon data. It is drawn as a thin
                // grey line, dashed 4 on and 2 off.
                if (_moonData.Any())
                {
                    seriesBuilder.OpenComponent<ChartSeries>(26);
                    seriesBuilder.AddComponentParameter(27, "DataSource", (IEnumerable<object>)_moonData);
                    seriesBuilder.AddComponentParameter(28, "XName", "Time");
                    seriesBuilder.AddComponentParameter(29, "YName", "Altitude");
                    seriesBuilder.AddComponentParameter(30, "Type", ChartSeriesType.Line);
                    seriesBuilder.AddComponentParameter(31, "Name", "Moon");
                    seriesBuilder.AddComponentParameter(32, "Fill", "#888888");
                    seriesBuilder.AddComponentParameter(33, "Width", 1d);
                    seriesBuilder.AddComponentParameter(34, "DashArray", "4,2");
                    seriesBuilder.AddAttribute(35, "ChildContent", disabledAnimation);
                    seriesBuilder.CloseComponent();
                }

                // The horizon is an area series in translucent red (opacity 0.15). It builds its
                // own child fragment because it needs a ChartSeriesBorder as well as disabled
                // animation.
                if (_horizonData.Any())
                {
                    seriesBuilder.OpenComponent<ChartSeries>(36);
                    seriesBuilder.AddComponentParameter(37, "DataSource", (IEnumerable<object>)_horizonData);
                    seriesBuilder.AddComponentParameter(38, "XName", "Time");
                    seriesBuilder.AddComponentParameter(39, "YName", "Altitude");
                    seriesBuilder.AddComponentParameter(40, "Type", ChartSeriesType.Area);
                    seriesBuilder.AddComponentParameter(41, "Name", "Horizon");
                    seriesBuilder.AddComponentParameter(42, "Fill", "#ff4444");
                    seriesBuilder.AddComponentParameter(43, "Opacity", 0.15);
                    seriesBuilder.AddComponentParameter(44, "Width", 1d);
                    seriesBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(horizonBuilder =>
                    {
                        horizonBuilder.OpenComponent<ChartSeriesAnimation>(0);
                        horizonBuilder.AddComponentParameter(1, "Enable", false);
                        horizonBuilder.CloseComponent();

                        horizonBuilder.OpenComponent<ChartSeriesBorder>(2);
                        horizonBuilder.AddComponentParameter(3, "Width", 1d);
                        horizonBuilder.AddComponentParameter(4, "Color", "#ff4444");
                        horizonBuilder.CloseComponent();
                    }));
                    seriesBuilder.CloseComponent();
                }

                // This overlay needs both a selected skipped target and non-empty altitude data;
                // either missing means no series. It uses the same gold as a highlighted session
                // but at width 3.
                if (_selectedSkippedTargetId.HasValue && _selectedTargetAltitudeData.Any())
                {
                    seriesBuilder.OpenComponent<ChartSeries>(46);
                    seriesBuilder.AddComponentParameter(47, "DataSource", (IEnumerable<object>)_selectedTargetAltitudeData);
                    seriesBuilder.AddComponentParameter(48, "XName", "Time");
                    seriesBuilder.AddComponentParameter(49, "YName", "Altitude");
                    seriesBuilder.AddComponentParameter(50, "Type", ChartSeriesType.Line);
                    seriesBuilder.AddComponentParameter(51, "Name", "Selected");
                    seriesBuilder.AddComponentParameter(52, "Fill", "#FFD700");
                    seriesBuilder.AddComponentParameter(53, "Width", 3d);
                    seriesBuilder.AddAttribute(54, "ChildContent", disabledAnimation);
                    seriesBuilder.CloseComponent();
                }

                // Unlike the moon and horizon series, this one is gated only by _showNowLine, not
                // by whether _nowLineData has points.
                if (_showNowLine)
                {
                    seriesBuilder.OpenComponent<ChartSeries>(55);
                    seriesBuilder.AddComponentParameter(56, "DataSource", (IEnumerable<object>)_nowLineData);
                    seriesBuilder.AddComponentParameter(57, "XName", "Time");
                    seriesBuilder.AddComponentParameter(58, "YName", "Altitude");
                    seriesBuilder.AddComponentParameter(59, "Type", ChartSeriesType.Line);
                    seriesBuilder.AddComponentParameter(60, "Name", "Now");
                    seriesBuilder.AddComponentParameter(61, "Fill", "#00ff00");
                    seriesBuilder.AddComponentParameter(62, "Width", 2d);
                    seriesBuilder.AddComponentParameter(63, "DashArray", "4,2");
                    seriesBuilder.AddAttribute(64, "ChildContent", disabledAnimation);
                    seriesBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // Shared tooltips show one tooltip per x position covering every series at that time.
            // The template creates a new ChartTooltipBuilder for each invocation, passing this
            // page and the hover context, and returns its BuildTooltip method as the fragment.
            builder.OpenComponent<ChartTooltipSettings>(65);
            builder.AddComponentParameter(66, "Enable", true);
            builder.AddComponentParameter(67, "Shared", true);
            builder.AddAttribute(68, "Template", (RenderFragment<object>)(context =>
            {
                var tooltip = new ChartTooltipBuilder { Page = this, context = context };
                return tooltip.BuildTooltip;
            }));
            builder.CloseComponent();

            // A vertical-only crosshair marks the hovered time across all series.
            builder.OpenComponent<ChartCrosshairSettings>(69);
            builder.AddComponentParameter(70, "Enable", true);
            builder.AddComponentParameter(71, "LineType", LineType.Vertical);
            builder.CloseComponent();

            // The legend sits on the left. It lists each series by its Name, so the fixed names
            // Moon, Horizon, Selected and Now appear alongside the target names.
            builder.OpenComponent<ChartLegendSettings>(72);
            builder.AddComponentParameter(73, "Visible", true);
            builder.AddComponentParameter(74, "Position", LegendPosition.Left);
            builder.CloseComponent();
        }

        #endregion
    }
}
