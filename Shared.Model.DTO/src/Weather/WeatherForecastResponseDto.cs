/*
 * Bundles a list of forecast entries with the latitude, longitude and time zone they belong to.
 */
namespace Shared.Model.DTO.Weather
{

    public class WeatherForecastResponseDto
    {
        public List<WeatherForecastDto> Forecasts { get; set; } = new();
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Timezone { get; set; } = string.Empty;
    }
}
