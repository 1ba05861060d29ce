using Shared.Model.DTO.Scheduler;

namespace Shared.Services.Scheduler;

/// <summary>
/// Simple result class for scheduler execution
/// </summary>
public class SchedulerRunResult
{
    /// <summary>
    /// Whether the run was successful
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Error message if the run failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// All generated sessions
    /// </summary>
    public List<ScheduledSessionDto> Sessions { get; set; } = new();

    /// <summary>
    /// Statistics about the run
    /// </summary>
    public SchedulerStatistics Statistics { get; set; } = new();
}

/// <summary>
/// Statistics from a scheduler run
/// </summary>
public class SchedulerStatistics
{
    /// <summary>
    /// Number of nights processed
    /// </summary>
    public int TotalNights { get; set; }

    /// <summary>
    /// Number of sessions generated
    /// </summary>
    public int TotalSessions { get; set; }

    /// <summary>
    /// Total planned hours
    /// </summary>
    public double TotalPlannedHours { get; set; }

    /// <summary>
    /// Sessions by filter
    /// </summary>
    public Dictionary<string, int> SessionsByFilter { get; set; } = new();

    /// <summary>
    /// Time allocated by target (in hours)
    /// </summary>
    public Dictionary<Guid, double> TimeByTarget { get; set; } = new();

    /// <summary>
    /// Number of unique targets scheduled
    /// </summary>
    public int TargetsScheduled { get; set; }
}

/// <summary>
/// Progress information during scheduling
/// </summary>
public class SchedulerProgress
{
    /// <summary>
    /// Current night being processed
    /// </summary>
    public int CurrentNight { get; set; }

    /// <summary>
    /// Total nights to process
    /// </summary>
    public int TotalNights { get; set; }

    /// <summary>
    /// Current date being processed
    /// </summary>
    public DateTime CurrentDate { get; set; }

    /// <summary>
    /// Sessions generated so far
    /// </summary>
    public int SessionsGenerated { get; set; }

    /// <summary>
    /// Current processing description
    /// </summary>
    public string? CurrentActivity { get; set; }
}
