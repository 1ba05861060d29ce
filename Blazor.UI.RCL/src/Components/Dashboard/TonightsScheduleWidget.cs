/*
 * Renders a dashboard card listing today's scheduled sessions, each with its target, status badge,
 * local start time and planned duration. OnInitializedAsync and the refresh button both run
 * LoadSessionsAsync, which fetches sessions for the local date, sorts them by start time and
 * stores them in _sessions while _isLoading toggles around the request. BuildRenderTree reads
 * those two fields and draws one of three states: a spinner, an empty message with a link, or up
 * to five session rows plus an overflow count. Clicking a row or a footer button uses
 * NavigationManager to change pages.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Services.Api.Scheduler.Interfaces;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Dashboard;

/// <summary>
/// Widget displaying tonight's scheduled sessions.
/// Shows the list of planned imaging sessions with their times and status.
/// </summary>
public class TonightsScheduleWidget : ApplicationComponentBase
{
    /// <summary>
    /// Caps how many rows are drawn; any sessions beyond this are summarised as a "+N More..." line
    /// instead.
    /// </summary>
    private const int MaxVisibleSessions = 5;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IScheduledSessionApiService SessionService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Null until the first load finishes or when the service returns null; set to an empty list
    /// when the request throws. Both cases render the "no sessions" message.
    /// </summary>
    private List<ScheduledSessionDto>? _sessions;
    /// <summary>
    /// Starts true so the first render, which happens before the fetch completes, shows the spinner
    /// rather than the empty message.
    /// </summary>
    private bool _isLoading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals in source order so Blazor's diffing can match frames
        // between renders. The loop below reuses the same numbers on every iteration.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700 p-4 h-full");

        // Header with title and refresh button
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between mb-3");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "text-sm font-semibold text-gray-700 dark:text-gray-300 uppercase tracking-wider flex items-center gap-2");
        builder.AddMarkupContent(6, "<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M20.354 15.354A9 9 0 018.646 3.646 9.003 9.003 0 0012 21a9.003 9.003 0 008.354-5.646z\"></path></svg>\r\n            ");
        builder.AddContent(7, localizer["TonightsSchedule"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n        ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "text-gray-400 hover:text-blue-500 transition-colors");
        // Clicking refresh reruns the full load, so the spinner replaces the list until the new
        // data arrives.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadSessionsAsync));
        builder.AddAttribute(12, "title", "Refresh");
        builder.AddMarkupContent(13, "<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 4v5h.582m15.356 2A8.001 8.001 0 004.582 9m0 0H9m11 11v-5h-.581m0 0a8.003 8.003 0 01-15.357-2m15.357 2H15\"></path></svg>");
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes priority, so stale sessions are hidden during a refresh.
        if (_isLoading)
        {
            builder.AddMarkupContent(14, "<div class=\"flex justify-center py-4\"><div class=\"spinner spinner-md\"></div></div>");
        }
        else if (_sessions == null || !_sessions.Any())
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "text-center py-4 text-gray-500 dark:text-gray-400 text-sm");
            builder.OpenElement(17, "p");
            builder.AddContent(18, localizer["NoSessionsTonight"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n            ");
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "mt-2 text-blue-600 dark:text-blue-400 hover:underline text-sm");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToScheduler));
            builder.AddContent(23, localizer["PlanSession"].Value);
            builder.AddMarkupContent(24, " →\r\n            ");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "space-y-2 max-h-48 overflow-y-auto");

            // The list is already sorted by start time, so this shows the earliest five sessions.
            foreach (var session in _sessions.Take(MaxVisibleSessions))
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "p-2 rounded-md bg-gray-50 dark:bg-gray-700/50 hover:bg-gray-100 dark:hover:bg-gray-700 transition-colors cursor-pointer");
                // Each foreach iteration has its own session variable, so each row's lambda
                // navigates to that row's Id.
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToSession(session.Id)));

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "flex items-center justify-between");
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "text-sm font-medium text-gray-900 dark:text-white truncate");
                builder.AddContent(34, session.TargetName ?? "Unknown Target");
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n                        ");
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "text-xs px-1.5 py-0.5 rounded " + GetStatusClass(session.Status));
                builder.AddContent(38, GetStatusText(session.Status));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(39, "\r\n                    ");

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "flex items-center gap-3 mt-1 text-xs text-gray-500 dark:text-gray-400");
                builder.OpenElement(42, "span");
                builder.AddMarkupContent(43, "<i class=\"e-icons e-clock mr-1\" aria-hidden=\"true\"></i>");
                // Stored in UTC and shown in local 24-hour time, so 21:30 UTC appears as 23:30 in
                // a UTC+2 zone.
                builder.AddContent(44, session.StartTimeUtc.ToLocalTime().ToString("HH:mm"));
                builder.CloseElement();

                // A zero or negative planned duration leaves out the duration span entirely.
                if (session.PlannedDurationMinutes > 0)
                {
                    builder.OpenElement(45, "span");
                    builder.AddMarkupContent(46, "⏱\uFE0F ");
                    builder.AddContent(47, FormatDuration(session.PlannedDurationMinutes));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // For example, 8 sessions draw 5 rows followed by "+3 More...".
            if (_sessions.Count > MaxVisibleSessions)
            {
                builder.OpenElement(48, "p");
                builder.AddAttribute(49, "class", "text-xs text-gray-500 mt-2 text-center");
                builder.AddContent(50, "+");
                builder.AddContent(51, _sessions.Count - MaxVisibleSessions);
                builder.AddContent(52, " ");
                builder.AddContent(53, localizer["More"].Value);
                builder.AddContent(54, "...");
                builder.CloseElement();
            }
        }

        // Footer link to the scheduler
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "mt-3 pt-3 border-t border-gray-200 dark:border-gray-700");
        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "class", "w-full text-sm text-purple-600 dark:text-purple-400 hover:underline");
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToScheduler));
        builder.AddContent(60, localizer["ViewScheduler"].Value);
        builder.AddMarkupContent(61, " →\r\n        ");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadSessionsAsync();
    }

    /// <summary>
    /// Sets the loading flag, fetches, sorts and then clears the flag, rerendering at both ends so
    /// the spinner shows for the duration of the request.
    /// </summary>
    private async Task LoadSessionsAsync()
    {
        _isLoading = true;
        // An explicit rerender is needed here because the spinner must appear before the await
        // yields.
        StateHasChanged();

        try
        {
            // Get today's date in local time
            var today = DateTime.Today;

            _sessions = await SessionService.GetSessionsByDateAsync(today);
            // The null-conditional keeps _sessions null when the service returns null. Otherwise
            // it sorts chronologically, which Take and the overflow count rely on.
            _sessions = _sessions?.OrderBy(s => s.StartTimeUtc).ToList();
        }
        catch (Exception)
        {
            // Any failure is swallowed and shown as an empty schedule, not as an error.
            _sessions = [];
        }
        finally
        {
            // Runs on success and on failure, so the spinner is always cleared.
            _isLoading = false;
            StateHasChanged();
        }
    }

    private void NavigateToSession(Guid sessionId)
    {
        // The session Guid goes directly into the route path.
        Navigation.NavigateTo($"/scheduler/session/{sessionId}");
    }

    private void NavigateToScheduler()
    {
        // Both the empty-state link and the footer button lead to this same route.
        Navigation.NavigateTo("/remote-control");
    }

    /// <summary>
    /// Converts a duration in minutes to a short label. For example, 45 gives "45m", 120 gives
    /// "2h", and 135 gives "2h 15m". Under an hour, F0 rounds the value; for an hour or more, both
    /// parts are truncated, so 90.7 gives "1h 30m".
    /// </summary>
    private string FormatDuration(double minutes)
    {
        if (minutes < 60)
        {
            return $"{minutes:F0}m";
        }

        var hours = (int)(minutes / 60);
        var mins = (int)(minutes % 60);

        // Whole hours drop the minute part, giving "2h" rather than "2h 0m".
        if (mins <= 0)
        {
            return $"{hours}h";
        }

        return $"{hours}h {mins}m";
    }

    private string GetStatusClass(string? status)
    {
        // Lowercasing makes the match case-insensitive, so "InProgress" and "inprogress" get the
        // same colours. A null or unrecognised status falls through to the grey default.
        return status?.ToLower() switch
        {
            "completed" => "bg-green-100 text-green-800 dark:bg-green-900/50 dark:text-green-300",
            "inprogress" or "in_progress" => "bg-blue-100 text-blue-800 dark:bg-blue-900/50 dark:text-blue-300",
            "scheduled" or "pending" => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/50 dark:text-yellow-300",
            "cancelled" or "skipped" => "bg-red-100 text-red-800 dark:bg-red-900/50 dark:text-red-300",
            _ => "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300"
        };
    }

    private string GetStatusText(string? status)
    {
        // The raw status string is shown unchanged and is not localised. Only a null status is
        // replaced, with "Planned", which then gets the grey badge from GetStatusClass.
        return status ?? "Planned";
    }
}
