/*
 * Looks up an observing-quality score for each requested night at an observatory. It uses a
 * forecast already cached in the shared session data when one exists, and otherwise fetches a
 * forecast and caches it.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Weather.Interfaces;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Weather;

namespace Blazor.Services.View.Logic;

public class WeatherDataService
{
    private readonly IWeatherApiService _weatherService;
    private readonly SessionData _sessionData;

    public WeatherDataService(IWeatherApiService weatherService, SessionData sessionData)
    {
        _weatherService = weatherService;
        _sessionData = sessionData;
    }

    public async Task<Dictionary<DateTime, double?>> LoadWeatherDataForDatesAsync(ObservatoryDto? observatory, IEnumerable<DateTime> dates)
    {
        var result = new Dictionary<DateTime, double?>();

        if (observatory == null)
            return result;

        // Dates are cut to midnight, deduplicated and sorted, so the last one sets the forecast
        // length and each night gets a single key.
        var sessionDates = dates.Select(d => d.Date).Distinct().OrderBy(d => d).ToList();
        if (!sessionDates.Any())
            return result;

        try
        {
            var firstDate = sessionDates.First();
            // If every date is already past, Math.Max still asks for one day: a last date of
            // yesterday gives 0, which is raised to 1.
            var lastDate = sessionDates.Last();
            // The span runs from today to the last night and counts both ends, e.g. today the 3rd and a night on the 5th give 3 days.
            var daysSpan = Math.Max(1, (int)(lastDate - DateTime.Today).TotalDays + 1);

            var cachedWeather = _sessionData.GetCachedWeatherForecast(observatory.Id, daysSpan);
            var forecast = cachedWeather ?? await _weatherService.GetForecastAsync(
                observatory.Latitude,
                observatory.Longitude,
                daysSpan);

            if (cachedWeather == null && forecast != null)
            {
                _sessionData.CacheWeatherForecast(observatory.Id, forecast);
            }

            if (forecast?.Forecasts != null)
            {
                foreach (var date in sessionDates)
                {
                    var forecastDay = forecast.Forecasts.FirstOrDefault(f => f.Date.Date == date.Date);
                    // A night beyond the forecast's range gets a null entry rather than being left
                    // out.
                    result[date] = forecastDay?.ObservingQuality;
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the caller may get an empty or partly filled dictionary.
            Console.WriteLine($"Failed to load weather data: {ex.Message}");
        }

        return result;
    }
}
