using Shared.Model.DTO.Common;

namespace Shared.Model.DTO.Settings;

public class ObservatoryDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Notes { get; set; }
    public bool IsDefault { get; set; }
    /// <summary>Latitude in degrees, north positive.</summary>
    public double Latitude { get; set; }
    /// <summary>Longitude in degrees, east positive.</summary>
    public double Longitude { get; set; }
    /// <summary>Elevation above sea level in metres.</summary>
    public double Elevation { get; set; }
    public double SiteElevationMeters { get; set; }
    /// <summary>Time zone id (IANA or Windows) of the site.</summary>
    public string? Timezone { get; set; }
    /// <summary>Minimum altitude in degrees a target must reach.</summary>
    public double MinAltitude { get; set; }
    public int? BortleClass { get; set; }
    public double? SkyQualityMpsas { get; set; }
    public List<AltAzCoordDto> CustomHorizonPoints { get; set; } = new();
    public List<EquipmentDto> AssignedEquipment { get; set; } = new();

    /// <summary>Latitude as the user entered or sees it.</summary>
    public string? LatitudeDisplay { get; set; }
    /// <summary>Longitude as the user entered or sees it.</summary>
    public string? LongitudeDisplay { get; set; }

    /// <summary>
    /// The site's time zone; UTC when Timezone is empty or unknown.
    /// </summary>
    public TimeZoneInfo ObservatoryTimeZoneInfo
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Timezone))
            {
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById(Timezone);
                }
                catch (TimeZoneNotFoundException)
                {
                }
                catch (InvalidTimeZoneException)
                {
                }
            }
            return TimeZoneInfo.Utc;
        }
    }

    public DateTime ConvertUtcToObservatoryTime(DateTime utc)
    {
        var asUtc = utc.Kind == DateTimeKind.Utc ? utc : DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(asUtc, ObservatoryTimeZoneInfo), DateTimeKind.Unspecified);
    }

    public DateTime ConvertObservatoryTimeToUtc(DateTime observatoryTime)
    {
        var local = DateTime.SpecifyKind(observatoryTime, DateTimeKind.Unspecified);
        return TimeZoneInfo.ConvertTimeToUtc(local, ObservatoryTimeZoneInfo);
    }

    public bool HasCustomHorizon() => CustomHorizonPoints != null && CustomHorizonPoints.Count > 0;

    public double GetEffectiveMinimumAltitude() => MinAltitude;

    /// <summary>
    /// Horizon altitude at an azimuth, interpolated linearly between the custom horizon points
    /// (wrapping around north). Without a custom horizon it is the minimum altitude.
    /// </summary>
    public double GetHorizonAltitudeForAzimuth(double azimuth)
    {
        if (!HasCustomHorizon())
        {
            return GetEffectiveMinimumAltitude();
        }

        var az = ((azimuth % 360) + 360) % 360;
        var points = CustomHorizonPoints
            .Select(p => new AltAzCoordDto { Azimuth = ((p.Azimuth % 360) + 360) % 360, Altitude = p.Altitude })
            .OrderBy(p => p.Azimuth)
            .ToList();
        if (points.Count == 1)
        {
            return points[0].Altitude;
        }

        AltAzCoordDto before = points[^1], after = points[0];
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].Azimuth >= az)
            {
                after = points[i];
                before = i > 0 ? points[i - 1] : points[^1];
                break;
            }
            before = points[i];
            after = points[0];
        }

        var span = after.Azimuth - before.Azimuth;
        if (span <= 0) span += 360;
        var offset = az - before.Azimuth;
        if (offset < 0) offset += 360;
        var t = span == 0 ? 0 : offset / span;
        return before.Altitude + (after.Altitude - before.Altitude) * t;
    }

    /// <summary>
    /// "Bortle N" when a class is set, else the sky quality in mag/arcsec², else "Not set".
    /// </summary>
    public string GetSkyQualityDisplayText()
    {
        if (BortleClass.HasValue)
        {
            return $"Bortle {BortleClass.Value}";
        }
        if (SkyQualityMpsas.HasValue)
        {
            return $"{SkyQualityMpsas.Value:0.0} mpsas";
        }
        return "Not set";
    }
}
