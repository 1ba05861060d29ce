/*
 * A moon position query for a time, a place and a Height at that place.
 */
namespace Shared.Model.DTO.Astro;

public class MoonPositionRequestDto
{
    public DateTime DateTime { get; set; }
    public double Height { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
