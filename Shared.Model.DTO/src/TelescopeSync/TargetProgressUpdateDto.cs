
namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// Progress update for a specific target
    /// Sent independently from heartbeats when target progress changes
    /// </summary>
    public class TargetProgressUpdateDto
    {
        /// <summary>
        /// Unique ID for this progress update
        /// </summary>
        public Guid UpdateId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Target that was updated
        /// </summary>
        public Guid TargetId { get; set; }

        /// <summary>
        /// Target name (for display/logging)
        /// </summary>
        public string TargetName { get; set; } = string.Empty;

        /// <summary>
        /// Timestamp of this update
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Updated target status
        /// </summary>
        public TargetStatus TargetStatus { get; set; }

        /// <summary>
        /// Completion percentage across all filters (0-100)
        /// </summary>
        public double CompletionPercentage { get; set; }

        /// <summary>
        /// Total exposures taken across all filters
        /// </summary>
        public int TotalExposuresTaken { get; set; }

        /// <summary>
        /// Total exposures planned
        /// </summary>
        public int TotalExposuresPlanned { get; set; }

        /// <summary>
        /// Total imaging time in minutes
        /// </summary>
        public double TotalImagingTimeMinutes { get; set; }

        /// <summary>
        /// Average FWHM across all exposures
        /// </summary>
        public double? AverageFwhm { get; set; }

        /// <summary>
        /// Average eccentricity across all exposures
        /// </summary>
        public double? AverageEccentricity { get; set; }

        /// <summary>
        /// Per-filter breakdown
        /// </summary>
        public List<FilterProgressDto> FilterProgress { get; set; } = [];

        /// <summary>
        /// Number of exposures rejected
        /// </summary>
        public int RejectedExposures { get; set; }

        /// <summary>
        /// Reasons for rejection (aggregated)
        /// </summary>
        public string RejectionReasons { get; set; }

        /// <summary>
        /// When this target was started (UTC)
        /// </summary>
        public DateTime? StartedAt { get; set; }

        /// <summary>
        /// When this target was completed (UTC), null if not complete
        /// </summary>
        public DateTime? CompletedAt { get; set; }
    }

    /// <summary>
    /// Progress breakdown for a specific filter
    /// </summary>
    public class FilterProgressDto
    {
        /// <summary>
        /// Per-filter share of a target's progress. Filter defaults to empty rather than null, so a
        /// missing name still groups as one key.
        /// </summary>
        public string Filter { get; set; } = string.Empty;
        public int ExposuresTaken { get; set; }
        public int ExposuresPlanned { get; set; }
        /// <summary>
        /// Time-based progress runs alongside the exposure counts; for example 90 of 180 goal
        /// minutes gives 50 percent, while the counts can differ when exposure lengths vary.
        /// </summary>
        public double CompletedTimeMinutes { get; set; }
        public double GoalTimeMinutes { get; set; }
        /// <summary>
        /// Carried as sent, not computed here, so it can disagree with CompletedTimeMinutes over
        /// GoalTimeMinutes if the sender rounds or caps it.
        /// </summary>
        public double CompletionPercentage { get; set; }
    }
}
