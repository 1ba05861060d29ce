/*
 * Describes a scorable metric with its default trend and thresholds;
 * ImageGradingUtilities.MetricDefinitions holds two of these, for hfr and starCount.
 */
namespace Shared.Model.DTO.Scheduler;

public class ImageMetricDefinition
{
    public double DefaultBadThreshold { get; set; }
    public double DefaultGoodThreshold { get; set; }
    public ImageMetricTrend DefaultTrend { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
}
