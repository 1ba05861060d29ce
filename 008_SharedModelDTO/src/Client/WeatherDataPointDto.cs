namespace Shared.Model.DTO.Client;

public class WeatherDataPointDto
{
    public string? Position { get; set; }
}
