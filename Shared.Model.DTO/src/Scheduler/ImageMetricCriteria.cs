/*
 * Settings for one metric in CalculateAutoScore, which skips the metric unless IsEnabled is set,
 * Weight is above zero and MetricKey is not blank.
 */
namespace Shared.Model.DTO.Scheduler;

public class ImageMetricCriteria
{
    public double AllowedDeviationPercent { get; set; }
    public double BadThreshold { get; set; }
    public double GoodThreshold { get; set; }
    public bool IsEnabled { get; set; }
    public string MetricKey { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to HigherIsBetter, and any value other than LowerIsBetter is scored as
    /// higher-is-better.
    /// </summary>
    public ImageMetricTrend Trend { get; set; }
    public bool UseDeviationScoring { get; set; }
    public double Weight { get; set; }
}
