/*
 * Grades astronomy images by turning a JSON scoring profile and per-image metric values into a
 * 0–100 score, a band and an accept/reject decision. ParseProfile reads the profile, and Evaluate
 * first checks hard-reject rules. It then scores through the shared legacy calculator when the
 * profile only uses what that calculator supports, and otherwise through the threshold and
 * deviation scoring here. BuildMedianBaselines turns earlier images' metrics into per-metric
 * medians that Evaluate takes as deviation baselines. ComputeCenterOffsetArcmin derives the
 * centerOffset metric from plate coordinates.
 */
using System.Text.Json;
using Shared.Model.DTO.Scheduler;

namespace Shared.Services.ImageGrading;

public static class AstroManagerImageGrading
{
    private static readonly JsonSerializerOptions ProfileJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Adds three metrics to the shared definitions, then keeps the last definition per key,
    /// ignoring case. An added entry therefore replaces a shared one with the same key, while the
    /// key keeps the position of its first occurrence.
    /// </summary>
    private static readonly IReadOnlyList<ImageMetricDefinition> ExtendedMetricDefinitions = ImageGradingUtilities.MetricDefinitions
        .Concat(new[]
        {
            new ImageMetricDefinition
            {
                Key = "centerOffset",
                DisplayName = "Center Offset",
                Unit = "arcmin",
                DefaultTrend = ImageMetricTrend.LowerIsBetter,
                DefaultGoodThreshold = 2.0,
                DefaultBadThreshold = 30.0
            },
            new ImageMetricDefinition
            {
                Key = "cameraTemperature",
                DisplayName = "Camera Temperature",
                Unit = "C",
                DefaultTrend = ImageMetricTrend.LowerIsBetter,
                DefaultGoodThreshold = -10.0,
                DefaultBadThreshold = 10.0
            },
            new ImageMetricDefinition
            {
                Key = "eccentricity",
                DisplayName = "Eccentricity",
                Unit = string.Empty,
                DefaultTrend = ImageMetricTrend.LowerIsBetter,
                DefaultGoodThreshold = 0.4,
                DefaultBadThreshold = 0.7
            }
        })
        .GroupBy(def => def.Key, StringComparer.OrdinalIgnoreCase)
        .Select(group => group.Last())
        .ToList();

    /// <summary>
    /// Only keys from the shared definitions count as legacy, so a profile scoring centerOffset,
    /// cameraTemperature or eccentricity (unless shared) goes to the advanced path.
    /// </summary>
    private static readonly HashSet<string> LegacyMetricKeys = ImageGradingUtilities.MetricDefinitions
        .Select(def => def.Key)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Tolerance for treating good and bad thresholds as equal and a baseline as zero, which avoids
    /// dividing by zero.
    /// </summary>
    private const double Epsilon = 1e-6;

    public static IReadOnlyList<ImageMetricDefinition> MetricDefinitions => ExtendedMetricDefinitions;

    public static ImageMetricDefinition? GetMetricDefinition(string metricKey)
    {
        if (string.IsNullOrWhiteSpace(metricKey))
            return null;

        return ExtendedMetricDefinitions.FirstOrDefault(def =>
            string.Equals(def.Key, metricKey, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Never throws: blank input, a JSON null and any deserialization exception all yield a default
    /// profile, so malformed JSON silently discards the whole profile.
    /// </summary>
    public static AstroImageAutoScoreProfile ParseProfile(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new AstroImageAutoScoreProfile();

        try
        {
            var profile = JsonSerializer.Deserialize<AstroImageAutoScoreProfile>(json, ProfileJsonOptions)
                          ?? new AstroImageAutoScoreProfile();
            // A JSON profile without a metrics array would leave this null, and later LINQ over
            // Metrics would fail.
            profile.Metrics ??= new List<AstroImageMetricCriteria>();
            foreach (var metric in profile.Metrics)
            {
                NormalizeMetricForCompatibility(metric);
            }

            return profile;
        }
        catch
        {
            return new AstroImageAutoScoreProfile();
        }
    }

    /// <summary>
    /// Uses fresh default options, not ProfileJsonOptions, so output keeps the property names'
    /// casing; ParseProfile still reads it back because it matches case-insensitively.
    /// </summary>
    public static string SerializeProfile(AstroImageAutoScoreProfile profile, bool writeIndented = true)
        => JsonSerializer.Serialize(profile, new JsonSerializerOptions { WriteIndented = writeIndented });

    public static AstroImageGradeEvaluationResult Evaluate(
        IReadOnlyDictionary<string, double?> metricValues,
        AstroImageAutoScoreProfile? profile,
        ImageGradeThresholds thresholds,
        string? minimumBand = null,
        IReadOnlyDictionary<string, double?>? baselines = null)
    {
        var normalizedProfile = profile ?? new AstroImageAutoScoreProfile();
        // Hard rejects use every enabled metric with a key, even those with zero weight or no
        // scoring mode, so a metric can reject an image without affecting its score.
        var configuredMetrics = GetConfiguredMetrics(normalizedProfile);
        var activeMetrics = GetScoreableMetrics(normalizedProfile);
        var hardRejectReasons = EvaluateHardRejects(metricValues, configuredMetrics, baselines);
        int? score;

        // All() is true for an empty list, so a profile with no scoreable metrics takes the legacy
        // path.
        if (CanUseLegacyScoring(activeMetrics))
        {
            score = ImageGradingUtilities.CalculateAutoScore(metricValues, BuildLegacyProfile(normalizedProfile, activeMetrics), baselines);
        }
        else
        {
            score = CalculateAdvancedScore(metricValues, normalizedProfile, baselines);
        }

        var band = ImageGradingUtilities.GetBandFromScore(score, thresholds);
        // An image with no score is not rejected for its band, because there is nothing to
        // compare.
        var acceptedByMinimumBand = string.IsNullOrWhiteSpace(minimumBand)
                                    || !score.HasValue
                                    || ImageGradingUtilities.MeetsMinimumGradeBand(band, minimumBand);

        // The score is still computed above, but a hard reject overrides it with score 0, the band
        // for 0, and all triggered reasons joined with " | ".
        if (hardRejectReasons.Count > 0)
        {
            return new AstroImageGradeEvaluationResult
            {
                Score = 0,
                Band = ImageGradingUtilities.GetBandFromScore(0, thresholds),
                IsAccepted = false,
                HardRejected = true,
                RejectionReason = string.Join(" | ", hardRejectReasons)
            };
        }

        return new AstroImageGradeEvaluationResult
        {
            Score = score,
            Band = band,
            IsAccepted = acceptedByMinimumBand
        };
    }

    /// <summary>
    /// Returns an entry for every known metric key, null when no usable sample was seen. Keys not
    /// in the definitions are dropped, and non-finite or invalid values are skipped. For example,
    /// hfr samples 2.1, 0, 2.5 and 1.9 give median 2.1, because the 0 is discarded.
    /// </summary>
    public static IReadOnlyDictionary<string, double?> BuildMedianBaselines(IEnumerable<IReadOnlyDictionary<string, double?>> metricSnapshots)
    {
        var seeds = ExtendedMetricDefinitions.ToDictionary(def => def.Key, _ => new List<double>(), StringComparer.OrdinalIgnoreCase);
        foreach (var snapshot in metricSnapshots)
        {
            foreach (var (metricKey, value) in snapshot)
            {
                if (value.HasValue && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value)
                    && seeds.TryGetValue(metricKey, out var metricValues))
                {
                    if (IsInvalidBaselineValue(metricKey, value.Value))
                        continue;

                    metricValues.Add(value.Value);
                }
            }
        }

        return seeds.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Count == 0 ? (double?)null : CalculateMedian(kvp.Value),
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Zero and negative values are invalid only for hfr, starCount and centerOffset; a camera
    /// temperature of −15 is a valid baseline.
    /// </summary>
    public static bool IsInvalidBaselineValue(string metricKey, double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return true;

        if (value > 0)
            return false;

        return string.Equals(metricKey, "hfr", StringComparison.OrdinalIgnoreCase)
               || string.Equals(metricKey, "starCount", StringComparison.OrdinalIgnoreCase)
               || string.Equals(metricKey, "centerOffset", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Haversine angular distance between two RA/Dec positions, with RA in hours converted to
    /// degrees at 15° per hour. Any missing coordinate gives null. Example: 0h/0° against 0h/0.5°
    /// gives 0.5° = 30 arcmin, and a 1h RA difference on the equator gives 15° = 900 arcmin.
    /// </summary>
    public static double? ComputeCenterOffsetArcmin(
        double? imageRaHours,
        double? imageDecDegrees,
        double? centerRaHours,
        double? centerDecDegrees)
    {
        if (!imageRaHours.HasValue || !imageDecDegrees.HasValue || !centerRaHours.HasValue || !centerDecDegrees.HasValue)
            return null;

        var ra1 = DegreesToRadians(imageRaHours.Value * 15.0);
        var dec1 = DegreesToRadians(imageDecDegrees.Value);
        var ra2 = DegreesToRadians(centerRaHours.Value * 15.0);
        var dec2 = DegreesToRadians(centerDecDegrees.Value);

        var deltaDec = Math.Sin((dec2 - dec1) / 2.0);
        var deltaRa = Math.Sin((ra2 - ra1) / 2.0);
        var a = deltaDec * deltaDec + Math.Cos(dec1) * Math.Cos(dec2) * deltaRa * deltaRa;
        // Clamping keeps rounding error from pushing the square root argument below 0 or the Asin
        // argument above 1, either of which would produce NaN.
        var angularDistanceDegrees = RadiansToDegrees(2.0 * Math.Asin(Math.Min(1.0, Math.Sqrt(Math.Max(0.0, a)))));
        return angularDistanceDegrees * 60.0;
    }

    private static List<AstroImageMetricCriteria> GetConfiguredMetrics(AstroImageAutoScoreProfile profile)
    {
        return profile.Metrics
            .Where(metric => metric.IsEnabled && !string.IsNullOrWhiteSpace(metric.MetricKey))
            .ToList();
    }

    private static List<AstroImageMetricCriteria> GetScoreableMetrics(AstroImageAutoScoreProfile profile)
    {
        return GetConfiguredMetrics(profile)
            .Where(metric => metric.Weight > 0 && HasAnyScoringMode(metric))
            .ToList();
    }

    /// <summary>
    /// The legacy calculator is used only if each scoreable metric is a legacy key, has no hard
    /// reject, and does not use deviation scoring without threshold scoring.
    /// </summary>
    private static bool CanUseLegacyScoring(IReadOnlyList<AstroImageMetricCriteria> activeMetrics)
    {
        return activeMetrics.All(metric =>
            LegacyMetricKeys.Contains(metric.MetricKey)
            && !metric.HardRejectEnabled
            && (!IsDeviationScoringEnabled(metric) || IsThresholdScoringEnabled(metric)));
    }

    private static ImageAutoScoreProfile BuildLegacyProfile(AstroImageAutoScoreProfile source, IReadOnlyList<AstroImageMetricCriteria> activeMetrics)
    {
        return new ImageAutoScoreProfile
        {
            OneMetricPenalty = source.OneMetricPenalty,
            TwoMetricPenalty = source.TwoMetricPenalty,
            Metrics = activeMetrics.Select(metric => new ImageMetricCriteria
            {
                MetricKey = metric.MetricKey,
                IsEnabled = metric.IsEnabled,
                Weight = metric.Weight,
                Trend = metric.Trend,
                GoodThreshold = metric.GoodThreshold,
                BadThreshold = metric.BadThreshold,
                UseDeviationScoring = IsThresholdScoringEnabled(metric) && IsDeviationScoringEnabled(metric),
                AllowedDeviationPercent = metric.AllowedDeviationPercent
            }).ToList()
        };
    }

    /// <summary>
    /// Weighted mean of per-metric scores, skipping metrics with no finite value or no computable
    /// score. A penalty applies when only one or two metrics were used. Example: scores 80 (weight
    /// 2) and 50 (weight 1) give 210/3 = 70, and a TwoMetricPenalty of 5 makes it 65. The result is
    /// rounded with Math.Round's default to-even rule and then clamped.
    /// </summary>
    private static int? CalculateAdvancedScore(
        IReadOnlyDictionary<string, double?> metricValues,
        AstroImageAutoScoreProfile profile,
        IReadOnlyDictionary<string, double?>? baselines)
    {
        var activeMetrics = GetScoreableMetrics(profile);
        if (activeMetrics.Count == 0)
            return null;

        double weightedSum = 0;
        double totalWeight = 0;
        var usedMetricCount = 0;

        foreach (var metric in activeMetrics)
        {
            if (!TryGetMetricValue(metricValues, metric.MetricKey, out var currentValue))
                continue;

            var baselineValue = TryGetMetricValue(baselines, metric.MetricKey, out var baseline) ? baseline : null;
            var score = ScoreMetric(metric, currentValue!.Value, baselineValue);
            if (!score.HasValue)
                continue;

            weightedSum += score.Value * metric.Weight;
            totalWeight += metric.Weight;
            usedMetricCount++;
        }

        if (usedMetricCount == 0 || totalWeight <= 0)
            return null;

        var rawScore = weightedSum / totalWeight;
        if (usedMetricCount == 1)
            rawScore -= profile.OneMetricPenalty;
        else if (usedMetricCount == 2)
            rawScore -= profile.TwoMetricPenalty;

        return ImageGradingUtilities.ClampScore((int)Math.Round(rawScore));
    }

    private static double? ScoreMetric(AstroImageMetricCriteria metric, double currentValue, double? baselineValue)
    {
        if (double.IsNaN(currentValue) || double.IsInfinity(currentValue))
            return null;

        // A non-positive hfr or star count scores 0 rather than null, so it still counts toward
        // the weight and drags the average down.
        if (currentValue <= 0
            && (
                string.Equals(metric.MetricKey, "hfr", StringComparison.OrdinalIgnoreCase)
                || string.Equals(metric.MetricKey, "starCount", StringComparison.OrdinalIgnoreCase)))
        {
            return 0;
        }

        var useThreshold = IsThresholdScoringEnabled(metric);
        var useDeviation = IsDeviationScoringEnabled(metric);
        if (!useThreshold && !useDeviation)
            return null;

        double? thresholdScore = null;

        if (useThreshold)
        {
            thresholdScore = metric.Trend == ImageMetricTrend.LowerIsBetter
                ? ScoreLowerIsBetter(currentValue, metric.GoodThreshold, metric.BadThreshold)
                : ScoreHigherIsBetter(currentValue, metric.BadThreshold, metric.GoodThreshold);
        }

        if (!useDeviation)
            return thresholdScore;

        // If deviation cannot be evaluated (missing/invalid baseline), use
        // threshold scoring if available; otherwise metric is unavailable.
        if (!baselineValue.HasValue || baselineValue.Value <= 0 || double.IsNaN(baselineValue.Value) || double.IsInfinity(baselineValue.Value))
        {
            if (!useThreshold)
                return null;

            return thresholdScore;
        }

        var deviationValue = ScoreDeviation(metric, currentValue, baselineValue.Value);
        if (!deviationValue.HasValue)
        {
            if (!useThreshold)
                return null;

            return thresholdScore;
        }

        // With both modes on, the worse score wins: threshold 90 and deviation 40 give 40.
        return useThreshold ? Math.Min(thresholdScore!.Value, deviationValue.Value) : deviationValue;
    }

    /// <summary>
    /// Only movement in the worse direction counts: up for lower-is-better, down for
    /// higher-is-better. Up to the allowed percent scores 100, falling linearly to 0 at the bad
    /// limit, max(allowed+0.1, 2×allowed). Example: allowed 10, so bad 20; hfr baseline 2.0 and
    /// current 2.3 is +15%, scoring 100×(20−15)/(20−10) = 50.
    /// </summary>
    private static double? ScoreDeviation(AstroImageMetricCriteria metric, double currentValue, double baselineValue)
    {
        if (Math.Abs(baselineValue) < Epsilon)
            return null;

        var percentDeviation = ((currentValue - baselineValue) / baselineValue) * 100.0;
        var absoluteDeviation = metric.Trend == ImageMetricTrend.LowerIsBetter
            ? Math.Max(0, percentDeviation)
            : Math.Max(0, -percentDeviation);

        // The 0.1 floor keeps a zero or negative allowance from making the good and bad limits
        // coincide or invert.
        var allowed = Math.Max(0.1, metric.AllowedDeviationPercent);
        var bad = Math.Max(allowed + 0.1, allowed * 2.0);

        if (absoluteDeviation <= allowed)
            return 100;

        return ScoreLowerIsBetter(absoluteDeviation, allowed, bad);
    }

    /// <summary>
    /// Skips metrics without a threshold or a finite value. Each match adds a reason with the
    /// display name, falling back to the key, and the value to three decimals.
    /// </summary>
    private static List<string> EvaluateHardRejects(
        IReadOnlyDictionary<string, double?> metricValues,
        IReadOnlyList<AstroImageMetricCriteria> activeMetrics,
        IReadOnlyDictionary<string, double?>? baselines)
    {
        var reasons = new List<string>();

        foreach (var metric in activeMetrics)
        {
            if (!metric.HardRejectEnabled)
                continue;
            if (!metric.HardRejectThreshold.HasValue)
                continue;
            if (!TryGetMetricValue(metricValues, metric.MetricKey, out var currentValue))
                continue;

            if (!MatchesHardReject(metric, currentValue!.Value, baselines))
                continue;

            var def = GetMetricDefinition(metric.MetricKey);
            var name = def?.DisplayName ?? metric.MetricKey;
            reasons.Add($"{name} triggered hard reject ({currentValue:0.###}).");
        }

        return reasons;
    }

    private static bool MatchesHardReject(
        AstroImageMetricCriteria metric,
        double currentValue,
        IReadOnlyDictionary<string, double?>? baselines)
    {
        // By default a lower-is-better metric rejects at or above the threshold, and a
        // higher-is-better one rejects at or below it.
        var direction = metric.HardRejectDirection ?? GetDefaultHardRejectDirection(metric);
        var threshold = metric.HardRejectThreshold!.Value;

        // For deviation-only metrics with a positive baseline, the threshold is a percent
        // deviation in the worse direction, and the direction defaults to GreaterThanOrEqual
        // regardless of trend. Example: threshold 25, hfr baseline 2.0, current 2.6 is 30%, which
        // rejects. Without a usable baseline, the raw value is compared instead.
        if (!IsThresholdScoringEnabled(metric) && IsDeviationScoringEnabled(metric)
            && TryGetMetricValue(baselines, metric.MetricKey, out var baselineValue) && baselineValue.HasValue && baselineValue.Value > 0)
        {
            // The score itself is unused; a null here only signals a near-zero baseline.
            var deviationScore = ScoreDeviation(metric, currentValue, baselineValue.Value);
            if (!deviationScore.HasValue)
                return false;

            var percentDeviation = ((currentValue - baselineValue.Value) / baselineValue.Value) * 100.0;
            var absoluteDeviation = metric.Trend == ImageMetricTrend.LowerIsBetter
                ? Math.Max(0, percentDeviation)
                : Math.Max(0, -percentDeviation);

            var deviationDirection = metric.HardRejectDirection ?? AstroImageMetricHardRejectDirection.GreaterThanOrEqual;
            return deviationDirection == AstroImageMetricHardRejectDirection.GreaterThanOrEqual
                ? absoluteDeviation >= threshold
                : absoluteDeviation <= threshold;
        }

        return direction == AstroImageMetricHardRejectDirection.GreaterThanOrEqual
            ? currentValue >= threshold
            : currentValue <= threshold;
    }

    /// <summary>
    /// Turns the single ScoringMode enum into the two boolean flags, then clears it so the flags
    /// are the only source afterwards. An unrecognised mode value leaves the flags as they were but
    /// is still cleared.
    /// </summary>
    private static void NormalizeMetricForCompatibility(AstroImageMetricCriteria metric)
    {
        if (!metric.ScoringMode.HasValue)
            return;

        switch (metric.ScoringMode.Value)
        {
            case AstroImageMetricScoringMode.ThresholdOnly:
                metric.UseThresholdScoring = true;
                metric.UseDeviationScoring = false;
                break;
            case AstroImageMetricScoringMode.DeviationOnly:
                metric.UseThresholdScoring = false;
                metric.UseDeviationScoring = true;
                break;
            case AstroImageMetricScoringMode.ThresholdAndDeviation:
                metric.UseThresholdScoring = true;
                metric.UseDeviationScoring = true;
                break;
        }

        metric.ScoringMode = null;
    }

    private static bool HasAnyScoringMode(AstroImageMetricCriteria metric)
        => IsThresholdScoringEnabled(metric) || IsDeviationScoringEnabled(metric);

    private static bool IsThresholdScoringEnabled(AstroImageMetricCriteria metric)
        => metric.UseThresholdScoring;

    private static bool IsDeviationScoringEnabled(AstroImageMetricCriteria metric)
        => metric.UseDeviationScoring;

    private static AstroImageMetricHardRejectDirection GetDefaultHardRejectDirection(AstroImageMetricCriteria metric)
    {
        return metric.Trend == ImageMetricTrend.LowerIsBetter
            ? AstroImageMetricHardRejectDirection.GreaterThanOrEqual
            : AstroImageMetricHardRejectDirection.LessThanOrEqual;
    }

    /// <summary>
    /// Returns true only for a present, finite value. Key matching follows the comparer of the
    /// dictionary passed in. On a false return, value may still hold a NaN or infinity that was
    /// found, so callers must ignore it.
    /// </summary>
    private static bool TryGetMetricValue(
        IReadOnlyDictionary<string, double?>? metricValues,
        string metricKey,
        out double? value)
    {
        value = null;
        if (metricValues is null || string.IsNullOrWhiteSpace(metricKey))
            return false;

        if (!metricValues.TryGetValue(metricKey, out value))
            return false;

        if (!value.HasValue)
            return false;

        return !double.IsNaN(value.Value) && !double.IsInfinity(value.Value);
    }

    /// <summary>
    /// Linear from 100 at good to 0 at bad. Example: good 2, bad 30, value 16 gives 100×14/28 = 50.
    /// Equal thresholds become a step at good.
    /// </summary>
    private static double ScoreLowerIsBetter(double value, double good, double bad)
    {
        if (Math.Abs(good - bad) < Epsilon)
            return value <= good ? 100 : 0;

        if (value <= good)
            return 100;

        if (value >= bad)
            return 0;

        return 100.0 * ((bad - value) / (bad - good));
    }

    /// <summary>
    /// The argument order is bad, then good. Example: bad 50, good 150, value 100 gives 100×50/100
    /// = 50.
    /// </summary>
    private static double ScoreHigherIsBetter(double value, double bad, double good)
    {
        if (Math.Abs(good - bad) < Epsilon)
            return value >= good ? 100 : 0;

        if (value <= bad)
            return 0;

        if (value >= good)
            return 100;

        return 100.0 * ((value - bad) / (good - bad));
    }

    /// <summary>
    /// Sorts the caller's list in place and expects at least one element. An even count averages
    /// the two middle values, so 3, 1, 2, 4 gives 2.5.
    /// </summary>
    private static double CalculateMedian(List<double> values)
    {
        values.Sort();
        var mid = values.Count / 2;
        return values.Count % 2 == 0
            ? (values[mid - 1] + values[mid]) / 2.0
            : values[mid];
    }

    /// <summary>
    /// Used by ComputeCenterOffsetArcmin, whose RA values are first scaled from hours to degrees.
    /// </summary>
    private static double DegreesToRadians(double degrees) => degrees * Math.PI / 180.0;

    private static double RadiansToDegrees(double radians) => radians * 180.0 / Math.PI;
}
