/*
 * Renders one scheduled imaging session as a card. The header row shows the target, filter,
 * optional panel, local start and end times, planned minutes, an estimated shot count, a weather
 * badge, a details toggle and a status badge. Below it sit optional expandable target details and
 * an altitude chart. BuildRenderTree reads the parameters plus one private toggle flag; the toggle
 * button flips that flag, and the next render shows or hides the ScheduledTargetCard. Shot and
 * hour estimates come from two helpers that each look up the enabled imaging goal whose filter
 * matches the session's, and two switch expressions turn the status string into a short label and
 * badge classes.
 */
using System;
using System.Linq;
using Blazor.Services.View.Helper;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Scheduler {
    /// <summary>
    /// Session is dereferenced unguarded throughout rendering, while every other section is drawn
    /// only when its own optional input is present.
    /// </summary>
    public class SessionItem : ApplicationComponentBase {
        /// <summary>
        /// Private UI state rather than a parameter, so a parent re-render with new parameters does
        /// not reset it; the details panel starts collapsed.
        /// </summary>
        private bool _showTargetDetails = false;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
        [Parameter][EditorRequired] public ScheduledSessionDto Session { get; set; }
        [Parameter] public DeepSkyObjectDto TargetDSO { get; set; }
        [Parameter] public ScheduledTargetDto ScheduledTarget { get; set; }
        [Parameter] public BatchChartDataResponseDto ChartData { get; set; }
        [Parameter] public bool ShowChart { get; set; } = true;
        [Parameter] public string ChartHeight { get; set; } = "300px";
        [Parameter] public double? WeatherQuality { get; set; } // Weather quality score for this session
        [Parameter] public EventCallback<ScheduledTargetDto> OnTargetEdit { get; set; }
        [Parameter] public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }
        [Parameter] public EventCallback<Guid> OnViewSessions { get; set; }
        /// <summary>
        /// Used as a percentage divided by 100 as given, with no clamping, so the estimate scales
        /// linearly with whatever value the parent passes.
        /// </summary>
        [Parameter] public double ImagingEfficiency { get; set; } = 75.0; // Percentage (0-100), default 75%

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source position, and the renderer's
        /// diffing compares them between renders; keep them unique and increasing, including inside
        /// the conditional blocks, when adding or moving elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-gray-50 dark:bg-gray-900 rounded-lg border border-gray-200 dark:border-gray-700");

            // Header row
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "p-2.5");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex justify-between items-center");

            // Left side: target, filter, panel, times and estimates
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex items-center gap-3 flex-1 flex-wrap");

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "font-semibold text-sm text-gray-900 dark:text-white min-w-[120px]");
            builder.AddContent(10, Session.TargetName);
            builder.CloseElement();

            // This whitespace text node keeps a visible gap between the inline filter span and its
            // neighbour.
            builder.AddMarkupContent(11, "\r\n                ");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "px-1.5 py-0.5 text-xs font-medium rounded bg-gray-200 dark:bg-gray-700 text-gray-800 dark:text-gray-200");
            builder.AddContent(14, Session.Filter);
            builder.CloseElement();

            // Renders as "P" followed by the number, so PanelNumber 3 shows "P3"; without a panel
            // number the span is omitted entirely.
            if (Session.PanelNumber.HasValue) {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "text-xs text-purple-600 dark:text-purple-400");
                builder.AddContent(17, "P");
                builder.AddContent(18, Session.PanelNumber);
                builder.CloseElement();
            }

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "text-xs text-gray-600 dark:text-gray-400");
            // ToLocalTime converts using the time zone of the machine running the component, and
            // HH:mm gives a 24-hour clock such as "22:15-03:40".
            builder.AddContent(21, Session.StartTimeUtc.ToLocalTime().ToString("HH:mm"));
            builder.AddContent(22, "-");
            builder.AddContent(23, Session.EndTimeUtc.ToLocalTime().ToString("HH:mm"));
            builder.CloseElement();

            builder.AddMarkupContent(24, "\r\n                ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "text-xs text-gray-600 dark:text-gray-400");
            builder.AddMarkupContent(27, "\r\n                    (");
            // F0 prints the planned duration with no decimal places.
            builder.AddContent(28, Session.PlannedDurationMinutes.ToString("F0"));
            builder.AddMarkupContent(29, "m)\r\n                ");
            builder.CloseElement();

            // The estimate needs a scheduled target; a zero result, which comes back when no
            // enabled goal matches the filter, hides the span.
            if (ScheduledTarget != null) {
                var estimatedShots = CalculateEstimatedShots();
                if (estimatedShots > 0) {
                    var estimatedHours = CalculateEstimatedTotalHours(estimatedShots);
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "text-xs text-blue-600 dark:text-blue-400 font-medium");
                    // The efficiency is interpolated unformatted, so the default 75.0 appears as
                    // "75" in the tooltip.
                    builder.AddAttribute(32, "title", $"Estimated shots (with {ImagingEfficiency}% efficiency)");
                    builder.AddMarkupContent(33, "\r\n                            ~");
                    builder.AddContent(34, estimatedShots);
                    builder.AddContent(35, " shots (");
                    builder.AddContent(36, estimatedHours.ToString("F1"));
                    builder.AddMarkupContent(37, "h)\r\n                        ");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // Right side: weather, details toggle and status
            builder.AddMarkupContent(38, "\r\n            ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "flex items-center gap-2");

            // The badge colour and tooltip text come from the shared weather helper, and the score
            // itself is shown rounded to a whole number.
            if (WeatherQuality.HasValue) {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "w-5 h-5 rounded-full flex items-center justify-center");
                builder.AddAttribute(43, "style", "background-color: " + WeatherQualityHelper.GetQualityColor(WeatherQuality));
                builder.AddAttribute(44, "title", "Weather: " + WeatherQualityHelper.GetQualityDescription(WeatherQuality));
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "text-white text-xs font-bold");
                builder.AddContent(47, WeatherQuality.Value.ToString("F0"));
                builder.CloseElement();
                builder.CloseElement();
            }

            if (ScheduledTarget != null) {
                builder.OpenComponent<SfButton>(48);
                // The chevron reflects the current flag: up while the details are open, down while
                // closed.
                builder.AddComponentParameter(49, "IconCss", _showTargetDetails ? "e-icons e-chevron-up" : "e-icons e-chevron-down");
                builder.AddComponentParameter(50, "CssClass", "e-small e-outline");
                // The callback is created with this component as receiver, so the click is handled
                // here and the component renders again with the flipped flag.
                builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showTargetDetails = !_showTargetDetails));
                builder.AddComponentParameter(52, "title", "Toggle target details");
                builder.CloseComponent();
            }

            builder.OpenElement(53, "span");
            // Unknown statuses fall back to the neutral gray badge classes, with the text size
            // appended.
            builder.AddAttribute(54, "class", GetStatusBadgeClass(Session.Status) + " text-xs");
            builder.AddContent(55, GetStatusAbbrev(Session.Status));
            builder.CloseElement();

            // These three closes end the right-side group, the flex row and the padded header div,
            // in that order; they must stay balanced with the opens above.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Expandable target details
            if (_showTargetDetails && ScheduledTarget != null) {
                // The target check is repeated because the flag can stay true after the parent
                // clears ScheduledTarget, and the panel must then stay hidden.
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "border-t border-gray-200 dark:border-gray-700 p-3 bg-gray-100 dark:bg-gray-900");
                builder.OpenComponent<ScheduledTargetCard>(58);
                builder.AddComponentParameter(59, "Target", ScheduledTarget);
                builder.AddComponentParameter(60, "DeepSkyObject", TargetDSO);
                builder.AddComponentParameter(61, "CompactMode", true);
                builder.AddComponentParameter(62, "HideImages", false);
                builder.AddComponentParameter(63, "ShowCharts", false);
                builder.AddComponentParameter(64, "ShowImagingPossibilities", false);
                // The parent's callbacks are forwarded to the card with this component as
                // receiver, so edits and navigation requests bubble up unchanged.
                builder.AddComponentParameter(65, "OnEdit", EventCallback.Factory.Create<ScheduledTargetDto>(this, OnTargetEdit));
                builder.AddComponentParameter(66, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, OnViewInSkyAtlas));
                builder.AddComponentParameter(67, "OnViewSessions", EventCallback.Factory.Create<Guid>(this, OnViewSessions));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Altitude chart for the session night (noon to noon)
            if (ShowChart && TargetDSO != null) {
                // Date drops the time part, so a session on day D charts D 12:00 through D+1 12:00
                // (AddHours 36), a 24-hour window that at 5-minute steps gives 288 intervals.
                var sessionDay = Session.SessionDate.Date;
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "border-t border-gray-200 dark:border-gray-700 p-3 bg-white dark:bg-gray-800");
                builder.OpenComponent<LightweightAltitudeChart>(70);
                builder.AddComponentParameter(71, "DeepSkyObject", TargetDSO);
                builder.AddComponentParameter(72, "StartTime", (DateTime?)sessionDay.AddHours(12));
                builder.AddComponentParameter(73, "EndTime", (DateTime?)sessionDay.AddHours(36));
                builder.AddComponentParameter(74, "TimeStep", TimeSpan.FromMinutes(5));
                builder.AddComponentParameter(75, "ChartTitle", $"{Session.TargetName} - {Session.Filter}");
                builder.AddComponentParameter(76, "Height", ChartHeight);
                builder.AddComponentParameter(77, "ShowMoonData", true);
                builder.AddComponentParameter(78, "ShowMoonDistance", false);
                // The session's UTC start and end are passed separately so the chart can mark the
                // session span inside the night window.
                builder.AddComponentParameter(79, "SessionStartTime", (DateTime?)Session.StartTimeUtc);
                builder.AddComponentParameter(80, "SessionEndTime", (DateTime?)Session.EndTimeUtc);
                builder.AddComponentParameter(81, "ChartData", ChartData);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Three spellings of a running state all map to "Active"; any other value, including null,
        /// is returned unchanged as the label.
        /// </summary>
        private string GetStatusAbbrev(string status) {
            return status switch {
                "Completed" => "Done",
                "InProgress" => "Active",
                "In Progress" => "Active",
                "Running" => "Active",
                "Planned" => "Plan",
                "Cancelled" => "Cancel",
                "Failed" => "Fail",
                "Skipped" => "Skip",
                _ => status
            };
        }

        /// <summary>
        /// Cancelled and the fallback share the same gray classes, so an unrecognised or null
        /// status looks like a cancelled one.
        /// </summary>
        private string GetStatusBadgeClass(string status) {
            return status switch {
                "Planned" => "px-1.5 py-0.5 font-medium rounded bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200",
                "InProgress" => "px-1.5 py-0.5 font-medium rounded bg-indigo-100 dark:bg-indigo-900 text-indigo-800 dark:text-indigo-200",
                "In Progress" => "px-1.5 py-0.5 font-medium rounded bg-indigo-100 dark:bg-indigo-900 text-indigo-800 dark:text-indigo-200",
                "Running" => "px-1.5 py-0.5 font-medium rounded bg-indigo-100 dark:bg-indigo-900 text-indigo-800 dark:text-indigo-200",
                "Completed" => "px-1.5 py-0.5 font-medium rounded bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200",
                "Skipped" => "px-1.5 py-0.5 font-medium rounded bg-yellow-100 dark:bg-yellow-900 text-yellow-800 dark:text-yellow-200",
                "Cancelled" => "px-1.5 py-0.5 font-medium rounded bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200",
                "Failed" => "px-1.5 py-0.5 font-medium rounded bg-red-100 dark:bg-red-900 text-red-800 dark:text-red-200",
                _ => "px-1.5 py-0.5 font-medium rounded bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200"
            };
        }

        /// <summary>
        /// Calculate estimated number of shots based on session duration, exposure time, and efficiency
        /// </summary>
        private int CalculateEstimatedShots() {
            // Repeats the caller's null check so the method returns 0 on its own when there is no
            // target.
            if (ScheduledTarget == null) return 0;
            
            // Find the imaging goal matching this session's filter
            var matchingGoal = ScheduledTarget.ImagingGoals
                .FirstOrDefault(g => g.Filter == Session.Filter && g.IsEnabled);
            
            if (matchingGoal == null) return 0;
            
            // Calculate: (Session Duration in minutes) × (Efficiency % / 100) × 60 / Exposure Time
            // This gives shots per minute, then multiply by total minutes
            var exposureTimeInMinutes = matchingGoal.ExposureTimeSeconds / 60.0;
            var shotsPerMinute = (ImagingEfficiency / 100.0) / exposureTimeInMinutes;
            var estimatedShots = Session.PlannedDurationMinutes * shotsPerMinute;
            
            // Flooring drops a partial frame, so 17.9 becomes 17; results below one shot become 0,
            // which hides the estimate.
            return (int)System.Math.Floor(estimatedShots);
        }

        /// <summary>
        /// Calculate estimated total integration time (hours) for the estimated shots
        /// </summary>
        private double CalculateEstimatedTotalHours(int estimatedShots) {
            // Repeats the same goal lookup as CalculateEstimatedShots; the two must select the
            // same goal for the hours to agree with the shot count.
            if (ScheduledTarget == null) return 0;
            
            // Find the imaging goal matching this session's filter
            var matchingGoal = ScheduledTarget.ImagingGoals
                .FirstOrDefault(g => g.Filter == Session.Filter && g.IsEnabled);
            
            if (matchingGoal == null) return 0;
            
            // Total integration time = estimated shots × exposure time
            var totalSeconds = estimatedShots * matchingGoal.ExposureTimeSeconds;
            return totalSeconds / 3600.0; // Convert to hours
        }
    }
}
