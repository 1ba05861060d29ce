/*
 * Fetches weather forecasts from a backend endpoint and keeps them in a process-wide cache keyed
 * by rounded coordinates and day count. Entries expire after two hours and the cache holds about
 * 256 entries. GetForecastAsync returns an unexpired cached entry if there is one, otherwise it
 * calls the API. A non-success status or any exception produces a placeholder forecast of
 * zero-valued days, which is cached for the full lifetime like a real result. Every forecast
 * returned passes through SanitizeForecast, which turns non-finite numbers into zero and uses the
 * placeholder when the payload is null or has no days.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Blazor.Services.Api.Weather.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Weather;

namespace Blazor.Services.Api.Weather
{
    public class WeatherApiService : IWeatherApiService
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<WeatherApiService> _logger;
        /// <summary>
        /// The cache is static, so all instances share it. Each tuple holds the forecast and its
        /// absolute expiry time.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (WeatherForecastResponseDto Forecast, DateTimeOffset ExpiresAtUtc)> _forecastCache = new();
        private static readonly TimeSpan ForecastCacheTtl = TimeSpan.FromHours(2);
        private const int ForecastCacheMaxEntries = 256;

        public WeatherApiService(HttpClient httpClient, ILogger<WeatherApiService> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<WeatherForecastResponseDto> GetForecastAsync(double latitude, double longitude, int days = 7)
        {
            // Days are clamped to 1..14, so 0 becomes 1 and 30 becomes 14. The clamped value feeds
            // the cache key, the request URI and the fallback.
            var value = Math.Clamp(days, 1, 14);
            var cacheKey = BuildCacheKey(latitude, longitude, value);
            var now = DateTimeOffset.UtcNow;

            if (_forecastCache.TryGetValue(cacheKey, out var cached) && cached.ExpiresAtUtc > now)
            {
                // A cache hit is sanitized again and written back with its original expiry, so a
                // hit never extends an entry's lifetime.
                var sanitizedCached = SanitizeForecast(cached.Forecast, latitude, longitude, value);
                _forecastCache[cacheKey] = (sanitizedCached, cached.ExpiresAtUtc);
                return sanitizedCached;
            }

            try
            {
                // Invariant culture keeps "." as the decimal separator whatever the user's locale
                // is.
                var uri = $"api/weather/forecast?latitude={latitude.ToString(CultureInfo.InvariantCulture)}&longitude={longitude.ToString(CultureInfo.InvariantCulture)}&days={value}";
                var response = await _httpClient.GetAsync(uri);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogWarning(
                        "Weather forecast API returned {StatusCode} for lat={Lat}, lon={Lon}. Using fallback forecast.",
                        (int)response.StatusCode,
                        latitude,
                        longitude);

                    // The fallback is cached for the full two hours, so this key is not fetched
                    // again until the entry expires or is evicted.
                    var fallback = CreateFallbackForecast(latitude, longitude, value);
                    CacheForecast(cacheKey, fallback);
                    return fallback;
                }

                var forecast = await response.Content.ReadFromJsonAsync<WeatherForecastResponseDto>();
                var sanitized = SanitizeForecast(forecast, latitude, longitude, value);
                CacheForecast(cacheKey, sanitized);
                return sanitized;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogWarning(ex, "Error fetching weather forecast for lat={Lat}, lon={Lon}. Using fallback forecast.", latitude, longitude);
                var fallback = CreateFallbackForecast(latitude, longitude, value);
                CacheForecast(cacheKey, fallback);
                return fallback;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Unexpected error fetching weather forecast for lat={Lat}, lon={Lon}. Using fallback forecast.", latitude, longitude);
                var fallback = CreateFallbackForecast(latitude, longitude, value);
                CacheForecast(cacheKey, fallback);
                return fallback;
            }
        }

        private static string BuildCacheKey(double latitude, double longitude, int days)
        {
            // Coordinates are rounded to four decimals, so 51.50731, -0.12781 with 7 days gives
            // the key "51.5073:-0.1278:7". Points closer than about 0.0001 degrees share an entry.
            var lat = Math.Round(latitude, 4).ToString("F4", CultureInfo.InvariantCulture);
            var lon = Math.Round(longitude, 4).ToString("F4", CultureInfo.InvariantCulture);
            return $"{lat}:{lon}:{days}";
        }

        private static void CacheForecast(string cacheKey, WeatherForecastResponseDto forecast)
        {
            CleanupCacheIfNeeded();
            _forecastCache[cacheKey] = (forecast, DateTimeOffset.UtcNow.Add(ForecastCacheTtl));
        }

        private static void CleanupCacheIfNeeded()
        {
            var now = DateTimeOffset.UtcNow;

            // ConcurrentDictionary allows entries to be removed while it is being enumerated, so
            // expired entries are dropped in the same pass.
            foreach (var cache in _forecastCache)
            {
                if (cache.Value.ExpiresAtUtc <= now)
                {
                    _forecastCache.TryRemove(cache.Key, out _);
                }
            }

            if (_forecastCache.Count <= ForecastCacheMaxEntries)
            {
                return;
            }

            // For example, 260 live entries remove 4. Every entry gets the same TTL at insert, so
            // the earliest expiry marks the earliest stored forecast.
            var entriesToRemove = _forecastCache.Count - ForecastCacheMaxEntries;
            var oldestKeys = _forecastCache
                .OrderBy(kvp => kvp.Value.ExpiresAtUtc)
                .Take(entriesToRemove)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var key in oldestKeys)
            {
                _forecastCache.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// The placeholder has one zeroed day per requested day, starting from today's UTC date,
        /// with the timezone set to UTC.
        /// </summary>
        private static WeatherForecastResponseDto CreateFallbackForecast(double latitude, double longitude, int days)
        {
            var response = new WeatherForecastResponseDto
            {
                Latitude = latitude,
                Longitude = longitude,
                Timezone = "UTC"
            };

            for (var i = 0; i < days; i++)
            {
                response.Forecasts.Add(new WeatherForecastDto
                {
                    Date = DateTime.UtcNow.Date.AddDays(i),
                    Temperature = 0,
                    PrecipitationProbability = 0,
                    CloudCoverPercent = 0,
                    Humidity = 0,
                    WindSpeed = 0,
                    SeeingQuality = 0,
                    ObservingQuality = 0
                });
            }

            return response;
        }

        private static WeatherForecastResponseDto SanitizeForecast(WeatherForecastResponseDto forecast, double latitude, double longitude, int days)
        {
            // ReadFromJsonAsync returns null for a JSON "null" body, and the placeholder is used
            // in that case.
            if (forecast == null)
            {
                forecast = CreateFallbackForecast(latitude, longitude, days);
            }

            forecast.Latitude = SanitizeNumber(forecast.Latitude);
            forecast.Longitude = SanitizeNumber(forecast.Longitude);
            forecast.Forecasts ??= [];

            // A payload with no days is replaced wholesale, so the server's coordinates are
            // dropped in favour of the requested ones.
            if (forecast.Forecasts.Count == 0)
            {
                return CreateFallbackForecast(latitude, longitude, days);
            }

            foreach (var day in forecast.Forecasts)
            {
                day.CloudCoverPercent = SanitizeNumber(day.CloudCoverPercent);
                day.SeeingQuality = SanitizeNumber(day.SeeingQuality);
                day.PrecipitationProbability = SanitizeNumber(day.PrecipitationProbability);
                day.Humidity = SanitizeNumber(day.Humidity);
                day.WindSpeed = SanitizeNumber(day.WindSpeed);
                day.Temperature = SanitizeNumber(day.Temperature);
                day.ObservingQuality = SanitizeNumber(day.ObservingQuality);
            }

            return forecast;
        }

        private static double SanitizeNumber(double value)
        {
            // NaN, positive infinity and negative infinity all become 0; every finite value passes
            // through unchanged.
            if (!double.IsFinite(value))
            {
                return 0;
            }

            return value;
        }
    }
}
