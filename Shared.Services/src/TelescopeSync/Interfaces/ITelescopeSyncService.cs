namespace Shared.Services.TelescopeSync.Interfaces;

/// <summary>
/// Result of an export operation
/// </summary>
public class ExportResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int TargetCount { get; set; }
    /// <summary>
    /// Initialized empty so callers can iterate without a null check even when the export fails.
    /// </summary>
    public List<string> ExportedFiles { get; set; } = new();
    public string ExportDirectory { get; set; } = string.Empty;
    /// <summary>
    /// Left at default unless set, unlike ProcessedAt below, which defaults to the creation time in
    /// UTC.
    /// </summary>
    public DateTime ExportedAt { get; set; }
}

/// <summary>
/// Result of a file processing run
/// </summary>
public class ProcessingResult
{
    public bool Success { get; set; }
    public int FilesProcessed { get; set; }
    public int FilesSkipped { get; set; }
    public int FilesFailed { get; set; }
    public List<string> Errors { get; set; } = new();
    /// <summary>
    /// Defaults to the time the result object is created, not when processing began.
    /// </summary>
    public DateTime ProcessedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Represents the current monitoring status
/// </summary>
public class MonitoringStatus
{
    public bool IsMonitoring { get; set; }
    public string? MonitoredDirectory { get; set; }
    public DateTime? StartedAt { get; set; }
    public int FilesProcessedTotal { get; set; }
    public DateTime? LastProcessedAt { get; set; }
    /// <summary>
    /// Initialized empty so status readers need no null check before showing errors.
    /// </summary>
    public List<string> RecentErrors { get; set; } = new();
}

/// <summary>
/// Event arguments for a status update
/// </summary>
public class StatusUpdateEventArgs : EventArgs
{
    public StatusUpdateType UpdateType { get; set; } 
    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// UTC default; convert before display.
    /// </summary>
    public DateTime DetectedAt { get; set; } = DateTime.UtcNow;
}
