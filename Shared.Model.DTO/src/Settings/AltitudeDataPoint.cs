/*
 * One timed UTC sample of altitude, azimuth and moon distance, with an optional filter and an
 * optional moon altitude.
 */
namespace Shared.Model.DTO.Settings;

public class AltitudeDataPoint
{
    public double Altitude { get; set; }
    public double Azimuth { get; set; }
    public string? Filter { get; set; }
    public double? MoonAltitude { get; set; }
    public double MoonDistance { get; set; }
    public DateTime TimeUtc { get; set; }
}
