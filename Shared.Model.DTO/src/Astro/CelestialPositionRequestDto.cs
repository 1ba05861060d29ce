/*
 * Asks where a right ascension and declination lie at a given time and place.
 */
namespace Shared.Model.DTO.Astro;

public class CelestialPositionRequestDto
{
    public DateTime DateTime { get; set; }
    public double Declination { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double RightAscension { get; set; }
}
