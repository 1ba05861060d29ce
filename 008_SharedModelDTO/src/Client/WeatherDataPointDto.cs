namespace Shared.Model.DTO.Client;

public class WeatherDataPointDto
{
    public int AngularDistanceToMoon { get; set; }
    public string? DsoPosition { get; set; }
    public string? MoonPosition { get; set; }
    public double? ObservatoryHorizonAltitude { get; set; }
    public DateTime? Time { get; set; }
}
