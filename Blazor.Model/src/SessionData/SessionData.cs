using Blazor.Model.ViewModel;
using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Users;
using Shared.Model.DTO.Weather;

namespace Blazor.Model.SessionData;

/// <summary>
/// State of the running session shared by every page and service: the selected observatory, the
/// night's astronomical data, the moon-avoidance profile of each filter, the seasonal cache status
/// and a per-observatory weather forecast cache.
/// </summary>
public class SessionData
{
    /// <summary>
    /// A cached forecast is served for this long after it was fetched.
    /// </summary>
    private static readonly TimeSpan WeatherForecastCacheDuration = TimeSpan.FromHours(1);

    private readonly Dictionary<Guid, (WeatherForecastResponseDto Forecast, DateTime CachedAtUtc)> _weatherForecasts = new();
    private readonly object _sync = new();

    /// <summary>
    /// Meridian flip settings count as fresh for this long after they were loaded.
    /// </summary>
    private static readonly TimeSpan MeridianFlipCacheDuration = TimeSpan.FromMinutes(5);

    private AstronomicalData _currentAstronomicalData = new() { Date = DateTime.Today };
    private Guid? _astronomicalDataObservatoryId;
    private CoordinateFormat _currentCoordinateFormat = CoordinateFormat.ColonSeparated;
    private bool _isOfflineDatabaseAvailable;
    private Task<MeridianFlipSettingsDto?>? _meridianFlipLoad;

    public ObservatoryDto? SelectedObservatory { get; set; }

    public Guid? CurrentObservatoryId => SelectedObservatory?.Id;

    /// <summary>
    /// The night the session shows. Setting it records the observatory selected at that moment,
    /// which HasDifferentAstroData compares against.
    /// </summary>
    public AstronomicalData CurrentAstronomicalData
    {
        get => _currentAstronomicalData;
        set
        {
            _currentAstronomicalData = value;
            _astronomicalDataObservatoryId = SelectedObservatory?.Id;
        }
    }

    public DateTime? AstroNightStart { get; set; }

    public double ObservatorySiteElevationMeters { get; set; }

    public Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> FilterMoonAvoidanceProfiles { get; set; } = new();

    public List<MoonAvoidanceProfileDto> AvailableMoonAvoidanceProfiles { get; set; } = new();

    /// <summary>
    /// When the moon avoidance assignments were last taken over (UTC); null until the first time.
    /// </summary>
    public DateTime? LastMoonAvoidanceUpdate { get; private set; }

    /// <summary>Null until loaded.</summary>
    public List<ObservatoryDto>? Observatories { get; set; }

    /// <summary>Null until loaded.</summary>
    public List<EquipmentDto>? Equipments { get; set; }

    public List<TargetListDto> TargetLists { get; set; } = new();

    public List<TargetTypeDto>? TargetTypes { get; set; }

    public List<string>? DSOCatalogs { get; set; }

    public List<ConstellationDisplayDto>? DSOConstellationsDisplay { get; set; }

    public List<ObjectTypeDisplayDto>? DSOObjectTypesBaseOnly { get; set; }

    public IEnumerable<ConstellationDto>? Constellations { get; set; }

    public List<TimeZoneInfo>? AvailableTimeZones { get; set; }

    /// <summary>
    /// "DMS" or "DEG": how observatory coordinates are entered.
    /// </summary>
    public string ObservatoryCoordinateFormat { get; set; } = "DMS";

    public List<PathPlaceholderDto> Placeholders { get; set; } = new();

    public List<WorkingDirectoryDto> WorkingDirectories { get; set; } = new();

    public List<ClientStatusDto>? CachedClientStatuses { get; set; }

    public DateTime? ClientStatusCacheTime { get; set; }

    public List<SchedulerConfigurationDto>? CachedSchedulerConfigurations { get; set; }

    public MeridianFlipSettingsDto? CachedMeridianFlipSettings { get; private set; }

    /// <summary>When CachedMeridianFlipSettings was loaded (UTC).</summary>
    public DateTime? MeridianFlipCachedAt { get; private set; }

    /// <summary>
    /// Loads the user's meridian flip settings; set once by the host so the session can reload them.
    /// </summary>
    public Func<Task<MeridianFlipSettingsDto?>>? MeridianFlipSettingsLoader { get; set; }

    /// <summary>
    /// Loads the astronomical data of an observatory for a date; set once by the host so the
    /// session can reload its night.
    /// </summary>
    public Func<ObservatoryDto, DateTime, Task<AstronomicalData?>>? AstronomicalDataLoader { get; set; }

    private ConfigUserService? _configUserService;

    /// <summary>The user's planning choices (observation date, last observatory).</summary>
    public ConfigUserService ConfigUserService => _configUserService ??= new ConfigUserService(this);

    public UserSubscriptionDto? CurrentUserSubscription { get; private set; }

    /// <summary>
    /// True once a subscription answer (also "none") has been stored.
    /// </summary>
    public bool HasLoadedSubscription { get; private set; }

    public TargetSearchState TargetSearchState { get; set; } = new();

    public CommunityTargetSearchState CommunityTargetSearchState { get; set; } = new();

    public SchedulerDashboardState SchedulerDashboardState { get; set; } = new();

    public NavigationContext? NavigationContext { get; set; }

    public string? NavigationSource { get; set; }

    public DeepSkyObjectDto? CurrentTargetDso { get; set; }

    public TargetSearchResult? PendingTargetSettings { get; set; }

    public ScheduledTargetDto? PendingScheduledTarget { get; set; }

    public DeepSkyObjectSearchFilterDto? LastDSOSearchFilter { get; private set; }

    public DeepSkyObjectSearchResponseDto? LastDSOSearchResponse { get; private set; }

    public bool IsDSOSearchRefreshing { get; set; }

    public Dictionary<Guid, BatchChartDataResponseDto> DSOChartData { get; } = new();

    public CoordinateFormat CurrentCoordinateFormat => _currentCoordinateFormat;

    /// <summary>
    /// Setting a new value raises OnOfflineDatabaseStatusChanged.
    /// </summary>
    public bool IsOfflineDatabaseAvailable
    {
        get => _isOfflineDatabaseAvailable;
        set
        {
            if (_isOfflineDatabaseAvailable == value)
            {
                return;
            }

            _isOfflineDatabaseAvailable = value;
            OnOfflineDatabaseStatusChanged?.Invoke();
        }
    }

    public event Action? OnObservatoryChanged;
    public event Action? OnDateChanged;
    public event Action? OnObservatoryOrDateChanged;
    public event Action? OnObservatoriesUpdated;
    public event Action? OnAstronomicalDataUpdated;
    public event Action? OnCoordinateFormatChanged;
    public event Action? OnSubscriptionUpdated;
    public event Action? OnOfflineDatabaseStatusChanged;

    public void SetCurrentUserSubscription(UserSubscriptionDto? subscription)
    {
        CurrentUserSubscription = subscription;
        HasLoadedSubscription = true;
        OnSubscriptionUpdated?.Invoke();
    }

    /// <summary>
    /// Selects the observatory and tells the subscribers; selecting the one already selected
    /// raises nothing.
    /// </summary>
    public void SetSelectedObservatory(ObservatoryDto? observatory)
    {
        var changed = SelectedObservatory?.Id != observatory?.Id;
        SelectedObservatory = observatory;
        if (changed)
        {
            OnObservatoryChanged?.Invoke();
            OnObservatoryOrDateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Replaces the observatory list. The selection keeps its observatory (the new copy of it);
    /// when that observatory is gone, the default one (else the first) is selected.
    /// </summary>
    public void UpdateObservatories(List<ObservatoryDto> observatories)
    {
        Observatories = observatories ?? new List<ObservatoryDto>();
        var selected = SelectedObservatory is null
            ? null
            : Observatories.FirstOrDefault(o => o.Id == SelectedObservatory.Id);
        selected ??= Observatories.FirstOrDefault(o => o.IsDefault) ?? Observatories.FirstOrDefault();

        if (selected?.Id != SelectedObservatory?.Id)
        {
            SetSelectedObservatory(selected);
        }
        else
        {
            SelectedObservatory = selected;
        }

        OnObservatoriesUpdated?.Invoke();
    }

    /// <summary>
    /// True when the session's night is not the one of this date at this observatory.
    /// </summary>
    public bool HasDifferentAstroData(DateTime date, Guid? observatoryId)
    {
        return CurrentAstronomicalData is null ||
               CurrentAstronomicalData.Date.Date != date.Date ||
               _astronomicalDataObservatoryId != observatoryId;
    }

    /// <summary>
    /// Loads the night of the date for the selected observatory through AstronomicalDataLoader.
    /// Without an observatory, a loader or an answer the session keeps its night.
    /// </summary>
    public async Task UpdateAstronomicalDataAsync(DateTime date)
    {
        var observatory = SelectedObservatory;
        if (observatory is null || AstronomicalDataLoader is null)
        {
            return;
        }

        var data = await AstronomicalDataLoader(observatory, date);
        if (data is null)
        {
            return;
        }

        var dateChanged = CurrentAstronomicalData?.Date.Date != data.Date.Date;
        CurrentAstronomicalData = data;
        OnAstronomicalDataUpdated?.Invoke();
        if (dateChanged)
        {
            OnDateChanged?.Invoke();
            OnObservatoryOrDateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Takes over the night, the observatory and the moon avoidance assignments from one answer.
    /// An assignment without its profile takes the profile of the same id from the list.
    /// </summary>
    public void UpdateAstronomicalDataWithMoonAvoidance(
        AstronomicalData? astronomicalData,
        ObservatoryDto observatory,
        List<UserFilterMoonAvoidanceAssignmentDto>? filterAssignments,
        List<MoonAvoidanceProfileDto>? availableProfiles)
    {
        var previousDate = CurrentAstronomicalData?.Date.Date;
        var observatoryChanged = SelectedObservatory?.Id != observatory?.Id;
        SelectedObservatory = observatory;

        AvailableMoonAvoidanceProfiles = availableProfiles ?? new List<MoonAvoidanceProfileDto>();
        var profiles = new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>();
        foreach (var assignment in filterAssignments ?? new List<UserFilterMoonAvoidanceAssignmentDto>())
        {
            if (assignment.StandardFilter is not ECameraFilter filter)
            {
                continue;
            }

            profiles[filter] = new UserFilterMoonAvoidanceProfileDto
            {
                StandardFilter = filter,
                MoonAvoidanceProfile = assignment.MoonAvoidanceProfile
                    ?? AvailableMoonAvoidanceProfiles.FirstOrDefault(p => p.Id == assignment.MoonAvoidanceProfileId)
            };
        }

        FilterMoonAvoidanceProfiles = profiles;
        LastMoonAvoidanceUpdate = DateTime.UtcNow;

        if (astronomicalData is not null)
        {
            CurrentAstronomicalData = astronomicalData;
        }

        var dateChanged = previousDate != CurrentAstronomicalData?.Date.Date;
        if (observatoryChanged)
        {
            OnObservatoryChanged?.Invoke();
        }

        if (dateChanged)
        {
            OnDateChanged?.Invoke();
        }

        if (observatoryChanged || dateChanged)
        {
            OnObservatoryOrDateChanged?.Invoke();
        }

        OnAstronomicalDataUpdated?.Invoke();
    }

    /// <summary>
    /// Takes over the user's filter assignments (keyed by their standard filter; others are
    /// skipped) and the profiles they can choose from.
    /// </summary>
    public void UpdateMoonAvoidanceProfiles(
        List<UserFilterMoonAvoidanceProfileDto>? filterAssignments,
        List<MoonAvoidanceProfileDto>? availableProfiles)
    {
        FilterMoonAvoidanceProfiles = (filterAssignments ?? new List<UserFilterMoonAvoidanceProfileDto>())
            .Where(a => a.StandardFilter.HasValue)
            .GroupBy(a => a.StandardFilter!.Value)
            .ToDictionary(g => g.Key, g => g.Last());
        AvailableMoonAvoidanceProfiles = availableProfiles ?? new List<MoonAvoidanceProfileDto>();
        LastMoonAvoidanceUpdate = DateTime.UtcNow;
    }

    /// <summary>
    /// Switches the app-wide coordinate format between sexagesimal and decimal degrees.
    /// </summary>
    public void ToggleFormat()
    {
        _currentCoordinateFormat = _currentCoordinateFormat == CoordinateFormat.DecimalDegrees
            ? CoordinateFormat.ColonSeparated
            : CoordinateFormat.DecimalDegrees;
        OnCoordinateFormatChanged?.Invoke();
    }

    /// <summary>
    /// Keeps the last search (a copy of its filter) and its answer for the return to the page.
    /// </summary>
    public void UpdateDSOSearchResults(DeepSkyObjectSearchFilterDto filter, DeepSkyObjectSearchResponseDto response)
    {
        LastDSOSearchFilter = filter?.DeepCopy();
        LastDSOSearchResponse = response;
    }

    /// <summary>
    /// Adds the chart data to the session's, replacing what it held for the same objects.
    /// </summary>
    public void UpdateDSOChartData(Dictionary<Guid, BatchChartDataResponseDto> chartData)
    {
        foreach (var (id, data) in chartData)
        {
            DSOChartData[id] = data;
        }
    }

    /// <summary>
    /// A chart request for the session's night at the selected observatory: from 16:00 on the
    /// night's date to 10:00 the next day, in five-minute steps.
    /// </summary>
    public BatchChartDataRequestDto GetChartDataRequestDto()
    {
        var date = (CurrentAstronomicalData?.Date ?? DateTime.Today).Date;
        return new BatchChartDataRequestDto
        {
            Observatory = SelectedObservatory,
            StartTime = date.AddHours(16),
            EndTime = date.AddHours(34),
            TimeStep = TimeSpan.FromMinutes(5)
        };
    }

    public BatchChartDataRequestDto GetChartDataRequestDto(DateTime start, DateTime end, double rightAscension, double declination)
    {
        var request = GetChartDataRequestDto();
        request.StartTime = start;
        request.EndTime = end;
        request.RightAscension = rightAscension;
        request.Declination = declination;
        return request;
    }

    /// <summary>
    /// The cached meridian flip settings while they are fresh; waits for a load in progress.
    /// Null when nothing fresh is held.
    /// </summary>
    public async Task<MeridianFlipSettingsDto?> GetCachedMeridianFlipSettingsAsync()
    {
        var load = _meridianFlipLoad;
        if (load is not null)
        {
            return await load;
        }

        return CachedMeridianFlipSettings is not null &&
               MeridianFlipCachedAt.HasValue &&
               DateTime.UtcNow - MeridianFlipCachedAt.Value < MeridianFlipCacheDuration
            ? CachedMeridianFlipSettings
            : null;
    }

    /// <summary>
    /// Loads the meridian flip settings again through MeridianFlipSettingsLoader and caches them.
    /// Without a loader the cached settings are returned as they are.
    /// </summary>
    public async Task<MeridianFlipSettingsDto?> ReloadMeridianFlipSettingsAsync()
    {
        if (MeridianFlipSettingsLoader is null)
        {
            return CachedMeridianFlipSettings;
        }

        var load = MeridianFlipSettingsLoader();
        _meridianFlipLoad = load;
        try
        {
            var settings = await load;
            CachedMeridianFlipSettings = settings;
            MeridianFlipCachedAt = DateTime.UtcNow;
            return settings;
        }
        finally
        {
            if (ReferenceEquals(_meridianFlipLoad, load))
            {
                _meridianFlipLoad = null;
            }
        }
    }

    public SeasonalObservabilityCacheStatus SeasonalObservabilityCacheStatus { get; private set; } = new();

    /// <summary>
    /// Raised after each status update, on the thread that made it.
    /// </summary>
    public event Action? OnSeasonalObservabilityCacheStatusChanged;

    public void UpdateSeasonalObservabilityCacheStatus(SeasonalObservabilityCacheStatus status)
    {
        SeasonalObservabilityCacheStatus = status ?? new SeasonalObservabilityCacheStatus();
        OnSeasonalObservabilityCacheStatusChanged?.Invoke();
    }

    /// <summary>
    /// The forecast cached for the observatory when it is younger than an hour and holds at least
    /// the requested number of days; null otherwise.
    /// </summary>
    public WeatherForecastResponseDto? GetCachedWeatherForecast(Guid observatoryId, int days)
    {
        lock (_sync)
        {
            if (!_weatherForecasts.TryGetValue(observatoryId, out var cached) ||
                DateTime.UtcNow - cached.CachedAtUtc > WeatherForecastCacheDuration ||
                (cached.Forecast.Forecasts?.Count ?? 0) < days)
            {
                return null;
            }

            return cached.Forecast;
        }
    }

    public void CacheWeatherForecast(Guid observatoryId, WeatherForecastResponseDto forecast)
    {
        lock (_sync)
        {
            _weatherForecasts[observatoryId] = (forecast, DateTime.UtcNow);
        }
    }
}
