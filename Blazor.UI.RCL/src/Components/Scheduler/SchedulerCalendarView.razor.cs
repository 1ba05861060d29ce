/*
 * Shows one month of scheduled sessions as a Sunday-first grid and lists the sessions of a clicked
 * day. OnInitializedAsync picks the starting month. LoadSessions then fetches that month's
 * sessions from the session service, and BuildCalendar groups them into weeks of CalendarDay cells
 * held in _calendarWeeks. BuildRenderTree reads this shared state: it shows a spinner while
 * _loading is set, otherwise the grid, plus a details panel when _selectedDay has sessions. The
 * previous and next buttons shift _currentMonth and repeat the load-and-build sequence, which
 * replaces every cell object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;



namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Calendar view showing scheduled sessions by date.
    /// </summary>
    public class SchedulerCalendarView : ApplicationComponentBase
    {
        [Inject] private IScheduledSessionApiService? SessionService { get; set; }
        /// <summary>
        /// Read only once, in OnInitializedAsync, and only its year and month matter; a later
        /// change to this parameter does not move the displayed month.
        /// </summary>
        [Parameter] public DateTime? InitialMonth { get; set; }
        [Inject] private IStringLocalizer<AppRes>? localizer { get; set; }

        [Parameter] public EventCallback<ScheduledSessionDto> OnSessionSelected { get; set; }

        /// <summary>
        /// Starts true so that a render happening before the first fetch completes shows the
        /// spinner rather than an empty grid.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Only Year and Month are used. The day part is whatever Today or AddMonths left, e.g. Jan
        /// 31 plus one month gives Feb 28 or 29, which does no harm because every range is rebuilt
        /// from day 1.
        /// </summary>
        private DateTime _currentMonth;
        /// <summary>
        /// Rows of seven cells each, Sunday first, rebuilt from scratch by BuildCalendar on every
        /// load.
        /// </summary>
        private List<List<CalendarDay>> _calendarWeeks = new();
        /// <summary>
        /// Sessions returned by the last fetch; BuildCalendar matches them to cells by the date
        /// part of SessionDate.
        /// </summary>
        private List<ScheduledSessionDto> _allSessions = new();
        /// <summary>
        /// Reference to one cell object. LoadSessions does not clear it, and GetDayClass matches it
        /// by reference.
        /// </summary>
        private CalendarDay? _selectedDay;

        /// <summary>
        /// Emitted at the end of every render. The selected and has-sessions class names produced
        /// by GetDayClass must match these selectors. Both rules have equal specificity and
        /// has-sessions comes later, so a selected day with sessions gets the has-sessions
        /// background.
        /// </summary>
        private const string CalendarStyles =
            "<style>\r\n" +
            "    .calendar-grid {\r\n        border: 1px solid #dee2e6;\r\n        border-radius: 4px;\r\n        overflow: hidden;\r\n    }\r\n\r\n" +
            "    .calendar-header-row {\r\n        display: grid;\r\n        grid-template-columns: repeat(7, 1fr);\r\n        background-color: #f8f9fa;\r\n        border-bottom: 1px solid #dee2e6;\r\n    }\r\n\r\n" +
            "    .calendar-day-header {\r\n        padding: 10px;\r\n        text-align: center;\r\n        font-weight: bold;\r\n        border-right: 1px solid #dee2e6;\r\n    }\r\n\r\n" +
            "    .calendar-day-header:last-child {\r\n        border-right: none;\r\n    }\r\n\r\n" +
            "    .calendar-body {\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n\r\n" +
            "    .calendar-week {\r\n        display: grid;\r\n        grid-template-columns: repeat(7, 1fr);\r\n        border-bottom: 1px solid #dee2e6;\r\n    }\r\n\r\n" +
            "    .calendar-week:last-child {\r\n        border-bottom: none;\r\n    }\r\n\r\n" +
            "    .calendar-day {\r\n        min-height: 100px;\r\n        padding: 8px;\r\n        border-right: 1px solid #dee2e6;\r\n        cursor: pointer;\r\n        transition: background-color 0.2s;\r\n    }\r\n\r\n" +
            "    .calendar-day:hover {\r\n        background-color: #f8f9fa;\r\n    }\r\n\r\n" +
            "    .calendar-day.selected {\r\n        background-color: #e7f3ff;\r\n    }\r\n\r\n" +
            "    .calendar-day.has-sessions {\r\n        background-color: #f0f8ff;\r\n    }\r\n\r\n" +
            "    .calendar-day:last-child {\r\n        border-right: none;\r\n    }\r\n\r\n" +
            "    .day-number {\r\n        font-weight: bold;\r\n        margin-bottom: 4px;\r\n    }\r\n\r\n" +
            "    .day-sessions {\r\n        font-size: 0.75rem;\r\n        margin-top: 4px;\r\n    }\r\n" +
            "</style>";

        /// <summary>
        /// Per-cell view model; TotalHours is worked out once in BuildCalendar so rendering does no
        /// summing.
        /// </summary>
        private class CalendarDay
        {
            public DateTime Date { get; set; }
            public List<ScheduledSessionDto> Sessions { get; set; } = new();
            public bool IsCurrentMonth { get; set; }
            public double TotalHours { get; set; }
        }

        /// <summary>
        /// Sequence numbers are fixed per source location and repeat on each loop pass, which is
        /// how Blazor's diff pairs frames across renders. Reusing a number at another location
        /// changes how elements are matched.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-6");

            // Header with month navigation
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex justify-between items-center mb-6");
            builder.AddMarkupContent(4, "<h5 class=\"text-xl font-bold text-gray-900 dark:text-white\">Schedule Calendar</h5>\r\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex gap-2");

            builder.OpenComponent<SfButton>(7);
            builder.AddComponentParameter(8, "IconCss", "e-icons e-chevron-left");
            builder.AddComponentParameter(9, "CssClass", "e-small e-outline");
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
            builder.CloseComponent();

            builder.AddMarkupContent(11, "\r\n            ");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "px-4 py-2 text-gray-900 dark:text-white font-medium");
            // Formatted with the current culture, so the month name follows the user's locale.
            builder.AddContent(14, _currentMonth.ToString("MMMM yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n            ");

            builder.OpenComponent<SfButton>(16);
            builder.AddComponentParameter(17, "IconCss", "e-icons e-chevron-right");
            builder.AddComponentParameter(18, "CssClass", "e-small e-outline");
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            if (_loading)
            {
                builder.AddMarkupContent(20, "<div class=\"text-center py-12\"><div class=\"spinner spinner-xl\"></div></div>");
            }
            else
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "calendar-grid");
                // Column headers are fixed Sunday to Saturday, matching BuildCalendar, which
                // starts each row from DayOfWeek where Sunday is 0.
                builder.AddMarkupContent(23,
                    "<div class=\"calendar-header-row\"><div class=\"calendar-day-header\">Sun</div>\r\n" +
                    "                <div class=\"calendar-day-header\">Mon</div>\r\n" +
                    "                <div class=\"calendar-day-header\">Tue</div>\r\n" +
                    "                <div class=\"calendar-day-header\">Wed</div>\r\n" +
                    "                <div class=\"calendar-day-header\">Thu</div>\r\n" +
                    "                <div class=\"calendar-day-header\">Fri</div>\r\n" +
                    "                <div class=\"calendar-day-header\">Sat</div></div>\r\n\r\n            \r\n            ");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "calendar-body");
                foreach (var week in _calendarWeeks)
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "calendar-week");
                    foreach (var day in week)
                    {
                        builder.OpenElement(28, "div");
                        builder.AddAttribute(29, "class", "calendar-day " + GetDayClass(day));
                        // The lambda captures this iteration's day, so each cell selects its own
                        // object.
                        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDay(day)));

                        builder.OpenElement(31, "div");
                        // Days from the previous or next month that pad the first and last rows
                        // are greyed out.
                        builder.AddAttribute(32, "class", "day-number " + (day.IsCurrentMonth ? "" : "text-muted"));
                        builder.AddContent(33, day.Date.Day);
                        builder.CloseElement();

                        if (day.Sessions.Any())
                        {
                            builder.OpenElement(34, "div");
                            builder.AddAttribute(35, "class", "day-sessions");
                            builder.OpenElement(36, "small");
                            builder.AddAttribute(37, "class", "text-primary");
                            builder.OpenElement(38, "strong");
                            builder.AddContent(39, day.Sessions.Count);
                            builder.CloseElement();
                            builder.AddMarkupContent(40, " sessions\r\n                                        ");
                            builder.CloseElement();
                            builder.AddMarkupContent(41, "\r\n                                        ");
                            builder.OpenElement(42, "small");
                            builder.AddAttribute(43, "class", "text-muted d-block");
                            // F1 rounds the precomputed hours to one decimal place before the h
                            // suffix.
                            builder.AddContent(44, day.TotalHours.ToString("F1"));
                            builder.AddMarkupContent(45, "h\r\n                                        ");
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Details of the selected day
                if (_selectedDay != null && _selectedDay.Sessions.Any())
                {
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700 mt-6");
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "px-6 py-4 border-b border-gray-200 dark:border-gray-700");
                    builder.OpenElement(50, "h6");
                    builder.AddAttribute(51, "class", "text-lg font-semibold text-gray-900 dark:text-white mb-0");
                    builder.AddContent(52, "Sessions for ");
                    builder.AddContent(53, _selectedDay.Date.ToLongDateString());
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\r\n                ");

                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "p-6");
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "class", "space-y-3");
                    // Sorted by start time for display only; the cell's list keeps the order from
                    // the fetch.
                    foreach (var session in _selectedDay.Sessions.OrderBy(s => s.StartTimeUtc))
                    {
                        builder.OpenElement(59, "div");
                        builder.AddAttribute(60, "class", "bg-gray-50 dark:bg-gray-900 rounded-lg p-4 border border-gray-200 dark:border-gray-700");
                        builder.OpenElement(61, "div");
                        builder.AddAttribute(62, "class", "flex justify-between items-start");

                        builder.OpenElement(63, "div");
                        builder.OpenElement(64, "h6");
                        builder.AddAttribute(65, "class", "text-base font-semibold text-gray-900 dark:text-white mb-2");
                        builder.AddContent(66, session.TargetName);
                        builder.CloseElement();
                        builder.AddMarkupContent(67, "\r\n                                        ");

                        builder.OpenElement(68, "p");
                        builder.AddAttribute(69, "class", "mb-2");
                        builder.OpenElement(70, "span");
                        builder.AddAttribute(71, "class", "px-2 py-1 text-xs font-medium rounded bg-gray-200 dark:bg-gray-700 text-gray-800 dark:text-gray-200");
                        builder.AddContent(72, session.EffectiveFilterName);
                        builder.CloseElement();
                        builder.AddMarkupContent(73, "\r\n                                            ");
                        builder.OpenElement(74, "span");
                        builder.AddAttribute(75, "class", "text-sm text-gray-600 dark:text-gray-400 ml-3");
                        // ToLocalTime uses the time zone of the process running the component, and
                        // a DateTime whose kind is unspecified is treated as UTC here.
                        builder.AddContent(76, session.StartTimeUtc.ToLocalTime().ToString("HH:mm"));
                        builder.AddMarkupContent(77, " - \r\n                                                ");
                        builder.AddContent(78, session.EndTimeUtc.ToLocalTime().ToString("HH:mm"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(79, "\r\n                                        ");

                        builder.OpenElement(80, "span");
                        builder.AddAttribute(81, "class", "text-sm text-gray-600 dark:text-gray-400");
                        builder.AddMarkupContent(82, "\r\n                                            Planned: ");
                        builder.AddContent(83, session.PlannedDurationMinutes.ToString("F0"));
                        builder.AddMarkupContent(84, " min\r\n");
                        // Ordinal, case-sensitive match, so the actual duration appears only for
                        // the exact string Completed.
                        if (session.Status == "Completed")
                        {
                            builder.OpenElement(85, "span");
                            builder.AddAttribute(86, "class", "text-green-600 dark:text-green-400");
                            builder.AddMarkupContent(87, "\r\n                                                    | Actual: ");
                            builder.AddContent(88, session.ActualDurationMinutes.ToString("F0"));
                            builder.AddMarkupContent(89, " min\r\n                                                ");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(90, "\r\n                                    ");

                        builder.OpenElement(91, "div");
                        builder.OpenElement(92, "span");
                        builder.AddAttribute(93, "class", GetStatusBadgeClass(session.Status));
                        builder.AddContent(94, session.Status);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n\r\n");
            // Styles follow the grid in the output and are re-emitted on every render.
            builder.AddMarkupContent(96, CalendarStyles);
        }

        protected override async Task OnInitializedAsync()
        {
            // Falls back to today when no month is given.
            _currentMonth = InitialMonth ?? DateTime.Today;
            await LoadSessions();
        }

        private async Task LoadSessions()
        {
            // Set before the await so any render during the fetch takes the spinner branch.
            _loading = true;
            try
            {
                // The requested range is the first through the last day of the displayed month,
                // e.g. March gives March 1 to March 31. Padding cells from adjacent months get
                // sessions only if the service returns such sessions.
                var startDate = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
                var endDate = startDate.AddMonths(1).AddDays(-1);

                // If this call throws, BuildCalendar is skipped, _calendarWeeks keeps its previous
                // content, and the exception propagates after the finally block runs.
                _allSessions = await SessionService.GetSessionsAsync(startDate, endDate);
                BuildCalendar();
            }
            finally
            {
                // Runs even when the fetch throws, so the view does not stay behind the spinner.
                _loading = false;
            }
        }

        /// <summary>
        /// Walks day by day from the Sunday on or before the 1st, closing a row every seven cells
        /// and attaching the matching sessions to each cell.
        /// </summary>
        private void BuildCalendar()
        {
            _calendarWeeks.Clear();

            var firstDayOfMonth = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
            var lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);

            // Start from Sunday of the week containing the first day
            var startDate = firstDayOfMonth.AddDays(-(int)firstDayOfMonth.DayOfWeek);
            // E.g. a month whose 1st is a Wednesday (DayOfWeek 3) starts three days earlier, on
            // the preceding Sunday.
            var currentDate = startDate;

            var currentWeek = new List<CalendarDay>();

            // The second condition keeps the loop running past the last day until the partial row
            // reaches seven, padding it with next-month days. E.g. a 30-day month starting on
            // Wednesday gives 3 leading plus 30 days, padded to 35 cells in five rows.
            while (currentDate <= lastDayOfMonth || currentWeek.Count > 0)
            {
                // Scans every loaded session for each cell and compares only the date part, so the
                // cost grows with cells times sessions.
                var sessionsForDay = _allSessions
                    .Where(s => s.SessionDate.Date == currentDate.Date)
                    .ToList();

                // IsCurrentMonth compares only the month number. That is enough because the grid
                // reaches at most into the neighbouring months, e.g. December's last row holding
                // January days still gives 1 versus 12.
                var day = new CalendarDay
                {
                    Date = currentDate,
                    IsCurrentMonth = currentDate.Month == _currentMonth.Month,
                    Sessions = sessionsForDay,
                    TotalHours = sessionsForDay.Sum(s => s.PlannedDurationMinutes) / 60
                };

                currentWeek.Add(day);

                if (currentWeek.Count == 7)
                {
                    _calendarWeeks.Add(currentWeek);
                    currentWeek = new List<CalendarDay>();
                }

                currentDate = currentDate.AddDays(1);
            }

            if (currentWeek.Any())
            {
                _calendarWeeks.Add(currentWeek);
            }
        }

        private string GetDayClass(CalendarDay day)
        {
            var classes = new List<string>();

            // Reference comparison: a newly built cell with the same date does not count as
            // selected.
            if (day == _selectedDay)
            {
                classes.Add("selected");
            }

            if (day.Sessions.Any())
            {
                classes.Add("has-sessions");
            }

            // Returns an empty string when neither class applies, leaving the cell with just
            // calendar-day and a trailing space.
            return string.Join(" ", classes);
        }

        /// <summary>
        /// Exact, case-sensitive matches. Any other status, including null, falls to the discard
        /// arm and gets the same grey style as Cancelled.
        /// </summary>
        private string GetStatusBadgeClass(string status)
        {
            return status switch
            {
                "Planned" => "px-2 py-1 text-xs font-medium rounded bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200",
                "InProgress" => "px-2 py-1 text-xs font-medium rounded bg-indigo-100 dark:bg-indigo-900 text-indigo-800 dark:text-indigo-200",
                "Completed" => "px-2 py-1 text-xs font-medium rounded bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200",
                "Skipped" => "px-2 py-1 text-xs font-medium rounded bg-yellow-100 dark:bg-yellow-900 text-yellow-800 dark:text-yellow-200",
                "Cancelled" => "px-2 py-1 text-xs font-medium rounded bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200",
                "Failed" => "px-2 py-1 text-xs font-medium rounded bg-red-100 dark:bg-red-900 text-red-800 dark:text-red-200",
                _ => "px-2 py-1 text-xs font-medium rounded bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200"
            };
        }

        private void SelectDay(CalendarDay day)
        {
            // There is no explicit re-render call here: the click arrives through an
            // EventCallback, which re-renders the component after the handler.
            _selectedDay = day;
        }

        private async Task PreviousMonth()
        {
            // The month changes before the load, so the header already shows the new month while
            // the fetch runs.
            _currentMonth = _currentMonth.AddMonths(-1);
            await LoadSessions();
        }

        private async Task NextMonth()
        {
            // AddMonths handles the year rollover, so December moves to January of the next year.
            _currentMonth = _currentMonth.AddMonths(1);
            await LoadSessions();
        }
    }
}
