/*
 * Shows the imaging session that is running now, if there is one, as a status card. It loads once
 * on initialization and then reloads every 10 seconds from a timer. It also reloads when an
 * observatory or equipment id is set, and when the footer button is clicked.
 * LoadActiveSessionAsync is the single loader: it writes the shared fields _loading,
 * _activeSession, _executionLog and _hasActiveSession. BuildRenderTree only reads those fields,
 * along with small helpers that map status and rates to CSS classes. Dispose sets a flag and stops
 * the timer, and the flag keeps the timer from being created if disposal lands during the first
 * load.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Client;

/// <summary>
/// Implements IDisposable so the renderer disposes it when it leaves the page, which is what stops
/// the polling timer.
/// </summary>
public class ActiveSessionStatus : ApplicationComponentBase, IDisposable
{
    [Inject] private IScheduledSessionApiService ScheduledSessionApi { get; set; } = default!;
    [Inject] private ISessionExecutionApiService SessionExecutionApi { get; set; } = default!;
    /// <summary>
    /// Queried only when ObservatoryId or EquipmentId is set, once per candidate session, to read
    /// that session's target ids.
    /// </summary>
    [Inject] private IScheduledTargetApiService ScheduledTargetApi { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Optional filters. When either is set, a running session counts only if its scheduled target
    /// matches every id that is set. When neither is set, the first running session in the list is
    /// taken.
    /// </summary>
    [Parameter] public Guid? ObservatoryId { get; set; }
    [Parameter] public Guid? EquipmentId { get; set; }

    /// <summary>
    /// Starts true so the render that happens while the first load is still awaiting shows the
    /// spinner, not the empty state.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True only when a running session was found and it also has a qualifying execution log. It
    /// drives the card colors, the LIVE badge and the footer.
    /// </summary>
    private bool _hasActiveSession;
    private ScheduledSessionDto? _activeSession;
    private SessionExecutionLogDto? _executionLog;
    /// <summary>
    /// Created after the first load completes. Its callbacks run on thread-pool threads, not on the
    /// renderer's context.
    /// </summary>
    private System.Threading.Timer? _refreshTimer;
    /// <summary>
    /// Set by Dispose and checked after the first load's await, so a disposed component never
    /// starts polling.
    /// </summary>
    private bool _disposed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The green border and header mean a session and a qualifying log were both found; the
        // grey ones cover every other case.
        builder.AddAttribute(1, "class", "card " + (_hasActiveSession ? "border-success" : "border-secondary"));

        // Header
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header " + (_hasActiveSession ? "bg-success" : "bg-secondary") + " text-white");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-content-between align-items-center");
        builder.AddMarkupContent(6, "<h6 class=\"mb-0\"><i class=\"bi bi-telescope me-2\"></i> Active Imaging Session</h6>");
        if (_hasActiveSession)
        {
            builder.AddMarkupContent(7, "<span class=\"badge bg-light text-success\"><span class=\"spinner-grow spinner-grow-sm me-1\" role=\"status\"></span> LIVE</span>");
        }
        builder.CloseElement();
        builder.CloseElement();

        // Body
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card-body");
        // Body priority: spinner while a load is in flight, then details when both the session and
        // the log exist, otherwise the empty-state message.
        if (_loading)
        {
            builder.AddMarkupContent(11, "<div class=\"text-center p-3\"><div class=\"spinner-border spinner-border-sm text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div></div>");
        }
        else if (_activeSession != null && _executionLog != null)
        {
            // Target
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "mb-3");
            builder.OpenElement(14, "h5");
            builder.AddAttribute(15, "class", "mb-2");
            builder.AddContent(16, _activeSession.TargetName);
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "d-flex gap-2 flex-wrap");
            // RA and Dec badges appear only when the session has panel-center values. Both use
            // four decimals in the current culture, e.g. 5.58812 renders as "RA: 5.5881h".
            if (_activeSession.PanelCenterRA.HasValue)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "badge bg-primary");
                builder.AddMarkupContent(22, "RA: ");
                builder.AddContent(23, _activeSession.PanelCenterRA.Value.ToString("F4"));
                builder.AddMarkupContent(24, "h");
                builder.CloseElement();
            }
            if (_activeSession.PanelCenterDec.HasValue)
            {
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "badge bg-primary");
                builder.AddMarkupContent(27, "Dec: ");
                builder.AddContent(28, _activeSession.PanelCenterDec.Value.ToString("F4"));
                builder.AddMarkupContent(29, "°");
                builder.CloseElement();
            }
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "badge bg-info");
            // "F0" rounds to whole minutes, so a DurationMinutes of 90.6 renders as "91 min".
            builder.AddContent(32, _activeSession.DurationMinutes.ToString("F0"));
            builder.AddMarkupContent(33, " min");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Status
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "mb-3");
            builder.OpenElement(36, "span");
            // The badge color and icon both come from the log's status, through
            // GetStatusBadgeClass and GetStatusIconCss.
            builder.AddAttribute(37, "class", "badge " + GetStatusBadgeClass(_executionLog.Status) + " fs-6");
            builder.OpenElement(38, "i");
            builder.AddAttribute(39, "class", "e-icons " + GetStatusIconCss(_executionLog.Status) + " me-1");
            builder.AddAttribute(40, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(41, " ");
            builder.AddContent(42, _executionLog.Status);
            builder.CloseElement();
            builder.CloseElement();

            // Progress
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "mb-3");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "d-flex justify-content-between mb-1");
            builder.AddMarkupContent(47, "<small class=\"text-muted\">Progress</small>");
            builder.OpenElement(48, "small");
            builder.AddAttribute(49, "class", "text-muted");
            builder.AddContent(50, _executionLog.ExposuresTaken);
            builder.AddContent(51, " / ");
            builder.AddContent(52, _executionLog.ExposuresPlanned);
            builder.AddMarkupContent(53, " exposures");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "progress");
            builder.AddAttribute(57, "style", "height: 25px;");
            builder.OpenElement(58, "div");
            // The stripes and animation are always present; only the color class changes with
            // status.
            builder.AddAttribute(59, "class", "progress-bar progress-bar-striped progress-bar-animated " + GetProgressBarClass(_executionLog.Status));
            builder.AddAttribute(60, "role", "progressbar");
            // The width is formatted with the invariant culture so CSS always gets a dot decimal
            // separator. For 1 of 3 exposures this is about "width: 33.33…%", while the label
            // below prints "33" in the current culture.
            builder.AddAttribute(61, "style", "width: " + GetProgressPercentage().ToString(CultureInfo.InvariantCulture) + "%");
            // The ARIA values carry the raw exposure counts, not the percentage.
            builder.AddAttribute(62, "aria-valuenow", _executionLog.ExposuresTaken);
            builder.AddAttribute(63, "aria-valuemin", "0");
            builder.AddAttribute(64, "aria-valuemax", _executionLog.ExposuresPlanned);
            builder.AddContent(65, GetProgressPercentage().ToString("F0"));
            builder.AddMarkupContent(66, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Filter
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "mb-3");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "d-flex align-items-center");
            builder.AddMarkupContent(71, "<i class=\"bi bi-funnel-fill me-2 text-primary\"></i>");
            builder.AddMarkupContent(72, "<span class=\"fw-bold\">Filter:</span>");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "badge bg-primary ms-2");
            builder.AddContent(75, _activeSession.Filter);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Conditions
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "row g-2 mb-3");
            // Each condition cell renders only when its average is present, so this row can be
            // empty.
            if (_executionLog.AverageTemperature.HasValue)
            {
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "col-6");
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "d-flex align-items-center");
                builder.AddMarkupContent(82, "<i class=\"bi bi-thermometer-half me-2 text-info\"></i>");
                builder.OpenElement(83, "small");
                builder.AddMarkupContent(84, "<strong>Temp:</strong> ");
                builder.AddContent(85, _executionLog.AverageTemperature.Value.ToString("F1"));
                builder.AddMarkupContent(86, "°C");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            if (_executionLog.AverageGuideRms.HasValue)
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "col-6");
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "d-flex align-items-center");
                builder.AddMarkupContent(91, "<i class=\"bi bi-crosshair me-2 text-warning\"></i>");
                builder.OpenElement(92, "small");
                builder.AddMarkupContent(93, "<strong>Guide RMS:</strong> ");
                builder.AddContent(94, _executionLog.AverageGuideRms.Value.ToString("F2"));
                builder.AddMarkupContent(95, "\"");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Timing
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "mb-3");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "row g-2");
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "col-6");
            builder.OpenElement(102, "small");
            builder.AddAttribute(103, "class", "text-muted");
            builder.AddMarkupContent(104, "<i class=\"bi bi-clock me-1\"></i> Started: ");
            // Timestamps are converted to the local time zone of the process running the component
            // before short date and time formatting.
            var startedLocal = _executionLog.StartedAt.ToLocalTime();
            builder.AddContent(105, startedLocal.ToShortDateString());
            builder.AddContent(106, " ");
            builder.AddContent(107, startedLocal.ToShortTimeString());
            builder.CloseElement();
            builder.CloseElement();
            // A finished log shows its completion time. A log still in progress shows a live
            // elapsed time instead, recomputed on each render.
            if (_executionLog.CompletedAt.HasValue)
            {
                var completedLocal = _executionLog.CompletedAt.Value.ToLocalTime();
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "col-6");
                builder.OpenElement(110, "small");
                builder.AddAttribute(111, "class", "text-muted");
                builder.AddMarkupContent(112, "<i class=\"bi bi-check-circle me-1\"></i> Completed: ");
                builder.AddContent(113, completedLocal.ToShortDateString());
                builder.AddContent(114, " ");
                builder.AddContent(115, completedLocal.ToShortTimeString());
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "col-6");
                builder.OpenElement(118, "small");
                builder.AddAttribute(119, "class", "text-muted");
                builder.AddMarkupContent(120, "<i class=\"bi bi-hourglass-split me-1\"></i> Elapsed: ");
                builder.AddContent(121, GetElapsedTime());
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Success rate
            if ((_executionLog.FailedExposures.HasValue && _executionLog.FailedExposures.Value > 0)
                || _executionLog.Status == ESessionExecutionStatus.Completed)
            {
                builder.OpenElement(122, "div");
                // The same rate threshold picks both the alert color and the badge color, so the
                // two always agree.
                builder.AddAttribute(123, "class", "alert alert-" + GetSuccessRateAlertClass() + " mb-0");
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "d-flex justify-content-between align-items-center");
                builder.AddMarkupContent(126, "<span><i class=\"bi bi-graph-up me-2\"></i> <strong>Success Rate:</strong></span>");
                builder.OpenElement(127, "span");
                builder.AddAttribute(128, "class", "badge bg-" + GetSuccessRateAlertClass());
                builder.AddContent(129, _executionLog.SuccessRate.ToString("F1"));
                builder.AddMarkupContent(130, "%");
                builder.CloseElement();
                builder.CloseElement();
                if (_executionLog.FailedExposures.HasValue && _executionLog.FailedExposures.Value > 0)
                {
                    builder.OpenElement(131, "small");
                    builder.AddAttribute(132, "class", "d-block mt-1");
                    builder.AddContent(133, _executionLog.FailedExposures.Value);
                    builder.AddMarkupContent(134, " failed exposure(s)");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Error
            if (!string.IsNullOrEmpty(_executionLog.ErrorMessage))
            {
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "alert alert-danger mb-0 mt-3");
                builder.AddMarkupContent(137, "<i class=\"bi bi-exclamation-triangle me-2\"></i>");
                builder.AddMarkupContent(138, "<strong>Error:</strong> ");
                builder.AddContent(139, _executionLog.ErrorMessage);
                builder.CloseElement();
            }
        }
        else
        {
            // Also reached when a session is running but has no qualifying log, because the
            // details need both objects.
            builder.AddMarkupContent(140, "<div class=\"text-center text-muted p-4\"><i class=\"bi bi-moon-stars fs-1 mb-3 d-block\"></i> <p class=\"mb-0\">No active imaging session</p> <small>Sessions will appear here when they start</small></div>");
        }
        builder.CloseElement();

        // Footer
        if (_hasActiveSession)
        {
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "card-footer");
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "d-flex justify-content-between align-items-center");
            builder.AddMarkupContent(145, "<small class=\"text-muted\"><i class=\"bi bi-arrow-clockwise me-1\"></i> Auto-refresh every 10s</small>");
            builder.OpenElement(146, "button");
            builder.AddAttribute(147, "class", "btn btn-sm btn-outline-primary");
            // Bound through EventCallback with this component as receiver, so Blazor re-renders
            // after RefreshStatus completes without an explicit StateHasChanged.
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshStatus));
            builder.AddMarkupContent(149, "<i class=\"bi bi-arrow-clockwise me-1\"></i> Refresh Now");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs the first load, then starts polling. Blazor renders once while the load awaits, which
    /// shows the spinner, and again when this method completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadActiveSessionAsync();

        // Without this check, a component removed during the first load would create a timer that
        // Dispose has already missed, and it would keep calling the APIs.
        if (_disposed)
            return;

        // Refresh every 10 seconds
        _refreshTimer = new System.Threading.Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                await LoadActiveSessionAsync();
                StateHasChanged();
            });
        }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Reloads when either filter id is set. Because this also runs after OnInitializedAsync, the
    /// first render with an id set performs two loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (ObservatoryId.HasValue || EquipmentId.HasValue)
        {
            await LoadActiveSessionAsync();
        }
    }

    private async Task LoadActiveSessionAsync()
    {
        // Set first so a render that happens mid-load, such as after the synchronous part of a
        // button click, shows the spinner.
        _loading = true;
        try
        {
            // The date passed to the API is the UTC calendar date, not the local one.
            var today = DateTime.UtcNow.Date;

            // Get today's sessions
            var sessions = await ScheduledSessionApi.GetSessionsByDateAsync(today);
            
            var now = DateTime.UtcNow;

            // Find currently running session. A session carries no observatory or equipment id,
            // so a set id is matched against the session's scheduled target.
            ScheduledSessionDto? running = null;
            // The bounds are inclusive at both ends, so a session whose end time equals now still
            // counts. Sessions are checked in the order the API returns them, and the first match
            // wins.
            foreach (var s in sessions.Where(s => s.StartTimeUtc <= now && s.EndTimeUtc >= now))
            {
                if (ObservatoryId.HasValue || EquipmentId.HasValue)
                {
                    // A missing target skips the session. A target is kept only if every set id
                    // equals the target's own id.
                    var target = await ScheduledTargetApi.GetScheduledTargetByIdAsync(s.ScheduledTargetId);
                    if (target == null || (ObservatoryId.HasValue && target.ObservatoryId != ObservatoryId)
                        || (EquipmentId.HasValue && target.EquipmentId != EquipmentId))
                        continue;
                }
                running = s;
                break;
            }
            _activeSession = running;

            if (_activeSession != null)
            {
                // Get execution log for this session
                var logs = await SessionExecutionApi.GetExecutionLogsBySessionAsync(_activeSession.Id);
                // A log qualifies if it is still running, or completed less than five minutes ago.
                // For example, one completed at 14:00 UTC qualifies until 14:05. It also stays
                // visible only while its session's scheduled window still covers now, because of
                // the filter above.
                _executionLog = logs.FirstOrDefault(l => l.IsRunning || 
                    (l.CompletedAt.HasValue && l.CompletedAt.Value > DateTime.UtcNow.AddMinutes(-5)));
                
                // A session in its window with no qualifying log leaves _activeSession set but
                // _hasActiveSession false. The card then uses grey styling and the empty-state
                // body.
                _hasActiveSession = _executionLog != null;
            }
            else
            {
                // Both fields are cleared so the details and LIVE badge of a session that has
                // ended do not linger.
                _hasActiveSession = false;
                _executionLog = null;
            }
        }
        catch (Exception ex)
        {
            // On any failure the error goes to the console. _activeSession, _executionLog and
            // _hasActiveSession keep the values from the last successful load, so the card keeps
            // showing that data.
            Console.WriteLine($"Error loading active session: {ex.Message}");
        }
        finally
        {
            // Runs on success and on failure, so the spinner never stays on after a load attempt.
            _loading = false;
        }
    }

    /// <summary>
    /// Handler for "Refresh Now". It only reloads, since the EventCallback binding triggers the
    /// re-render.
    /// </summary>
    private async Task RefreshStatus()
    {
        await LoadActiveSessionAsync();
    }

    /// <summary>
    /// Returns 0 when there is no log or nothing is planned, which avoids dividing by zero.
    /// Otherwise the double cast keeps the fraction, e.g. 12 of 40 gives 30.
    /// </summary>
    private double GetProgressPercentage()
    {
        if (_executionLog == null || _executionLog.ExposuresPlanned == 0)
            return 0;

        return (double)_executionLog.ExposuresTaken / _executionLog.ExposuresPlanned * 100;
    }

    /// <summary>
    /// Without a log it returns "0:00". Otherwise it formats time since StartedAt as hours:mm:ss
    /// using only the Hours part, so whole days are not shown: 1 day 2 h 5 min 9 s prints
    /// "2:05:09".
    /// </summary>
    private string GetElapsedTime()
    {
        if (_executionLog == null)
            return "0:00";

        var elapsed = DateTime.UtcNow - _executionLog.StartedAt;
        return $"{elapsed.Hours}:{elapsed.Minutes:D2}:{elapsed.Seconds:D2}";
    }

    /// <summary>
    /// The fallback "bg-secondary" covers any status not listed, matching Pending's color.
    /// </summary>
    private string GetStatusBadgeClass(ESessionExecutionStatus status)
    {
        return status switch
        {
            ESessionExecutionStatus.Pending => "bg-secondary",
            ESessionExecutionStatus.Initializing => "bg-info",
            ESessionExecutionStatus.Slewing => "bg-primary",
            ESessionExecutionStatus.PlateSolving => "bg-warning",
            ESessionExecutionStatus.Imaging => "bg-success",
            ESessionExecutionStatus.Completed => "bg-success",
            ESessionExecutionStatus.Failed => "bg-danger",
            ESessionExecutionStatus.Aborted => "bg-warning",
            ESessionExecutionStatus.TimedOut => "bg-danger",
            _ => "bg-secondary"
        };
    }

    /// <summary>
    /// Only Completed, Imaging, Failed and Aborted get their own bar color. TimedOut and the other
    /// phases fall through to "bg-primary".
    /// </summary>
    private string GetProgressBarClass(ESessionExecutionStatus status)
    {
        return status switch
        {
            ESessionExecutionStatus.Completed => "bg-success",
            ESessionExecutionStatus.Imaging => "bg-success",
            ESessionExecutionStatus.Failed => "bg-danger",
            ESessionExecutionStatus.Aborted => "bg-warning",
            _ => "bg-primary"
        };
    }

    /// <summary>
    /// Returns only the specific icon class; the render step prepends "e-icons" and appends the
    /// margin class.
    /// </summary>
    private string GetStatusIconCss(ESessionExecutionStatus status)
    {
        return status switch
        {
            ESessionExecutionStatus.Pending => "e-pause",
            ESessionExecutionStatus.Initializing => "e-play",
            ESessionExecutionStatus.Slewing => "e-location",
            ESessionExecutionStatus.PlateSolving => "e-target",
            ESessionExecutionStatus.Imaging => "e-image",
            ESessionExecutionStatus.Completed => "e-check",
            ESessionExecutionStatus.Failed => "e-close",
            ESessionExecutionStatus.Aborted => "e-warning",
            ESessionExecutionStatus.TimedOut => "e-warning",
            _ => "e-info"
        };
    }

    /// <summary>
    /// Thresholds are inclusive lower bounds: 95 and above is success, 80 to under 95 is info, 60
    /// to under 80 is warning, below 60 is danger. For example, 80.0 maps to info and 59.9 to
    /// danger.
    /// </summary>
    private string GetSuccessRateAlertClass()
    {
        if (_executionLog == null)
            return "secondary";

        var rate = _executionLog.SuccessRate;
        return rate >= 95 ? "success" :
               rate >= 80 ? "info" :
               rate >= 60 ? "warning" : "danger";
    }

    /// <summary>
    /// Called by the renderer when the component is removed.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        // Disposing the timer stops further ticks, but a callback already running may still finish
        // its load and render call. The null check covers disposal before the timer was ever
        // created.
        _refreshTimer?.Dispose();
    }
}
