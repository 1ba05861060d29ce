/*
 * Turns a list of detected stars into a 3x3 field heatmap, plus text summaries of how star size or
 * eccentricity varies across the frame. In HFR mode, star size is read from each star's Hfd. Build
 * places each star in a cell by its position within the analysis width and height, takes per-cell
 * medians of both metrics and scales the chosen one into a 0-to-1 intensity. It then compares the
 * center cell with the other eight to derive spread, bias and a center-to-edge trend. The public
 * getters read values and labels from a finished cell according to the same mode.
 */
using System.Globalization;
using Blazor.Model.AImage;

namespace Blazor.UI.RCL.Helpers;

public static class ReviewFieldHeatmapSummaryHelper
{
    public static ReviewFieldHeatmapSummary? Build(
        IReadOnlyList<StarInfo> stars,
        double analysisWidth,
        double analysisHeight,
        ReviewFieldMetricMode metricMode)
    {
        // Returns null rather than an empty summary when there are no stars, or when the frame
        // size would make the normalized coordinates meaningless.
        if (stars == null || stars.Count == 0 || analysisWidth <= 0 || analysisHeight <= 0)
            return null;

        var labels = new[]
        {
            "Top Left", "Top", "Top Right",
            "Left", "Center", "Right",
            "Bottom Left", "Bottom", "Bottom Right"
        };

        // Minimum and range come from individual star values, not cell medians, so cell
        // intensities sit on the scale of the whole star population.
        var allMetricValues = stars
            .Select(star => GetStarMetric(star, metricMode))
            .Where(value => value.HasValue)
            .Select(value => value!.Value)
            .ToList();

        if (allMetricValues.Count == 0)
            return null;

        double minMetric = allMetricValues.Min();
        double maxMetric = allMetricValues.Max();
        // The 0.001 floor keeps the intensity division finite when every star shares one value: a
        // min and max of 2.0 give a range of 0.001 instead of zero.
        double metricRange = Math.Max(0.001, maxMetric - minMetric);

        var cells = new List<ReviewFieldHeatmapCellSummary>(9);

        for (int row = 0; row < 3; row++)
        {
            for (int col = 0; col < 3; col++)
            {
                // Cells are filled row by row, so row * 3 + col matches the labels array and index
                // 4 is the center.
                var region = stars
                    .Where(star =>
                    {
                        // Clamping below 1 keeps stars on or past the right or bottom border
                        // inside the last column or row. With width 1000, X 500 gives 0.5 and
                        // column 1, X 1000 becomes 0.999999 and column 2, and a negative X lands
                        // in column 0.
                        double normalizedX = Math.Clamp(star.X / analysisWidth, 0, 0.999999);
                        double normalizedY = Math.Clamp(star.Y / analysisHeight, 0, 0.999999);

                        int regionCol = (int)(normalizedX * 3);
                        int regionRow = (int)(normalizedY * 3);

                        return regionCol == col && regionRow == row;
                    })
                    .ToList();

                // Both metrics are computed in either mode so the tooltip and secondary labels can
                // show each one. GetMedianMetric returns 0 for an empty set, so the separate
                // has-flags decide whether a value is real.
                double averageHFR = GetMedianMetric(region
                    .Select(star => GetStarMetric(star, ReviewFieldMetricMode.Hfr))
                    .Where(value => value.HasValue)
                    .Select(value => value!.Value));
                bool hasHfr = region.Any(star => GetStarMetric(star, ReviewFieldMetricMode.Hfr).HasValue);

                double averageEccentricity = GetMedianMetric(region
                    .Where(star => star.Eccentricity >= 0 && !double.IsNaN(star.Eccentricity) && !double.IsInfinity(star.Eccentricity))
                    .Select(star => star.Eccentricity));
                bool hasEccentricity = region.Any(star => star.Eccentricity >= 0 && !double.IsNaN(star.Eccentricity) && !double.IsInfinity(star.Eccentricity));

                double averageMetric = metricMode == ReviewFieldMetricMode.Eccentricity
                    ? averageEccentricity
                    : averageHFR;
                bool hasMetricValue = metricMode == ReviewFieldMetricMode.Eccentricity ? hasEccentricity : hasHfr;
                string label = labels[row * 3 + col];

                // A cell with no usable value for the chosen mode gets intensity 0 and a null for
                // that metric, which keeps it out of the later best, worst and edge comparisons. A
                // tooltip reads like "Top: HFR 2.40, Ecc 0.35, Stars 12".
                cells.Add(new ReviewFieldHeatmapCellSummary
                {
                    Label = label,
                    AverageHfr = hasHfr ? averageHFR : null,
                    AverageEccentricity = hasEccentricity ? averageEccentricity : null,
                    StarCount = region.Count,
                    Intensity = hasMetricValue ? GetCellIntensity(averageMetric, minMetric, metricRange, metricMode) : 0,
                    Tooltip = hasMetricValue
                        ? $"{label}: HFR {(hasHfr ? averageHFR.ToString("F2", CultureInfo.InvariantCulture) : "-")}, Ecc {(hasEccentricity ? averageEccentricity.ToString("F2", CultureInfo.InvariantCulture) : "-")}, Stars {region.Count}"
                        : $"{label}: no usable star sample"
                });
            }
        }

        // Once this check passes, best and worst below are guaranteed to exist.
        var populatedCells = cells.Where(cell => GetCellMetricValue(cell, metricMode).HasValue).ToList();
        if (populatedCells.Count == 0)
            return null;

        var centerCell = cells[4];
        // The worst edge is the outer cell with the highest value; on a tie the earlier cell in
        // row order wins because the ordering is stable.
        var worstEdge = cells
            .Where((_, index) => index != 4)
            .Where(cell => GetCellMetricValue(cell, metricMode).HasValue)
            .OrderByDescending(cell => GetCellMetricValue(cell, metricMode))
            .FirstOrDefault();

        var edgeCells = cells
            .Where((_, index) => index != 4)
            .Where(cell => GetCellMetricValue(cell, metricMode).HasValue)
            .ToList();

        var best = populatedCells.OrderBy(cell => GetCellMetricValue(cell, metricMode)).First();
        var worst = populatedCells.OrderByDescending(cell => GetCellMetricValue(cell, metricMode)).First();

        double? centerMetric = GetCellMetricValue(centerCell, metricMode);

        // Spread covers all populated cells, center included, and is never negative.
        double spreadMetric = GetCellMetricValue(worst, metricMode)!.Value - GetCellMetricValue(best, metricMode)!.Value;
        double spreadThreshold = metricMode == ReviewFieldMetricMode.Eccentricity ? 0.03 : 0.08;
        double signalThreshold = metricMode == ReviewFieldMetricMode.Eccentricity ? 0.03 : 0.08;
        // Bias names the worst edge only when it exceeds the center by at least the threshold.
        // With an HFR center of 2.00 and "Top Right" at 2.10 the bias is "top right"; at 2.05, or
        // with no center value, it is "balanced".
        string bias = worstEdge != null && centerMetric.HasValue && GetCellMetricValue(worstEdge, metricMode)!.Value - centerMetric.Value >= spreadThreshold
            ? worstEdge.Label.ToLowerInvariant()
            : "balanced";

        // A positive curvature means the outer field averages larger than the center. It is null
        // when the center or every outer cell lacks data.
        double? curvatureMetric = centerMetric.HasValue && edgeCells.Count > 0
            ? edgeCells.Average(cell => GetCellMetricValue(cell, metricMode)!.Value) - centerMetric.Value
            : null;

        string curvatureSummary = curvatureMetric is null
            ? "Not enough center-to-edge samples"
            : curvatureMetric.Value > signalThreshold
                ? (metricMode == ReviewFieldMetricMode.Eccentricity ? "Outer field is more eccentric than center" : "Edges are noticeably softer than center")
                : curvatureMetric.Value < -signalThreshold
                    ? (metricMode == ReviewFieldMetricMode.Eccentricity ? "Center is more eccentric than the outer field" : "Center is softer than the outer field")
                    : (metricMode == ReviewFieldMetricMode.Eccentricity ? "Center and outer field eccentricity are closely balanced" : "Center and edges are closely balanced");

        // Maps curvature to a CSS offset clamped to 6%-94%. An HFR curvature of 0.20 gives 50 + 28
        // = 78%, -0.50 would give -20 and is clamped to 6, and a missing curvature sits at 50%.
        double markerPercent = curvatureMetric is null
            ? 50
            : Math.Clamp(50 + (curvatureMetric.Value * 140), 6, 94);

        return new ReviewFieldHeatmapSummary
        {
            Cells = cells,
            MetricLabel = GetMetricLabel(metricMode),
            SecondaryMetricLabel = metricMode == ReviewFieldMetricMode.Eccentricity ? "HFR" : "Ecc",
            CenterValueLabel = centerMetric?.ToString("F2", CultureInfo.InvariantCulture) ?? "-",
            SpreadLabel = spreadMetric.ToString("F2", CultureInfo.InvariantCulture),
            BiasLabel = bias,
            CurvatureLabel = curvatureMetric?.ToString("+0.00;-0.00", CultureInfo.InvariantCulture) ?? "-",
            CurvatureSummary = curvatureSummary,
            CenterSummary = metricMode == ReviewFieldMetricMode.Eccentricity
                ? "Median eccentricity of the center region. Lower means rounder stars."
                : "Median HFR of the center region. Lower means tighter stars.",
            SpreadSummary = $"Difference between the best and worst {GetMetricLabel(metricMode)} region. Higher means the field is less uniform.",
            BiasSummary = metricMode == ReviewFieldMetricMode.Eccentricity
                ? "Shows whether one outer region is clearly more eccentric than the center."
                : "Shows whether one outer region is clearly softer than the center.",
            CurvatureMarkerOffsetCss = $"{markerPercent.ToString("F0", CultureInfo.InvariantCulture)}%",
            CurvatureAriaLabel = curvatureMetric is null
                ? "Center to edge field trend unavailable."
                : $"Center to edge field trend {curvatureMetric.Value.ToString("+0.00;-0.00", CultureInfo.InvariantCulture)} {GetMetricLabel(metricMode)}. {curvatureSummary}."
        };
    }

    public static double? GetCellMetricValue(ReviewFieldHeatmapCellSummary cell, ReviewFieldMetricMode mode)
    {
        return mode == ReviewFieldMetricMode.Eccentricity ? cell.AverageEccentricity : cell.AverageHfr;
    }

    public static string GetMetricLabel(ReviewFieldMetricMode mode)
    {
        return mode == ReviewFieldMetricMode.Eccentricity ? "Ecc" : "HFR";
    }

    public static string GetPrimaryLabel(ReviewFieldHeatmapCellSummary cell, ReviewFieldMetricMode mode)
    {
        return mode == ReviewFieldMetricMode.Eccentricity ? cell.EccentricityLabel : cell.HfrLabel;
    }

    public static string GetSecondaryLabel(ReviewFieldHeatmapCellSummary cell, ReviewFieldMetricMode mode)
    {
        // Builds text such as "HFR 2.40 · 12 st" in eccentricity mode or "E 0.35 · 12 st" in HFR
        // mode, from the cell's label properties.
        string secondary = mode == ReviewFieldMetricMode.Eccentricity ? $"HFR {cell.HfrLabel}" : $"E {cell.EccentricityLabel}";
        string starLabel = cell.StarCount > 0 ? $"{cell.StarCount} st" : "0 st";
        return $"{secondary} · {starLabel}";
    }

    /// <summary>
    /// Returns null for negative, NaN or infinite eccentricity and for zero, negative, NaN or
    /// infinite Hfd. An eccentricity of 0 is kept; an Hfd of 0 is not.
    /// </summary>
    private static double? GetStarMetric(StarInfo star, ReviewFieldMetricMode mode)
    {
        if (mode == ReviewFieldMetricMode.Eccentricity)
        {
            if (star.Eccentricity < 0 || double.IsNaN(star.Eccentricity) || double.IsInfinity(star.Eccentricity))
                return null;

            return star.Eccentricity;
        }

        if (star.Hfd <= 0 || double.IsNaN(star.Hfd) || double.IsInfinity(star.Hfd))
            return null;

        return star.Hfd;
    }

    private static double GetCellIntensity(double? averageMetric, double minMetric, double metricRange, ReviewFieldMetricMode mode)
    {
        if (!averageMetric.HasValue)
            return 0;

        double rawIntensity = Math.Clamp((averageMetric.Value - minMetric) / metricRange, 0, 1);
        // The 0.92 exponent lifts middle eccentricity values slightly, so 0.5 becomes about 0.53,
        // while 0 and 1 stay unchanged.
        return mode == ReviewFieldMetricMode.Eccentricity
            ? Math.Pow(rawIntensity, 0.92)
            : rawIntensity;
    }

    /// <summary>
    /// Median of the finite values: [2.0, 2.4, 3.0] gives 2.4, and [2.0, 2.4, 3.0, 3.6] gives (2.4
    /// + 3.0) / 2 = 2.7.
    /// </summary>
    private static double GetMedianMetric(IEnumerable<double> values)
    {
        var sortedValues = values
            .Where(value => !double.IsNaN(value) && !double.IsInfinity(value))
            .OrderBy(value => value)
            .ToList();

        if (sortedValues.Count == 0)
            return 0;

        int midpoint = sortedValues.Count / 2;
        if (sortedValues.Count % 2 != 0)
            return sortedValues[midpoint];

        return (sortedValues[midpoint - 1] + sortedValues[midpoint]) / 2.0;
    }
}
