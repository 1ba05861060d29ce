/*
 * The moon's position in both coordinate systems, together with its distance and illuminated
 * fraction.
 */
namespace Shared.Model.Common;

public class MoonPositionDto
{
    public double Altitude { get; set; }
    public double Azimuth { get; set; }
    public double Declination { get; set; }
    public double Distance { get; set; }
    public double IlluminatedFraction { get; set; }
    public double RightAscension { get; set; }
}
