namespace Blazor.Services.Api;

/// <summary>
/// Controls which optional datasets are persisted in the seasonal imaging cache.
/// </summary>
public sealed class SeasonalObservabilityBuildOptions
{
    public bool IncludeMoonPhase { get; set; }
    public bool IncludeMoonDistance { get; set; }
}

/// <summary>
/// Lightweight metadata describing the cache coverage.
/// </summary>
public sealed class SeasonalObservabilityCacheInfo
{
    /// <summary>
    /// Both dates are null when the cache covers no days.
    /// </summary>
    public DateTime? CoverageStartDate { get; set; }
    public DateTime? CoverageEndDate { get; set; }
    public DateTime GeneratedAtUtc { get; set; }
    public int DayCount { get; set; }
    public int EntryCount { get; set; }
    /// <summary>
    /// Identifies the observatory settings the cache was built for.
    /// </summary>
    public string ObservatorySignature { get; set; } = string.Empty;
    public bool UsesCustomHorizon { get; set; }
    public bool UsesPreciseSteppedEvaluation { get; set; }
    public bool IncludesMoonPhase { get; set; }
    public bool IncludesMoonDistance { get; set; }
}

/// <summary>
/// Cached per-day imaging darkness plus optional lunar context.
/// </summary>
public sealed class SeasonalCachedImagingDay
{
    public DateTime Date { get; set; }
    public int ObservableMinutes { get; set; }
    /// <summary>
    /// Null when the cache was built without the moon phase option.
    /// </summary>
    public double? MoonIlluminationFraction { get; set; }
    /// <summary>
    /// Null when the cache was built without the moon distance option.
    /// </summary>
    public double? MinimumMoonDistanceDegrees { get; set; }
}
