/*
 * A sky position given both as altitude/azimuth and as right ascension/declination.
 */
namespace Shared.Model.Common;

public class CelestialPositionDto
{
    public double Altitude { get; set; }
    public double Azimuth { get; set; }
    public double Declination { get; set; }
    public double RightAscension { get; set; }
}
