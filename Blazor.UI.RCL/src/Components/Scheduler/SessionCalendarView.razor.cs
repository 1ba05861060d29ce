/*
 * Shows scheduled imaging sessions in a Syncfusion scheduler and switches to a per-date detail
 * view when one is clicked. On every parameter update, OnParametersSet rebuilds the appointment
 * list from AllSessions. Each session becomes an appointment whose times are converted from UTC to
 * local and whose colour comes from its filter name. Rendering paints each event in that colour
 * and the built-in popup is suppressed. A click records the session, gathers the sessions sharing
 * its date, hides the calendar and notifies the parent, while ClearSelection and ToggleCalendar
 * switch back.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.Calendars;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SessionCalendarView : ApplicationComponentBase
{
    /// <summary>
    /// Row shape bound to the scheduler; SessionData keeps the source DTO so a clicked event can
    /// reach back to the full session.
    /// </summary>
    public class SessionAppointment
    {
        public Guid Id { get; set; }
        public string? Subject { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string? Description { get; set; }
        public bool IsAllDay { get; set; }
        public ScheduledSessionDto? SessionData { get; set; }
        public string? FilterColor { get; set; }
        public string? Status { get; set; }
    }

    [Parameter, EditorRequired] public List<ScheduledSessionDto> AllSessions { get; set; } = new();
    [Parameter] public EventCallback<ScheduledSessionDto> OnSessionSelected { get; set; }
    [Parameter] public EventCallback<ScheduledTargetDto> OnTargetEdit { get; set; }
    [Parameter] public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }
    [Parameter] public EventCallback<Guid> OnViewSessions { get; set; }
    [Parameter] public Dictionary<Guid, DeepSkyObjectDto> DSOData { get; set; } = new();
    [Parameter] public Dictionary<Guid, ScheduledTargetDto> ScheduledTargetsData { get; set; } = new();
    [Parameter] public Dictionary<Guid, BatchChartDataResponseDto> ChartDataByTarget { get; set; } = new();
    [Parameter] public double ImagingEfficiency { get; set; } = 75.0;
    
    /// <summary>
    /// Replaced with a fresh list on each event click and emptied in place by ClearSelection;
    /// entries are ordered by UTC start time.
    /// </summary>
    private List<ScheduledSessionDto> _sessionsForSelectedDate = new();
    private List<SessionAppointment>? _appointments;
    private DateTime? _selectedDate;
    private ScheduledSessionDto? _selectedSession;
    private bool _isInitialized;
    private bool _showCalendar = true;
    private View _currentView = View.Month;
    
    protected override void OnInitialized()
    {
        _isInitialized = false;
    }
    
    protected override void OnParametersSet()
    {
        // Appointments are rebuilt on every parameter update, so changes the parent makes to
        // AllSessions reach the calendar without any other call.
        if (AllSessions != null && DSOData != null && ScheduledTargetsData != null)
        {
            LoadAppointments();
            _isInitialized = true;
        }
    }
    
    private void LoadAppointments()
    {
        // A missing or empty session list yields an empty list rather than null, so the scheduler
        // still gets a data source.
        if (AllSessions == null || !AllSessions.Any())
        {
            _appointments = new List<SessionAppointment>();
            return;
        }
        
        // Sessions hold UTC times but the scheduler shows local wall-clock times, so both ends go
        // through ToLocalTime; the subject reads like "M42 - Ha" and the description rounds
        // duration to whole minutes.
        _appointments = AllSessions.Select(session => new SessionAppointment
        {
            Id = session.Id,
            Subject = $"{session.TargetName} - {session.EffectiveFilterName}",
            StartTime = session.StartTimeUtc.ToLocalTime(),
            EndTime = session.EndTimeUtc.ToLocalTime(),
            Description = $"Target: {session.TargetName}\nFilter: {session.EffectiveFilterName}\n" +
                         $"Duration: {session.PlannedDurationMinutes:F0} min\nStatus: {session.Status}",
            IsAllDay = false,
            SessionData = session,
            FilterColor = GetFilterColor(session.EffectiveFilterName),
            Status = session.Status
        }).ToList();
    }
    
    private void OnEventRendered(EventRenderedArgs<SessionAppointment> args)
    {
        if (args?.Data != null)
        {
            // Set event color based on filter if available
            if (args.Data.FilterColor != null && args.Attributes != null)
            {
                // The inline style replaces the scheduler's default event colour with the filter
                // colour for both fill and border.
                args.Attributes["style"] = $"background-color: {args.Data.FilterColor}; border-color: {args.Data.FilterColor};";
            }
        }
    }
    
    private void OnPopupOpen(PopupOpenEventArgs<SessionAppointment> args)
    {
        // Cancel default popup to show our custom UI
        args.Cancel = true;
    }
    
    private async Task OnEventClick(EventClickArgs<SessionAppointment> args)
    {
        _selectedSession = args.Event.SessionData;
        // Grouping keys on the date part of SessionDate, not on the converted start time, so all
        // sessions sharing that date are listed together even if their local start times fall on
        // different days.
        _selectedDate = _selectedSession!.SessionDate.Date;
        
        // Load all sessions for selected date
        _sessionsForSelectedDate = AllSessions
            .Where(s => s.SessionDate.Date == _selectedDate.Value)
            .OrderBy(s => s.StartTimeUtc)
            .ToList();
        
        // Hide calendar to show session details
        _showCalendar = false;
        
        // Notify parent
        await OnSessionSelected.InvokeAsync(_selectedSession);
        
        // Forces a re-render after the awaited callback so the hidden calendar and the new
        // per-date list show up.
        StateHasChanged();
    }
    
    private void ClearSelection()
    {
        _selectedDate = null;
        _selectedSession = null;
        _sessionsForSelectedDate.Clear();
        _showCalendar = true;
        // Resetting both selections and showing the calendar returns the view to its state before
        // any click.
        StateHasChanged();
    }
    
    private void ToggleCalendar()
    {
        _showCalendar = !_showCalendar;
        StateHasChanged();
    }
    
    /// <summary>
    /// These lookups return null for an id missing from the parameter dictionaries instead of
    /// throwing, so callers must handle absent targets.
    /// </summary>
    private DeepSkyObjectDto? GetDSO(Guid targetId)
    {
        return DSOData.GetValueOrDefault(targetId);
    }
    
    private ScheduledTargetDto? GetScheduledTarget(Guid targetId)
    {
        return ScheduledTargetsData.GetValueOrDefault(targetId);
    }
    
    private BatchChartDataResponseDto? GetChartData(Guid targetId)
    {
        return ChartDataByTarget.GetValueOrDefault(targetId);
    }
    
    /// <summary>
    /// Matching is exact and case-sensitive: "Ha" maps to dark red, but "ha" or "H-alpha" falls
    /// through to the indigo default, so every session still gets a colour.
    /// </summary>
    private string GetFilterColor(string filter)
    {
        // Filter color mapping
        return filter switch
        {
            "Ha" => "#8B0000", // Dark Red
            "OIII" => "#00CED1", // Dark Turquoise
            "SII" => "#FFB84D", // Orange
            "R" => "#FF0000", // Red
            "G" => "#00FF00", // Green
            "B" => "#0000FF", // Blue
            "L" => "#808080", // Gray
            "RGB" => "#FF00FF", // Magenta
            _ => "#6366F1" // Indigo default
        };
    }
}
