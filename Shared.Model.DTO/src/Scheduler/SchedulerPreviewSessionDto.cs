/*
 * One session in a preview: the target or panel and its position, times in UTC and local time,
 * altitude and moon data, the meridian flip window, expected exposures per filter, and the score
 * with its parts and the reason it was chosen.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewSessionDto
{
    /// <summary>
    /// Nullable, unlike StartTimeUtc and EndTimeUtc, which always hold a value.
    /// </summary>
    public DateTime? ActiveEndTimeUtc { get; set; }
    public DateTime? ActiveStartTimeUtc { get; set; }
    public List<AltitudeDataPoint> AltitudeData { get; set; } = new();
    public double AverageAltitude { get; set; }
    public double DecDegrees { get; set; }
    public double DurationMinutes { get; set; }
    public string EffectiveFilterName { get; set; } = string.Empty;
    /// <summary>
    /// Local and UTC times are stored separately; nothing in this class converts one into the
    /// other.
    /// </summary>
    public DateTime EndTimeLocal { get; set; }
    public DateTime EndTimeUtc { get; set; }
    public int EstimatedExposures { get; set; }
    public string? ExposurePlan { get; set; }
    public List<SchedulerPreviewFilterBreakdownDto> FilterBreakdown { get; set; } = new();
    public List<SchedulerPreviewFilterProgressDto> FilterProgressList { get; set; } = new();
    public string FilterSummary { get; set; } = string.Empty;
    /// <summary>
    /// A second altitude series alongside AltitudeData; both start as empty lists.
    /// </summary>
    public List<AltitudeDataPoint> FullNightAltitudeData { get; set; } = new();
    /// <summary>
    /// The flip start and end times are nullable, and this class does not tie them to this flag.
    /// </summary>
    public bool HasMeridianFlip { get; set; }
    public double MaxAltitude { get; set; }
    public DateTime? MeridianFlipEndUtc { get; set; }
    public DateTime? MeridianFlipStartUtc { get; set; }
    public double MoonDistance { get; set; }
    public double MoonIllumination { get; set; }
    public double OptimalAzimuth { get; set; }
    public Guid? PanelId { get; set; }
    public int? PanelNumber { get; set; }
    public double PlannedImagingMinutes { get; set; }
    public double PriorityScore { get; set; }
    public double RaHours { get; set; }
    public double? RequiredMoonDistance { get; set; }
    /// <summary>
    /// Carries ScheduledTargetId and TargetId as two separate values.
    /// </summary>
    public Guid ScheduledTargetId { get; set; }
    public List<SchedulerScoreContributionDto> ScoreBreakdown { get; set; } = new();
    public string? SelectionReason { get; set; }
    public DateTime StartTimeLocal { get; set; }
    public DateTime StartTimeUtc { get; set; }
    public Guid TargetId { get; set; }
    public string? TargetName { get; set; }
    public DateTime? TransitTimeLocal { get; set; }
    public DateTime? TransitTimeUtc { get; set; }
}
