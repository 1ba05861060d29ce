using System;
using System.Collections.Generic;

namespace Shared.Services.Astronomy.Interfaces;

/// <summary>
/// Unified result for observability calculations
/// </summary>
public class ObservabilityResult
{
    /// <summary>
    /// Is false whenever IsAboveHorizon is false.
    /// </summary>
    public bool IsOverallObservable { get; set; }
    public bool IsAboveHorizon { get; set; }
    /// <summary>
    /// Never set by CalculateDetailedObservabilityForDataPoint, so it stays false there.
    /// </summary>
    public bool IsWithinAstronomicalTwilight { get; set; }
    /// <summary>
    /// A filter lands in at most one of these two lists per call, in requiredFilters order.
    /// </summary>
    public List<string> ObservableFilters { get; set; } = new();
    public List<string> BlockedFilters { get; set; } = new();
}

/// <summary>
/// Detailed observability duration result for a DSO at specific conditions
/// </summary>
public class ObservabilityDurationResult
{
    public Guid DeepSkyObjectId { get; set; }
    public DateTime ObservationDate { get; set; }
    public int MinDurationMinutes { get; set; }
    public int TotalObservableMinutes { get; set; }
    /// <summary>
    /// Intervals carry their own filter list, so different filters may be usable in different
    /// intervals.
    /// </summary>
    public List<ObservableInterval> ObservableIntervals { get; set; } = new();
    public bool IsObservableForMinDuration { get; set; }
    public List<string> RequiredFilters { get; set; } = new();
}

/// <summary>
/// Individual observable time interval
/// </summary>
public class ObservableInterval
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int DurationMinutes { get; set; }
    public List<string> AvailableFilters { get; set; } = new();
}
