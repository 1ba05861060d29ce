using Shared.Model.DTO.Weather;

namespace Shared.Services.Weather
{
    /// <summary>
    /// Interface for weather forecast services (BOM, BOM Graph, etc.)
    /// </summary>
    public interface IWeatherService
    {
        /// <summary>
        /// Gets weather forecast for the specified location
        /// </summary>
        /// <param name="latitude">Latitude coordinate</param>
        /// <param name="longitude">Longitude coordinate</param>
        /// <param name="days">Number of forecast days (1-10)</param>
        /// <returns>Weather forecast response</returns>
        Task<WeatherForecastResponseDto> GetForecastAsync(double latitude, double longitude, int days = 7);
        
    }
}
