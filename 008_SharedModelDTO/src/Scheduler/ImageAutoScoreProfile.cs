namespace Shared.Model.DTO.Scheduler;

public class ImageAutoScoreProfile
{
    public string? Metrics { get; set; }
    public int OneMetricPenalty { get; set; }
    public int TwoMetricPenalty { get; set; }
}
