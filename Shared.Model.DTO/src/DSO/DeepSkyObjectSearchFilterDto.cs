using Shared.Model.DTO.Astro;

namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectSearchFilterDto
{
    public string? SearchId { get; set; }
    public string? SearchTerm { get; set; }
    public List<string>? Catalogs { get; set; } = new();
    public List<string>? ObjectTypes { get; set; } = new();
    public List<string>? Constellations { get; set; } = new();
    /// <summary>Right ascension range [min, max] in hours; min above max wraps through 0h. The full
    /// 0..24 window, the default, filters nothing.</summary>
    public double[]? RaRange { get; set; } = [0d, 24d];
    /// <summary>Declination range [min, max] in degrees; the full -90..90 window, the default,
    /// filters nothing.</summary>
    public double[]? DecRange { get; set; } = [-90d, 90d];
    public double? MinMagnitude { get; set; }
    public double? MaxMagnitude { get; set; }
    public double? MinSize { get; set; }
    public double? MaxSize { get; set; }
    public bool IncludeUnknownMagnitude { get; set; } = true;
    public bool IncludeUnknownSize { get; set; } = true;
    public PopularityLevel? PopularityFilter { get; set; }
    public bool OrderByPopularity { get; set; }
    /// <summary>Moon separation range in degrees.</summary>
    public double? MinDistanceFromMoon { get; set; }
    public double? MaxDistanceFromMoon { get; set; }
    public List<string>? RequiredObservabilityFilters { get; set; } = new();
    public int? MinObservabilityDurationMinutes { get; set; }
    public ObservationWindowDto? ObservationWindow { get; set; }
    public bool UseFastObservabilitySearch { get; set; }
    public string? SeasonalObservabilityPeriod { get; set; }
    public int? SeasonalObservabilityDays { get; set; }
    public int? MinSeasonalObservabilityHours { get; set; }
    public DateTime? SeasonalObservabilityStartDate { get; set; }
    public DateTime? SeasonalObservabilityEndDate { get; set; }
    public SearchNearbyDto SearchNearby { get; set; } = new();
    public SortField SortBy { get; set; }
    public bool SortAscending { get; set; } = true;
    public int Page { get; set; }
    public int PageSize { get; set; }
    public bool RequireTotalCount { get; set; }
    public bool UseServerCache { get; set; }
    public bool IncludeChartData { get; set; }
    public bool IncludeImageData { get; set; }
    public BatchChartDataRequestDto? ChartDataRequest { get; set; }
    public bool EnableClustering { get; set; }
    public double ClusteringDistanceDegrees { get; set; }
    public int MaxDSOsPerCluster { get; set; }
    public List<Guid> LoadByDsoIds { get; set; } = new();
    public List<Guid> SkippedDsoIds { get; set; } = new();

    /// <summary>
    /// Clears every criterion back to the defaults of a new filter. Lists are emptied in place.
    /// </summary>
    public void Reset()
    {
        SearchId = null;
        SearchTerm = null;
        Catalogs?.Clear();
        ObjectTypes?.Clear();
        Constellations?.Clear();
        RaRange = [0d, 24d];
        DecRange = [-90d, 90d];
        MinMagnitude = null;
        MaxMagnitude = null;
        MinSize = null;
        MaxSize = null;
        IncludeUnknownMagnitude = true;
        IncludeUnknownSize = true;
        PopularityFilter = null;
        OrderByPopularity = false;
        MinDistanceFromMoon = null;
        MaxDistanceFromMoon = null;
        RequiredObservabilityFilters?.Clear();
        MinObservabilityDurationMinutes = null;
        ObservationWindow = null;
        UseFastObservabilitySearch = false;
        SeasonalObservabilityPeriod = null;
        SeasonalObservabilityDays = null;
        MinSeasonalObservabilityHours = null;
        SeasonalObservabilityStartDate = null;
        SeasonalObservabilityEndDate = null;
        SearchNearby = new SearchNearbyDto();
        SortBy = default;
        SortAscending = true;
        LoadByDsoIds.Clear();
        SkippedDsoIds.Clear();
    }

    /// <summary>
    /// Number of days the seasonal search covers: the inclusive span of the start and end dates
    /// when both are set, else SeasonalObservabilityDays, else the number in the period text
    /// ("90", "90d", "3m", "1y"); null when none of these says.
    /// </summary>
    public int? GetSeasonalObservabilityDays()
    {
        if (SeasonalObservabilityStartDate.HasValue && SeasonalObservabilityEndDate.HasValue)
        {
            var days = (SeasonalObservabilityEndDate.Value.Date - SeasonalObservabilityStartDate.Value.Date).Days + 1;
            return days > 0 ? days : null;
        }

        if (SeasonalObservabilityDays is > 0)
        {
            return SeasonalObservabilityDays;
        }

        var period = SeasonalObservabilityPeriod?.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(period))
        {
            return null;
        }

        var digits = new string(period.TakeWhile(char.IsDigit).ToArray());
        if (!int.TryParse(digits, out var count) || count <= 0)
        {
            return null;
        }

        var unit = period.Substring(digits.Length).Trim();
        return unit switch
        {
            "" or "d" or "day" or "days" => count,
            "w" or "week" or "weeks" => count * 7,
            "m" or "month" or "months" => count * 30,
            "y" or "year" or "years" => count * 365,
            _ => null
        };
    }

    /// <summary>
    /// The date range of the seasonal search: the start and end dates when both are set, else
    /// today through the number of days from GetSeasonalObservabilityDays; null when neither.
    /// </summary>
    public (DateTime StartDate, DateTime EndDate)? TryGetSeasonalObservabilityRange()
    {
        if (SeasonalObservabilityStartDate.HasValue && SeasonalObservabilityEndDate.HasValue)
        {
            return (SeasonalObservabilityStartDate.Value.Date, SeasonalObservabilityEndDate.Value.Date);
        }

        var days = GetSeasonalObservabilityDays();
        if (days is > 0)
        {
            var start = DateTime.Today;
            return (start, start.AddDays(days.Value - 1));
        }

        return null;
    }

    /// <summary>
    /// True when a minimum number of observable hours over a date range is asked for.
    /// </summary>
    public bool HasSeasonalObservabilityFilter()
        => MinSeasonalObservabilityHours is > 0 && TryGetSeasonalObservabilityRange().HasValue;

    /// <summary>
    /// True when observability at a given time is asked for: a required observability filter,
    /// a minimum observable duration, or an observation window.
    /// </summary>
    public bool HasPointInTimeObservabilityFilter()
        => (RequiredObservabilityFilters?.Count ?? 0) > 0
            || MinObservabilityDurationMinutes is > 0
            || ObservationWindow?.StartTime != null && ObservationWindow?.EndTime != null;

    /// <summary>
    /// A copy whose lists, arrays and nested objects are new, so editing one leaves the other.
    /// </summary>
    public DeepSkyObjectSearchFilterDto DeepCopy()
    {
        var copy = (DeepSkyObjectSearchFilterDto)MemberwiseClone();
        copy.Catalogs = Catalogs != null ? new List<string>(Catalogs) : null;
        copy.ObjectTypes = ObjectTypes != null ? new List<string>(ObjectTypes) : null;
        copy.Constellations = Constellations != null ? new List<string>(Constellations) : null;
        copy.RaRange = RaRange?.ToArray();
        copy.DecRange = DecRange?.ToArray();
        copy.RequiredObservabilityFilters = RequiredObservabilityFilters != null ? new List<string>(RequiredObservabilityFilters) : null;
        copy.ObservationWindow = ObservationWindow?.DeepCopy();
        copy.SearchNearby = SearchNearby == null ? new SearchNearbyDto() : new SearchNearbyDto
        {
            IsActive = SearchNearby.IsActive,
            CenterRA = SearchNearby.CenterRA,
            CenterDec = SearchNearby.CenterDec,
            SearchRadiusDegrees = SearchNearby.SearchRadiusDegrees,
            SortByDistanceAscending = SearchNearby.SortByDistanceAscending
        };
        copy.LoadByDsoIds = new List<Guid>(LoadByDsoIds ?? new());
        copy.SkippedDsoIds = new List<Guid>(SkippedDsoIds ?? new());
        return copy;
    }
}
