namespace Shared.Model.DTO.Scheduler;

/// <summary>
/// One weighted criterion: the metric, its weight, its direction and optional thresholds for full
/// and zero score.
/// </summary>
public class SchedulerWeightedCriterionDto
{
    public double? FullScoreThreshold { get; set; }
    public SchedulerWeightedMetric Metric { get; set; }
    public bool PreferHigherValues { get; set; }
    public double Weight { get; set; }
    public double? ZeroScoreThreshold { get; set; }
}
