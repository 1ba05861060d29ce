/*
 * One criterion's part in a score: the fields of SchedulerWeightedCriterionDto plus the raw value,
 * the normalised and weighted scores, and a display string.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerScoreContributionDto
{
    public string DisplayValue { get; set; } = string.Empty;
    public double? FullScoreThreshold { get; set; }
    public SchedulerWeightedMetric Metric { get; set; }
    public double NormalizedScore { get; set; }
    public bool PreferHigherValues { get; set; }
    public double Value { get; set; }
    public double Weight { get; set; }
    public double WeightedScore { get; set; }
    public double? ZeroScoreThreshold { get; set; }
}
