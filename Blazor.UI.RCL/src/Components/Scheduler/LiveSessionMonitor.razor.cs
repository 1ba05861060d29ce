/*
 * Shows the imaging session chosen by the parameters and keeps it up to date. On initialization it
 * loads the status for the given observatory and equipment pair, or else the first active session.
 * While that first load runs it shows a spinner. Afterwards it shows an info alert when there is
 * no active session, or a status card followed by a recent-captures table. After the first load a
 * timer reloads the status every RefreshIntervalSeconds and asks for a re-render through
 * InvokeAsync. Dispose stops the timer and sets a flag that keeps a timer from starting after
 * disposal.
 */
using Blazor.Services.Api.Scheduler;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Component for monitoring a running imaging session in real-time
/// </summary>
public class LiveSessionMonitor : ApplicationComponentBase
{
    /// <summary>
    /// Declared nullable, but LoadSessionStatusAsync dereferences Logger and SessionMonitorApi with
    /// the null-forgiving operator, so it relies on injection supplying both.
    /// </summary>
    [Inject] private ILogger<LiveSessionMonitor>? Logger { get; set; }
    [Inject] private ISessionMonitorApiService? SessionMonitorApi { get; set; }
    [Inject] private IStringLocalizer<AppRes>? localizer { get; set; }
    
    /// <summary>
    /// Observatory ID to monitor
    /// </summary>
    [Parameter]
    public Guid? ObservatoryId { get; set; }
    
    /// <summary>
    /// Equipment ID to monitor
    /// </summary>
    [Parameter]
    public Guid? EquipmentId { get; set; }
    
    /// <summary>
    /// Auto-refresh interval in seconds
    /// </summary>
    [Parameter]
    public int RefreshIntervalSeconds { get; set; } = 5;
    
    /// <summary>
    /// Latest loaded status, written only by LoadSessionStatusAsync and read by the render methods.
    /// It stays null until a load succeeds, and is null when no session comes back. A failed load
    /// leaves the previous value in place.
    /// </summary>
    private SessionStatusDto? _sessionStatus;
    /// <summary>
    /// Created once by StartAutoRefresh after the first load; its callback runs on a thread-pool
    /// thread, not the renderer's dispatcher.
    /// </summary>
    private Timer? _refreshTimer;
    /// <summary>
    /// Set by Dispose and checked after the initial await, so a component disposed while its first
    /// load was pending never starts a timer.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Starts true so the first render shows the spinner. The finally block of every load clears
    /// it, so a failed load also ends the spinner. It is never set back to true, so later refreshes
    /// keep the current content on screen.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the diff can match frames between
    /// renders. Branch conditions must not compute or shift them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "live-session-monitor");

        if (_loading)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "text-center p-4");
            builder.OpenComponent<AstroSpinner>(4);
            builder.AddComponentParameter(5, "Size", AstroSpinner.SpinnerSize.Small);
            builder.AddComponentParameter(6, "ShowTitle", false);
            builder.AddComponentParameter(7, "Message", "Loading...");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_sessionStatus == null || !_sessionStatus.IsActive)
        {
            builder.AddMarkupContent(8,
                "<div class=\"alert alert-info\"><i class=\"bi bi-info-circle me-2\"></i>\r\n" +
                "            No active imaging session. Start a session from NINA to see live status.\r\n" +
                "        </div>");
        }
        else
        {
            // The card is always rendered here; RenderRecentImages may add nothing when there are
            // no images.
            RenderSessionCard(builder, _sessionStatus);
            RenderRecentImages(builder, _sessionStatus);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Most values come from the status argument, but the badge class and last-activity text read
    /// the _sessionStatus field. They agree only because BuildRenderTree passes that same field in.
    /// </summary>
    private void RenderSessionCard(RenderTreeBuilder builder, SessionStatusDto status)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mb-3");

        // Header with session name and status badge
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header d-flex justify-content-between align-items-center");
        builder.OpenElement(4, "div");
        builder.AddMarkupContent(5,
            "<h5 class=\"mb-0\"><i class=\"bi bi-broadcast me-2 text-success\"></i>\r\n" +
            "                        Live Session\r\n" +
            "                    </h5>\r\n                    ");
        builder.OpenElement(6, "small");
        builder.AddAttribute(7, "class", "text-muted");
        builder.AddContent(8, status.ObservatoryName);
        builder.AddContent(9, " - ");
        builder.AddContent(10, status.EquipmentName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n                ");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "text-end");
        builder.OpenElement(14, "span");
        // The badge text is the raw Status string, and its colour comes from matching that same
        // string in GetStatusBadgeClass.
        builder.AddAttribute(15, "class", "badge " + GetStatusBadgeClass());
        builder.AddContent(16, status.Status);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n            ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "card-body");

        // Current target and exposure
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "row");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "col-md-6");
        builder.AddMarkupContent(24, "<h6>Current Target</h6>\r\n                        ");
        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "mb-1 fw-bold");
        // A null target name shows "None". The panel line below is omitted for a null or empty
        // name.
        builder.AddContent(27, status.CurrentTargetName ?? "None");
        builder.CloseElement();
        if (!string.IsNullOrEmpty(status.CurrentPanelName))
        {
            builder.OpenElement(28, "small");
            builder.AddAttribute(29, "class", "text-muted");
            builder.AddContent(30, status.CurrentPanelName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n                    ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-md-6");
        builder.AddMarkupContent(34, "<h6>Current Exposure</h6>\r\n                        ");
        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "mb-1");
        builder.OpenElement(37, "span");
        builder.AddAttribute(38, "class", "badge bg-secondary me-2");
        builder.AddContent(39, status.CurrentFilter);
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n                            ");
        builder.AddContent(41, status.CurrentExposureTimeSeconds);
        builder.AddMarkupContent(42, "s\r\n                        ");
        builder.CloseElement();
        builder.AddMarkupContent(43, "\r\n                        ");
        builder.OpenElement(44, "small");
        builder.AddAttribute(45, "class", "text-muted");
        builder.AddContent(46, status.CurrentOperation);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(47, "\r\n                \r\n                \r\n                ");

        // Goal progress
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "mt-3");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "d-flex justify-content-between mb-1");
        builder.AddMarkupContent(52, "<span>Goal Progress</span>\r\n                        ");
        builder.OpenElement(53, "span");
        builder.AddContent(54, status.CurrentGoalCompleted);
        builder.AddContent(55, " / ");
        builder.AddContent(56, status.CurrentGoalTotal);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\r\n                    ");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "progress");
        builder.AddAttribute(60, "style", "height: 20px;");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "progress-bar");
        builder.AddAttribute(63, "role", "progressbar");
        // The bar width, the aria value and the label all use CurrentGoalProgressPercent, so 42
        // gives "width: 42%" and the text "42%".
        builder.AddAttribute(64, "style", "width: " + status.CurrentGoalProgressPercent.ToString() + "%");
        builder.AddAttribute(65, "aria-valuenow", status.CurrentGoalProgressPercent);
        builder.AddAttribute(66, "aria-valuemin", "0");
        builder.AddAttribute(67, "aria-valuemax", "100");
        builder.AddContent(68, status.CurrentGoalProgressPercent);
        builder.AddMarkupContent(69, "%\r\n                        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n                \r\n                \r\n                ");

        // Session totals
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "row mt-3");

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "col-4 text-center");
        builder.OpenElement(75, "h4");
        builder.AddAttribute(76, "class", "mb-0");
        builder.AddContent(77, status.TotalExposuresTaken);
        builder.CloseElement();
        builder.AddMarkupContent(78, "\r\n                        ");
        builder.AddMarkupContent(79, "<small class=\"text-muted\">Exposures</small>");
        builder.CloseElement();
        builder.AddMarkupContent(80, "\r\n                    ");

        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "col-4 text-center");
        builder.OpenElement(83, "h4");
        builder.AddAttribute(84, "class", "mb-0");
        builder.AddContent(85, status.TotalImagingTimeFormatted);
        builder.CloseElement();
        builder.AddMarkupContent(86, "\r\n                        ");
        builder.AddMarkupContent(87, "<small class=\"text-muted\">Imaging Time</small>");
        builder.CloseElement();
        builder.AddMarkupContent(88, "\r\n                    ");

        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "col-4 text-center");
        builder.OpenElement(91, "h4");
        builder.AddAttribute(92, "class", "mb-0");
        // Computed at render time against the current clock, so the text only changes when a
        // refresh triggers a re-render.
        builder.AddContent(93, FormatLastActivity());
        builder.CloseElement();
        builder.AddMarkupContent(94, "\r\n                        ");
        builder.AddMarkupContent(95, "<small class=\"text-muted\">Last Activity</small>");
        builder.CloseElement();

        builder.CloseElement();

        // Last error
        if (!string.IsNullOrEmpty(status.LastErrorMessage))
        {
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "alert alert-warning mt-3 mb-0");
            builder.AddMarkupContent(98, "<i class=\"bi bi-exclamation-triangle me-2\"></i>\r\n                        ");
            builder.AddMarkupContent(99, "<strong>Last Error:</strong> ");
            builder.AddContent(100, status.LastErrorMessage);
            builder.AddMarkupContent(101, "\r\n                        ");
            builder.OpenElement(102, "small");
            builder.AddAttribute(103, "class", "d-block text-muted");
            builder.AddContent(104, status.LastErrorAtUtc?.ToString("HH:mm:ss"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private static void RenderRecentImages(RenderTreeBuilder builder, SessionStatusDto status)
    {
        // `?.Any() != true` returns early for both a null list and an empty one, since null
        // compared with true is not equal.
        if (status.RecentImages?.Any() != true)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddMarkupContent(2,
            "<div class=\"card-header\"><h6 class=\"mb-0\"><i class=\"bi bi-images me-2\"></i>Recent Captures</h6></div>\r\n                ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body p-2");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "table-responsive");
        builder.OpenElement(7, "table");
        builder.AddAttribute(8, "class", "table table-sm table-hover mb-0");
        builder.AddMarkupContent(9,
            "<thead><tr><th>Time</th>\r\n" +
            "                                    <th>Filter</th>\r\n" +
            "                                    <th>Exp</th>\r\n" +
            "                                    <th>HFR</th>\r\n" +
            "                                    <th>Stars</th>\r\n" +
            "                                    <th>Status</th></tr></thead>\r\n                            ");
        builder.OpenElement(10, "tbody");

        // Shows at most the first ten entries, in the order the status supplies them.
        foreach (var image in status.RecentImages.Take(10))
        {
            builder.OpenElement(11, "tr");

            builder.OpenElement(12, "td");
            // Converted to the local time zone of the process running the component before
            // formatting.
            builder.AddContent(13, image.CapturedAtUtc.ToLocalTime().ToString("HH:mm:ss"));
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n                                        ");

            builder.OpenElement(15, "td");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "badge bg-info");
            builder.AddContent(18, image.Filter);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n                                        ");

            builder.OpenElement(20, "td");
            builder.AddContent(21, image.ExposureTimeSeconds);
            builder.AddContent(22, "s");
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n                                        ");

            builder.OpenElement(24, "td");
            // HFR is shown with two decimals, so 1.876 becomes "1.88"; a missing value shows "-",
            // as does a missing star count.
            builder.AddContent(25, image.HFR?.ToString("F2") ?? "-");
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                                        ");

            builder.OpenElement(27, "td");
            builder.AddContent(28, image.StarCount?.ToString() ?? "-");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                                        ");

            builder.OpenElement(30, "td");
            if (image.IsAccepted)
                builder.AddMarkupContent(31, "<i class=\"bi bi-check-circle text-success\"></i>");
            else
                builder.AddMarkupContent(32, "<i class=\"bi bi-x-circle text-danger\"></i>");
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes tbody, table, the responsive wrapper, the card body and the card, in reverse
        // order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The status loads before the timer starts, so the first tick comes a full interval after the
    /// initial data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadSessionStatusAsync();
        if (!_disposed)
            StartAutoRefresh();
    }
    
    private async Task LoadSessionStatusAsync()
    {
        try
        {
            // Both IDs must be set to target a specific pair; with only one set, the code falls
            // back to the first active session.
            if (ObservatoryId.HasValue && EquipmentId.HasValue)
            {
                _sessionStatus = await SessionMonitorApi!.GetSessionStatusAsync(
                    ObservatoryId.Value, 
                    EquipmentId.Value);
            }
            else
            {
                // Get first active session
                var activeSessions = await SessionMonitorApi!.GetActiveSessionsAsync();
                // A null list or an empty one leaves _sessionStatus null, which renders the
                // no-session alert.
                _sessionStatus = activeSessions?.FirstOrDefault();
            }
        }
        catch (Exception ex)
        {
            Logger!.LogError(ex, "Error loading session status");
        }
        finally
        {
            _loading = false;
        }
    }
    
    private void StartAutoRefresh()
    {
        // RefreshIntervalSeconds is read once here, so later parameter changes do not alter the
        // period. With the default of 5, reloads happen at 5 s, 10 s and so on after the first
        // load. A value of 0 gives one immediate reload and no repeats. The timer does not await
        // the async callback, so a load slower than the interval can overlap the next one.
        _refreshTimer = new Timer(async _ =>
        {
            await LoadSessionStatusAsync();
            // StateHasChanged must run on the renderer's dispatcher, and this callback is on a
            // thread-pool thread, so it is marshalled with InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }, null, 
        TimeSpan.FromSeconds(RefreshIntervalSeconds), 
        TimeSpan.FromSeconds(RefreshIntervalSeconds));
    }
    
    /// <summary>
    /// Null status and unlisted values fall through to the same class as "Paused".
    /// </summary>
    private string GetStatusBadgeClass() => _sessionStatus?.Status switch
    {
        "Imaging" => "bg-success",
        "Slewing" or "Centering" => "bg-info",
        "Waiting" => "bg-warning",
        "Error" => "bg-danger",
        "Paused" => "bg-secondary",
        _ => "bg-secondary"
    };
    
    /// <summary>
    /// The elapsed time is truncated to whole units: 45 s gives "45s ago", 125 s (2.08 min) gives
    /// "2m ago", and 3 h 20 m gives "3h ago". A timestamp ahead of the clock gives a negative count
    /// such as "-3s ago".
    /// </summary>
    private string FormatLastActivity()
    {
        if (_sessionStatus?.LastActivityUtc == null)
            return "-";
            
        var elapsed = DateTime.UtcNow - _sessionStatus.LastActivityUtc;
        
        if (elapsed.TotalSeconds < 60)
            return $"{(int)elapsed.TotalSeconds}s ago";
        if (elapsed.TotalMinutes < 60)
            return $"{(int)elapsed.TotalMinutes}m ago";
        
        return $"{(int)elapsed.TotalHours}h ago";
    }
    
    public void Dispose()
    {
        // The flag is set before the timer is disposed, so an initialization still awaiting its
        // first load sees it and skips StartAutoRefresh.
        _disposed = true;
        _refreshTimer?.Dispose();
    }
}
