/*
 * Plain data types for automatic image scoring: a profile holds per-metric criteria plus two
 * integer penalties, and a result records score, acceptance, band and any hard rejection.
 */
using Shared.Model.DTO.Scheduler;

namespace Shared.Services.ImageGrading;

public sealed class AstroImageAutoScoreProfile
{
    public List<AstroImageMetricCriteria> Metrics { get; set; } = new();
    public int OneMetricPenalty { get; set; } = 10;
    public int TwoMetricPenalty { get; set; } = 25;
}

public sealed class AstroImageMetricCriteria
{
    public string MetricKey { get; set; } = string.Empty;
    public bool IsEnabled { get; set; } = true;
    public double Weight { get; set; }
    public ImageMetricTrend Trend { get; set; }
    public double GoodThreshold { get; set; }
    public double BadThreshold { get; set; }
    /// <summary>
    /// Threshold scoring defaults to on and deviation scoring to off; the two are separate flags,
    /// so both can be set together.
    /// </summary>
    public bool UseThresholdScoring { get; set; } = true;
    public bool UseDeviationScoring { get; set; }
    public double AllowedDeviationPercent { get; set; }
    public AstroImageMetricScoringMode? ScoringMode { get; set; }
    public bool HardRejectEnabled { get; set; }
    public double? HardRejectThreshold { get; set; }
    public AstroImageMetricHardRejectDirection? HardRejectDirection { get; set; }
}

public sealed class AstroImageGradeEvaluationResult
{
    public int? Score { get; init; }
    /// <summary>
    /// A result built with no initializers reads as accepted with a null score and band.
    /// </summary>
    public bool IsAccepted { get; init; } = true;
    public string? Band { get; init; }
    public bool HardRejected { get; init; }
    public string? RejectionReason { get; init; }
}
