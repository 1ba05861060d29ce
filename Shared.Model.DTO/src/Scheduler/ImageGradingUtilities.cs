namespace Shared.Model.DTO.Scheduler;

/// <summary>
/// Scores images from their metrics (0..100) and maps scores to the grade bands A (best) to E.
/// </summary>
public static class ImageGradingUtilities
{
    private const double Epsilon = 1e-6;

    private static readonly string[] Bands = { "A", "B", "C", "D", "E" };

    /// <summary>The base metrics every profile can score.</summary>
    public static IReadOnlyList<ImageMetricDefinition> MetricDefinitions { get; } = new List<ImageMetricDefinition>
    {
        new()
        {
            Key = "hfr",
            DisplayName = "HFR",
            Unit = "px",
            DefaultTrend = ImageMetricTrend.LowerIsBetter,
            DefaultGoodThreshold = 2.0,
            DefaultBadThreshold = 4.0
        },
        new()
        {
            Key = "starCount",
            DisplayName = "Star Count",
            Unit = string.Empty,
            DefaultTrend = ImageMetricTrend.HigherIsBetter,
            DefaultGoodThreshold = 300,
            DefaultBadThreshold = 50
        }
    };

    /// <summary>
    /// Weighted mean of the metric scores of the enabled metrics with a weight and a value; null
    /// when none has both. Each metric scores 100 at its good threshold and 0 at its bad one,
    /// linear between; with deviation scoring and a baseline, the worse of that score and the
    /// deviation score counts. One or two scored metrics take the profile's penalty.
    /// </summary>
    public static int? CalculateAutoScore(
        IReadOnlyDictionary<string, double?> metricValues,
        ImageAutoScoreProfile profile,
        IReadOnlyDictionary<string, double?>? baselines)
    {
        double weightedSum = 0;
        double totalWeight = 0;
        var used = 0;

        foreach (var metric in profile.Metrics.Where(m => m.IsEnabled && m.Weight > 0 && !string.IsNullOrWhiteSpace(m.MetricKey)))
        {
            if (!TryGetValue(metricValues, metric.MetricKey, out var value))
                continue;

            double score;
            if (value <= 0 && (IsKey(metric, "hfr") || IsKey(metric, "starCount")))
            {
                // No measurement (0 or less) scores 0.
                score = 0;
            }
            else
            {
                score = metric.Trend == ImageMetricTrend.LowerIsBetter
                    ? ScoreLowerIsBetter(value, metric.GoodThreshold, metric.BadThreshold)
                    : ScoreHigherIsBetter(value, metric.BadThreshold, metric.GoodThreshold);

                if (metric.UseDeviationScoring && TryGetValue(baselines, metric.MetricKey, out var baseline) && baseline > 0)
                {
                    score = Math.Min(score, ScoreDeviation(metric, value, baseline));
                }
            }

            weightedSum += score * metric.Weight;
            totalWeight += metric.Weight;
            used++;
        }

        if (used == 0 || totalWeight <= 0)
            return null;

        var raw = weightedSum / totalWeight;
        if (used == 1)
            raw -= profile.OneMetricPenalty;
        else if (used == 2)
            raw -= profile.TwoMetricPenalty;

        return ClampScore((int)Math.Round(raw));
    }

    /// <summary>
    /// The band of a score: A at or above AMinScore, then B, C, D, else E; empty without a score.
    /// </summary>
    public static string GetBandFromScore(int? score, ImageGradeThresholds thresholds)
    {
        if (!score.HasValue)
            return string.Empty;

        var s = score.Value;
        if (s >= thresholds.AMinScore) return "A";
        if (s >= thresholds.BMinScore) return "B";
        if (s >= thresholds.CMinScore) return "C";
        if (s >= thresholds.DMinScore) return "D";
        return "E";
    }

    /// <summary>
    /// True when the band is the minimum band or better (A best). A minimum that is no band
    /// (e.g. "any") is met by every band; a band that is none never meets a real minimum.
    /// </summary>
    public static bool MeetsMinimumGradeBand(string band, string minimumBand)
    {
        var minimumRank = Array.IndexOf(Bands, (minimumBand ?? string.Empty).Trim().ToUpperInvariant());
        if (minimumRank < 0)
            return true;

        var rank = Array.IndexOf(Bands, (band ?? string.Empty).Trim().ToUpperInvariant());
        return rank >= 0 && rank <= minimumRank;
    }

    public static int ClampScore(int score) => Math.Clamp(score, 0, 100);

    private static bool IsKey(ImageMetricCriteria metric, string key)
        => string.Equals(metric.MetricKey, key, StringComparison.OrdinalIgnoreCase);

    private static bool TryGetValue(IReadOnlyDictionary<string, double?>? values, string key, out double value)
    {
        value = 0;
        if (values is null || !values.TryGetValue(key, out var found) || !found.HasValue)
            return false;

        value = found.Value;
        return !double.IsNaN(value) && !double.IsInfinity(value);
    }

    /// <summary>
    /// 100 while the value is worse than the baseline by at most AllowedDeviationPercent, falling
    /// to 0 at twice that; improvements score 100.
    /// </summary>
    private static double ScoreDeviation(ImageMetricCriteria metric, double value, double baseline)
    {
        var percent = (value - baseline) / baseline * 100.0;
        var worse = metric.Trend == ImageMetricTrend.LowerIsBetter ? Math.Max(0, percent) : Math.Max(0, -percent);
        var allowed = Math.Max(0.1, metric.AllowedDeviationPercent);
        var bad = Math.Max(allowed + 0.1, allowed * 2.0);
        return worse <= allowed ? 100 : ScoreLowerIsBetter(worse, allowed, bad);
    }

    private static double ScoreLowerIsBetter(double value, double good, double bad)
    {
        if (Math.Abs(good - bad) < Epsilon)
            return value <= good ? 100 : 0;
        if (value <= good)
            return 100;
        if (value >= bad)
            return 0;
        return 100.0 * (bad - value) / (bad - good);
    }

    private static double ScoreHigherIsBetter(double value, double bad, double good)
    {
        if (Math.Abs(good - bad) < Epsilon)
            return value >= good ? 100 : 0;
        if (value <= bad)
            return 0;
        if (value >= good)
            return 100;
        return 100.0 * (value - bad) / (good - bad);
    }
}
