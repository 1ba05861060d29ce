/*
 * Sun and moon times for one Date. Every begin, end, rise and set time may be null, while Date and
 * MoonIlluminatedFraction always hold a value.
 */
namespace Shared.Model.DTO.Astro;

public class AstronomicalData
{
    public DateTime? AstronomicalBegin { get; set; }
    public DateTime? AstronomicalEnd { get; set; }
    public DateTime? CivilBegin { get; set; }
    public DateTime? CivilEnd { get; set; }
    public DateTime Date { get; set; }
    public double MoonIlluminatedFraction { get; set; }
    public DateTime? MoonRise { get; set; }
    public DateTime? MoonSet { get; set; }
    public DateTime? NauticalBegin { get; set; }
    public DateTime? NauticalEnd { get; set; }
}
