/*
 * A target left out of a preview, with a short reason, a longer explanation, its position,
 * altitude and moon data, and the parts of its score.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewSkippedTargetDto
{
    public List<AltitudeDataPoint> AltitudeData { get; set; } = new();
    public double DecDegrees { get; set; }
    public string DetailedExplanation { get; set; } = string.Empty;
    public double? MaxAltitude { get; set; }
    public double? MoonDistanceAtTransit { get; set; }
    public int? PanelNumber { get; set; }
    public double? PriorityScore { get; set; }
    public double RaHours { get; set; }
    public string Reason { get; set; } = string.Empty;
    public List<SchedulerScoreContributionDto> ScoreBreakdown { get; set; } = new();
    public Guid TargetId { get; set; }
    public string? TargetName { get; set; }
    /// <summary>
    /// Name and score of the target that was chosen instead; either may be null.
    /// </summary>
    public string? WinningTargetName { get; set; }
    public double? WinningTargetScore { get; set; }
}
