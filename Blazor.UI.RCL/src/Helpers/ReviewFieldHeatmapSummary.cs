/*
 * Holds display-ready text for a field-map card, made of a grid of cells plus headline labels and
 * summaries. All of it is init-only with placeholder defaults, so a card built without data still
 * renders. Each cell formats its nullable averages to two decimals in the current culture and
 * shows "-" when a value is absent.
 */
using System.Globalization;

namespace Blazor.UI.RCL.Helpers;

/// <summary>
/// Summary of the field-map card (labels, summaries and cells).
/// </summary>
public sealed class ReviewFieldHeatmapSummary
{
    public List<ReviewFieldHeatmapCellSummary> Cells { get; init; } = new();
    public string MetricLabel { get; init; } = "HFR";
    public string SecondaryMetricLabel { get; init; } = "Ecc";
    public string CenterValueLabel { get; init; } = "-";
    public string SpreadLabel { get; init; } = "-";
    public string BiasLabel { get; init; } = "balanced";
    public string CurvatureLabel { get; init; } = "-";
    public string CenterSummary { get; init; } = string.Empty;
    public string SpreadSummary { get; init; } = string.Empty;
    public string BiasSummary { get; init; } = string.Empty;
    public string CurvatureSummary { get; init; } = "Center and edges are closely balanced";
    /// <summary>
    /// This is a CSS length string, and the 50% default puts the marker at the midpoint of the
    /// trend bar.
    /// </summary>
    public string CurvatureMarkerOffsetCss { get; init; } = "50%";
    public string CurvatureAriaLabel { get; init; } = "Center to edge field trend unavailable.";
}

/// <summary>
/// One cell of the field map with its HFR and eccentricity values.
/// </summary>
public sealed class ReviewFieldHeatmapCellSummary
{
    public string Label { get; init; } = string.Empty;
    public double? AverageHfr { get; init; }
    public double? AverageEccentricity { get; init; }
    public int StarCount { get; init; }
    public double Intensity { get; init; }
    public string Tooltip { get; init; } = string.Empty;

    /// <summary>
    /// For example, 2.3456 shows as "2.35", or as "2,35" under a culture that uses a decimal comma.
    /// </summary>
    public string HfrLabel => AverageHfr?.ToString("F2", CultureInfo.CurrentCulture) ?? "-";
    public string EccentricityLabel => AverageEccentricity?.ToString("F2", CultureInfo.CurrentCulture) ?? "-";
}
