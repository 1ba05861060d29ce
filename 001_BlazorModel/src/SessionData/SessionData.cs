using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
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

    public ObservatoryDto? SelectedObservatory { get; set; }

    public AstronomicalData CurrentAstronomicalData { get; set; } = new() { Date = DateTime.Today };

    public Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> FilterMoonAvoidanceProfiles { get; set; } = new();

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
