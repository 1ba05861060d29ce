using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewSessionDto
{
    public IEnumerable<AltitudeDataPoint> AltitudeData { get; set; }
    public double AverageAltitude { get; set; }
    public double DecDegrees { get; set; }
    public double DurationMinutes { get; set; }
    public string? EffectiveFilterName { get; set; }
    public string? EndTimeLocal { get; set; }
    public DateTime? EndTimeUtc { get; set; }
    public string? ExposurePlan { get; set; }
    public List<string> FilterProgressList { get; set; } = new();
    public IEnumerable<AltitudeDataPoint> FullNightAltitudeData { get; set; }
    public bool HasMeridianFlip { get; set; }
    public DateTime? MeridianFlipEndUtc { get; set; }
    public DateTime? MeridianFlipStartUtc { get; set; }
    public double MoonDistance { get; set; }
    public double MoonIllumination { get; set; }
    public Guid? PanelId { get; set; }
    public bool PanelNumber { get; set; }
    public double PriorityScore { get; set; }
    public double RaHours { get; set; }
    public double? RequiredMoonDistance { get; set; }
    public string? SelectionReason { get; set; }
    public string? StartTimeLocal { get; set; }
    public DateTime? StartTimeUtc { get; set; }
    public Guid? TargetId { get; set; }
    public string? TargetName { get; set; }
    public double? TransitTimeLocal { get; set; }
    public DateTime? TransitTimeUtc { get; set; }
}
