/*
 * Type for a weather data point; it declares no members.
 */
namespace Shared.Model.DTO.Client;

public class WeatherDataPointDto
{

}
