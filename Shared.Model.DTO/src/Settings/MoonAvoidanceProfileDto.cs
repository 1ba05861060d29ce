namespace Shared.Model.DTO.Settings;

/// <summary>
/// Lorentzian moon avoidance: the required separation is FullMoonDistanceDegrees at full moon and
/// falls off with the number of days away from full moon, halving at WidthInDays.
/// </summary>
public class MoonAvoidanceProfileDto
{
    private const double SynodicHalfMonthDays = 14.765;

    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsSystemDefault { get; set; }
    public int FullMoonDistanceDegrees { get; set; }
    public int WidthInDays { get; set; }
    public double MinMoonAltitudeDegrees { get; set; }

    /// <summary>
    /// Required moon distance in degrees for an illuminated fraction between 0 (new) and 1 (full).
    /// </summary>
    public double CalculateAvoidanceDistance(double moonIlluminatedFraction)
    {
        var fraction = Math.Clamp(moonIlluminatedFraction, 0.0, 1.0);
        // Illuminated fraction k = (1 + cos(phase angle)) / 2, so the phase angle from full moon
        // is acos(2k - 1); it maps linearly onto days from full moon.
        var daysFromFull = Math.Acos(2 * fraction - 1) / Math.PI * SynodicHalfMonthDays;
        if (WidthInDays <= 0)
        {
            return daysFromFull == 0 ? FullMoonDistanceDegrees : 0;
        }
        var ratio = daysFromFull / WidthInDays;
        return FullMoonDistanceDegrees / (1 + ratio * ratio);
    }

    /// <summary>
    /// Required distance for illumination 0%, 10%, ... 100%.
    /// </summary>
    public List<(int IlluminationPercent, double DistanceDegrees)> GetPhaseDistanceTable()
    {
        var table = new List<(int, double)>();
        for (int percent = 0; percent <= 100; percent += 10)
        {
            table.Add((percent, CalculateAvoidanceDistance(percent / 100.0)));
        }
        return table;
    }
}
