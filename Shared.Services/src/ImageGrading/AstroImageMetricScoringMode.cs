namespace Shared.Services.ImageGrading;

/// <summary>
/// How a metric contributes to the 0–100 implicit score (independent of hard thresholds).
/// </summary>
public enum AstroImageMetricScoringMode
{
    /// <summary>
    /// The numeric values are explicit so stored settings keep their meaning if members are
    /// reordered.
    /// </summary>
    ThresholdOnly = 0,
    DeviationOnly = 1,
    ThresholdAndDeviation = 2,
}
