namespace Shared.Model.DTO.Common;

/// <summary>
/// One point of a horizon profile: the altitude (degrees) at an azimuth (degrees).
/// </summary>
public class AltAzCoordDto
{
    public double Azimuth { get; set; }
    public double Altitude { get; set; }
}
