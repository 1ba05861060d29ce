using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Astronomy.Interfaces;

/// <summary>
/// Astronomy calculations done on this device: sun and moon, twilight, object positions over the
/// night and the chart data built from them.
/// Right ascension and declination are in degrees throughout. A time of kind Utc is taken as UTC;
/// the calls that receive an observatory read any other time as observatory wall-clock time,
/// the calls that receive only a latitude and longitude read it as this machine's local time.
/// </summary>
public interface IAstronomyService
{
    /// <summary>
    /// Sun, moon and twilight data for the night that begins on the observatory-local date of
    /// <paramref name="date"/>. Event times are returned in UTC.
    /// </summary>
    Task<AstronomicalData> GetAstronomicalDataAsync(ObservatoryDto observatory, DateTime date);

    /// <summary>
    /// Chart data for the single object of the request, from StartTime to EndTime in TimeStep steps.
    /// </summary>
    Task<BatchChartDataResponseDto> GetBatchChartDataAsync(BatchChartDataRequestDto request);

    /// <summary>
    /// Chart data for several objects over one time range; the three lists are paired by position.
    /// The result is keyed by the object id.
    /// </summary>
    Task<Dictionary<Guid, BatchChartDataResponseDto>> GetBatchChartDataForMultipleDsosAsync(
        List<Guid> dsoIds,
        List<double> rightAscensions,
        List<double> declinations,
        ObservatoryDto observatory,
        DateTime startTime,
        DateTime endTime,
        TimeSpan timeStep);

    /// <summary>
    /// One chart point for each of the given times. Without <paramref name="includeMoon"/> the
    /// moon fields stay unset. <paramref name="precisionDegrees"/>, when given, rounds the
    /// object's altitude and azimuth to that step.
    /// </summary>
    Task<List<ChartDataPointDto>> LoadChartDataForSpecificTimes(
        double rightAscension,
        double declination,
        ObservatoryDto observatory,
        IEnumerable<DateTime> times,
        bool includeMoon,
        CancellationToken cancellationToken = default,
        double? precisionDegrees = null);

    /// <summary>
    /// Topocentric moon position for an observer. The longitude is positive west of Greenwich
    /// here, the height is in metres above sea level.
    /// </summary>
    Task<MoonPositionDto> GetMoonPositionAsync(double latitude, double longitude, double height, DateTime dateTime);

    /// <summary>
    /// Altitude and azimuth (degrees, azimuth from north through east) of a position; longitude
    /// positive east.
    /// </summary>
    Task<(double altitude, double azimuth)> CalculateAltitudeAzimuthAsync(
        double rightAscension,
        double declination,
        double latitude,
        double longitude,
        DateTime dateTime);

    /// <summary>
    /// Great-circle distance in degrees between two positions.
    /// </summary>
    Task<double> CalculateAngularDistanceAsync(double ra1, double dec1, double ra2, double dec2);

    /// <summary>
    /// The first date on or after <paramref name="fromDate"/> when the sun stands opposite the
    /// position in ecliptic longitude, so that it culminates at midnight; null when none is found.
    /// </summary>
    Task<DateTime?> CalculateNextOppositionDateAsync(double rightAscension, double declination, DateTime fromDate);

    /// <summary>
    /// Field of view in degrees of an image from its pixel scale (arcsec per pixel) and size in pixels.
    /// </summary>
    Task<(double width, double height)> CalculateFieldOfViewAsync(double pixelScale, int width, int height);
}
