/*
 * The direction in which a metric improves; an unset value is HigherIsBetter.
 */
namespace Shared.Model.DTO.Scheduler;

public enum ImageMetricTrend
{
    HigherIsBetter,
    LowerIsBetter
}
