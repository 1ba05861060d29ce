using Shared.Model.DTO.Settings;

namespace Shared.Services.Astronomy;

/// <summary>
/// Represents daily imaging possibilities based on moon conditions.
/// </summary>
public class DailyImagingPossibility
{
    // === Date ===
    public DateTime Date { get; set; }

    // === Astronomical Twilight (18° below horizon - IAU standard) ===
    public DateTime AstronomicalTwilightStart { get; set; }
    /// <summary>
    /// Paired with AstronomicalTwilightStart to bound the night. Per-filter ImagingMinutes are
    /// counted within these bounds.
    /// </summary>
    public DateTime AstronomicalTwilightEnd { get; set; }

    // === Moon Phases ===
    public bool IsNewMoon { get; set; }
    public bool IsFullMoon { get; set; }
    public double MoonIllumination { get; set; }

    // === Moon Distance Metrics ===
    public double AvgMoonDistance { get; set; }

    /// <summary>Total imaging minutes overall (for any filter configuration)</summary>
    public int TotalImagingMinutes { get; set; }

    /// <summary>Earliest imaging window start across all filters (UTC)</summary>
    public DateTime? ImagingWindowStart { get; set; }

    /// <summary>Latest imaging window end across all filters (UTC)</summary>
    public DateTime? ImagingWindowEnd { get; set; }

    /// <summary>Per-filter-type imaging possibilities (for predefined filters)</summary>
    public Dictionary<ECameraFilter, FilterImagingData> FilterData { get; set; }
        = new();

    /// <summary>Per-named-filter imaging possibilities (for user-named filters)</summary>
    public Dictionary<string, FilterImagingData> NamedFilterData { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Holds one filter's result. Entries are stored in FilterData under a predefined enum key, or in
/// NamedFilterData under a name that matches regardless of case, so "Ha" and "HA" share one entry.
/// Both window times are nullable, like the day-level window.
/// </summary>
public class FilterImagingData
{
    /// <summary>Available imaging time in minutes between twilight</summary>
    public int ImagingMinutes { get; set; }

    /// <summary>Required minimum moon distance for this filter</summary>
    public double RequiredMinMoonDistance { get; set; }

    /// <summary>Window start time for imaging (UTC)</summary>
    public DateTime? ImagingWindowStart { get; set; }

    /// <summary>Window end time for imaging (UTC)</summary>
    public DateTime? ImagingWindowEnd { get; set; }
}
