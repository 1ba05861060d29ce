/*
 * Asks for the next opposition after FromDate for a given right ascension and declination.
 */
namespace Shared.Model.DTO.Astro;

public class NextOppositionRequestDto
{
    public double Declination { get; set; }
    public DateTime FromDate { get; set; }
    public double RightAscension { get; set; }
}
