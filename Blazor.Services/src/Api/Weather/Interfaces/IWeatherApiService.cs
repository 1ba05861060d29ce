using Shared.Model.DTO.Weather;

namespace Blazor.Services.Api.Weather.Interfaces;

/// <summary>
/// Interface for weather API service operations
/// </summary>
public interface IWeatherApiService
{
    /// <summary>
    /// Gets daily weather forecast for the next N days (default 7)
    /// </summary>
    Task<WeatherForecastResponseDto?> GetForecastAsync(double latitude, double longitude, int days = 7);
}
