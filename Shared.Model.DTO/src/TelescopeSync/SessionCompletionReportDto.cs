
namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// Complete session report sent when telescope finishes imaging session
    /// Sent when session ends (planned completion, user abort, error)
    /// </summary>
    public class SessionCompletionReportDto
    {
        /// <summary>
        /// Session ID (matches export)
        /// </summary>
        public Guid SessionId { get; set; }

        /// <summary>
        /// Client that ran the session
        /// </summary>
        public Guid ClientId { get; set; }

        /// <summary>
        /// Client name
        /// </summary>
        public string ClientName { get; set; } = string.Empty;

        /// <summary>
        /// Session start time (UTC)
        /// </summary>
        public DateTime SessionStartTime { get; set; }

        /// <summary>
        /// Session end time (UTC)
        /// </summary>
        public DateTime SessionEndTime { get; set; }

        /// <summary>
        /// Session completion time (UTC)
        /// </summary>
        public DateTime CompletedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Total session duration in minutes
        /// </summary>
        public double TotalDurationMinutes { get; set; }

        /// <summary>
        /// Actual imaging time in minutes
        /// </summary>
        public double ActualImagingTimeMinutes { get; set; }

        /// <summary>
        /// Overhead time (slewing, focusing, dithering, etc.) in minutes
        /// </summary>
        public double OverheadTimeMinutes { get; set; }

        /// <summary>
        /// Final progress report for each target
        /// </summary>
        public List<TargetProgressUpdateDto> TargetSummaries { get; set; } = [];

        /// <summary>
        /// Session statistics
        /// </summary>
        public int TargetsCompleted { get; set; }
        /// <summary>
        /// Session totals are sent as plain counts and are not derived from TargetSummaries, so the
        /// two can diverge if the sender fills them separately.
        /// </summary>
        public int TargetsSkipped { get; set; }
        public int TotalExposures { get; set; }
        /// <summary>
        /// Rejected exposures are reported apart from TotalExposures; this type does not fix
        /// whether the total includes them.
        /// </summary>
        public int RejectedExposures { get; set; }

        /// <summary>
        /// Total data captured in bytes
        /// </summary>
        public long TotalDataSizeBytes { get; set; }

        /// <summary>
        /// Detailed session log
        /// </summary>
        public List<SessionLogEntryDto> Log { get; set; } = [];

        /// <summary>
        /// List of image file paths for validation
        /// </summary>
        public List<string> ImageFiles { get; set; } = [];
    }
}
