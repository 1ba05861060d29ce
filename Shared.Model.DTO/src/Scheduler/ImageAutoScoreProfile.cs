/*
 * Metrics that CalculateAutoScore scores, and the penalties it subtracts when only one or two of
 * them are scored.
 */
namespace Shared.Model.DTO.Scheduler;

public class ImageAutoScoreProfile
{
    public List<ImageMetricCriteria> Metrics { get; set; } = new();
    public int OneMetricPenalty { get; set; }
    public int TwoMetricPenalty { get; set; }
}
