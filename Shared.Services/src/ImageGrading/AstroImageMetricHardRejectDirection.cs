namespace Shared.Services.ImageGrading;

/// <summary>
/// Defines how a threshold bound compares against the space metric value for hard rejection.
/// </summary>
public enum AstroImageMetricHardRejectDirection
{
    /// <summary>
    /// The object is rejected if metricValue &lt;= threshold.
    /// Example: FWHM &gt;= 6 → reject if FWHM &lt;= 6.
    /// </summary>
    LessThanOrEqual = 0,

    /// <summary>
    /// The object is rejected if metricValue &gt;= threshold.
    /// Example: Eccentricity &lt;= 0.1 → reject if Eccentricity &gt;= 0.1.
    /// </summary>
    GreaterThanOrEqual = 1,
}
