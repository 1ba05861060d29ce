/*
 * One chart sample at Time. The DSO position, moon position and horizon altitude are nullable,
 * while AngularDistanceToMoon always holds a number.
 */
using Shared.Model.Common;

namespace Shared.Model.DTO.Astro;

public class ChartDataPointDto
{
    public double AngularDistanceToMoon { get; set; }
    public CelestialPositionDto? DsoPosition { get; set; }
    public MoonPositionDto? MoonPosition { get; set; }
    public double? ObservatoryHorizonAltitude { get; set; }
    public DateTime Time { get; set; }
}
