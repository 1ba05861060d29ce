/*
 * Computes night events, object tracks and moon data on the device: the nested Astro class holds
 * the formulas, and the outer methods convert times and build DTOs. Most incoming times pass
 * through the ToUtc overloads. With an observatory, those overloads read Unspecified times as its
 * wall-clock time; without one, they read them as machine local time. Chart points are converted
 * back to observatory time. FindNight and FindCrossing find night events by sampling an altitude
 * function every ScanStep, and Bisect refines each sign change they find. Batch charting computes
 * the moon once per time and reuses it for every object, and no state is kept besides the logger.
 */
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;

namespace Shared.Services.Astronomy;

/// <summary>
/// Astronomy calculations on this device with the low-precision methods of Meeus' Astronomical
/// Algorithms: sun (ch. 25), moon (ch. 47, main terms), sidereal time (ch. 12), horizontal
/// coordinates (ch. 13), parallax (ch. 40) and illuminated fraction (ch. 48). Positions are good
/// to about a hundredth of a degree for the sun and a few hundredths for the moon; event times to
/// within a minute.
/// </summary>
public class AASharpAstronomyService : IAstronomyService
{
    // Altitudes of the sun's centre that mark sunrise/sunset and the three twilights.
    private const double SunRiseSetAltitude = -0.8333;
    private const double CivilAltitude = -6.0;
    private const double NauticalAltitude = -12.0;
    private const double AstronomicalAltitude = -18.0;

    // Step used when scanning a night for altitude crossings.
    private static readonly TimeSpan ScanStep = TimeSpan.FromMinutes(10);

    private readonly ILogger<AASharpAstronomyService> _logger;

    public AASharpAstronomyService(ILogger<AASharpAstronomyService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. Each twilight level is searched by
    /// FindNight in a noon-to-noon window, so a level the sun does not pass in that window, as at
    /// high latitude in summer, leaves both its begin and end null.
    /// </summary>
    public Task<AstronomicalData> GetAstronomicalDataAsync(ObservatoryDto observatory, DateTime date)
    {
        // Unspecified input is kept as it is; Utc or Local input is moved to the observatory's
        // clock first, so .Date can differ from the input's own date.
        var localDate = ToObservatoryLocal(observatory, date).Date;
        // The night runs from local noon of the date to local noon of the next day.
        var windowStart = ToUtc(observatory, DateTime.SpecifyKind(localDate.AddHours(12), DateTimeKind.Unspecified));
        // Both window ends are built as Unspecified so ToUtc converts them with the observatory's
        // own time rules; 36 hours after local midnight is noon of the following day.
        var windowEnd = ToUtc(observatory, DateTime.SpecifyKind(localDate.AddHours(36), DateTimeKind.Unspecified));
        var latitude = observatory.Latitude;
        var longitude = observatory.Longitude;

        // Local functions capture latitude and longitude, so the search helpers only see a
        // time-to-altitude function; each call recomputes the sun from its Julian day.
        double SunAltitude(DateTime utc)
        {
            var (ra, dec) = Astro.SunEquatorial(Astro.JulianDay(utc));
            return Astro.Altitude(ra, dec, latitude, longitude, utc);
        }

        double MoonAltitude(DateTime utc)
        {
            var moon = Astro.MoonEquatorial(Astro.JulianDay(utc));
            // Standard altitude of the moon's centre at rise and set for a geocentric position.
            var standard = 0.7275 * moon.ParallaxDegrees - 0.5667;
            // Subtracting the standard altitude shifts the curve so that zero marks rise and set;
            // with a parallax of about 0.95°, standard = 0.7275 × 0.95 − 0.5667 ≈ 0.124°.
            return Astro.Altitude(moon.RightAscension, moon.Declination, latitude, longitude, utc) - standard;
        }

        // FindNight returns the evening downward crossing first and the next upward crossing
        // second, so each Begin falls in the evening and each End in the morning.
        var (civilBegin, civilEnd) = FindNight(SunAltitude, CivilAltitude, windowStart, windowEnd);
        var (nauticalBegin, nauticalEnd) = FindNight(SunAltitude, NauticalAltitude, windowStart, windowEnd);
        var (astronomicalBegin, astronomicalEnd) = FindNight(SunAltitude, AstronomicalAltitude, windowStart, windowEnd);
        // At -0.8333° the downward crossing is sunset and the upward one sunrise, which is why the
        // pair is deconstructed as (sunSet, sunRise).
        var (sunSet, sunRise) = FindNight(SunAltitude, SunRiseSetAltitude, windowStart, windowEnd);
        // Rise and set are searched independently over the whole window, so either may be null and
        // the set may come before the rise.
        var moonRise = FindCrossing(MoonAltitude, 0, windowStart, windowEnd, rising: true);
        var moonSet = FindCrossing(MoonAltitude, 0, windowStart, windowEnd, rising: false);

        // The moon's phase is given for local midnight, the middle of the night.
        var midnight = ToUtc(observatory, DateTime.SpecifyKind(localDate.AddDays(1), DateTimeKind.Unspecified));
        // The fraction runs from 0 at new moon to 1 at full moon.
        var illuminated = Astro.MoonIlluminatedFraction(Astro.JulianDay(midnight));

        var data = new AstronomicalData
        {
            Date = localDate,
            CivilBegin = civilBegin,
            CivilEnd = civilEnd,
            NauticalBegin = nauticalBegin,
            NauticalEnd = nauticalEnd,
            AstronomicalBegin = astronomicalBegin,
            AstronomicalEnd = astronomicalEnd,
            MoonRise = moonRise,
            MoonSet = moonSet,
            MoonIlluminatedFraction = illuminated
        };
        _logger.LogDebug("Astronomical data for {Observatory} on {Date:yyyy-MM-dd}: dark {Begin:o} - {End:o}, moon {Moon:P0}",
            observatory.Name, localDate, astronomicalBegin, astronomicalEnd, illuminated);
        return Task.FromResult(data);
    }

    public async Task<BatchChartDataResponseDto> GetBatchChartDataAsync(BatchChartDataRequestDto request)
    {
        // Without an observatory there is nothing to chart.
        if (request.Observatory == null)
        {
            return new BatchChartDataResponseDto();
        }
        // A missing Id becomes Guid.Empty so the single object still has a dictionary key, and the
        // same key reads the result back.
        var id = request.Id ?? Guid.Empty;
        var results = await GetBatchChartDataForMultipleDsosAsync(
            new List<Guid> { id },
            new List<double> { request.RightAscension },
            new List<double> { request.Declination },
            request.Observatory,
            request.StartTime,
            request.EndTime,
            request.TimeStep).ConfigureAwait(false);
        // The multi-object method writes one entry per id, so the lookup finds the single id; the
        // empty response is only a fallback.
        return results.TryGetValue(id, out var response) ? response : new BatchChartDataResponseDto();
    }

    /// <summary>
    /// The three lists are read by the same index i, so rightAscensions or declinations shorter
    /// than dsoIds throws ArgumentOutOfRangeException, and a duplicate id overwrites the earlier
    /// entry with the later one's points.
    /// </summary>
    public Task<Dictionary<Guid, BatchChartDataResponseDto>> GetBatchChartDataForMultipleDsosAsync(
        List<Guid> dsoIds,
        List<double> rightAscensions,
        List<double> declinations,
        ObservatoryDto observatory,
        DateTime startTime,
        DateTime endTime,
        TimeSpan timeStep)
    {
        var result = new Dictionary<Guid, BatchChartDataResponseDto>();
        // A zero or negative step, or an end before the start, yields no times and gives every
        // object an empty DataPoints list.
        var times = StepTimes(ToUtc(observatory, startTime), ToUtc(observatory, endTime), timeStep);
        // The moon is computed once per time and shared by every object.
        var moons = times.Select(t => MoonAt(observatory, t)).ToList();

        for (var i = 0; i < dsoIds.Count; i++)
        {
            var points = new List<ChartDataPointDto>(times.Count);
            for (var t = 0; t < times.Count; t++)
            {
                // moons[t] belongs to times[t]; a null precision leaves altitude and azimuth
                // unrounded.
                points.Add(BuildPoint(rightAscensions[i], declinations[i], observatory, times[t], moons[t], null));
            }
            result[dsoIds[i]] = new BatchChartDataResponseDto { DataPoints = points };
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Each time is converted by its own Kind, so kinds may be mixed, and points keep the input
    /// order. The token is checked before each point, so cancellation throws
    /// OperationCanceledException and no partial list comes back. Unlike the batch path, the moon
    /// is recomputed for every point when requested.
    /// </summary>
    public Task<List<ChartDataPointDto>> LoadChartDataForSpecificTimes(
        double rightAscension,
        double declination,
        ObservatoryDto observatory,
        IEnumerable<DateTime> times,
        bool includeMoon,
        CancellationToken cancellationToken = default,
        double? precisionDegrees = null)
    {
        var points = new List<ChartDataPointDto>();
        foreach (var time in times)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var utc = ToUtc(observatory, time);
            var moon = includeMoon ? MoonAt(observatory, utc) : null;
            points.Add(BuildPoint(rightAscension, declination, observatory, utc, moon, precisionDegrees));
        }
        return Task.FromResult(points);
    }

    public Task<MoonPositionDto> GetMoonPositionAsync(double latitude, double longitude, double height, DateTime dateTime)
    {
        // The longitude of this call is counted positive west.
        return Task.FromResult(MoonAt(latitude, -longitude, height, ToUtc(dateTime)));
    }

    public Task<(double altitude, double azimuth)> CalculateAltitudeAzimuthAsync(
        double rightAscension,
        double declination,
        double latitude,
        double longitude,
        DateTime dateTime)
    {
        var utc = ToUtc(dateTime);
        // Horizontal takes longitude positive east and applies no refraction, so the altitude is
        // geometric.
        var (altitude, azimuth) = Astro.Horizontal(rightAscension, declination, latitude, longitude, utc);
        return Task.FromResult((altitude, azimuth));
    }

    public Task<double> CalculateAngularDistanceAsync(double ra1, double dec1, double ra2, double dec2)
    {
        return Task.FromResult(Astro.AngularDistance(ra1, dec1, ra2, dec2));
    }

    public Task<DateTime?> CalculateNextOppositionDateAsync(double rightAscension, double declination, DateTime fromDate)
    {
        // The object culminates at midnight when the sun's right ascension is 180 degrees from its
        // own. f rises through zero at that moment, about once a year.
        var target = Astro.Normalize(rightAscension + 180.0);
        // F is the sun's right ascension minus the target, wrapped into -180..180, and grows by
        // roughly a degree a day; the test current - previous < 180 rejects a sign change caused
        // by the wrap at ±180 rather than a pass through zero.
        double F(DateTime utc) => Astro.SignedAngle(Astro.SunEquatorial(Astro.JulianDay(utc)).RightAscension - target);

        // The Kind of fromDate is ignored and its date is taken as a UTC midnight, unlike the
        // other methods, which convert by Kind.
        var start = DateTime.SpecifyKind(fromDate.Date, DateTimeKind.Utc);
        var previous = F(start);
        if (Math.Abs(previous) < 1e-9)
        {
            return Task.FromResult<DateTime?>(fromDate.Date);
        }
        // Daily samples over up to 370 days cover a full year of the sun's motion, since the
        // crossing recurs about every 365 days; if none is found the result is null.
        for (var day = 1; day <= 370; day++)
        {
            var t = start.AddDays(day);
            var current = F(t);
            if (previous < 0 && current >= 0 && current - previous < 180)
            {
                // Bisect halves the one-day step of 86400 s about 18 times, until it is under half
                // a second; only the UTC calendar date of the crossing is kept, with its Kind set
                // to Unspecified.
                var crossing = Bisect(F, t.AddDays(-1), t, 0, rising: true);
                return Task.FromResult<DateTime?>(DateTime.SpecifyKind(crossing.Date, DateTimeKind.Unspecified));
            }
            previous = current;
        }
        return Task.FromResult<DateTime?>(null);
    }

    /// <summary>
    /// Example: 1.5 arcsec per pixel over 6000 pixels gives 1.5 × 6000 / 3600 = 2.5°.
    /// </summary>
    public Task<(double width, double height)> CalculateFieldOfViewAsync(double pixelScale, int width, int height)
    {
        // Pixel scale is in arcseconds per pixel.
        return Task.FromResult((pixelScale * width / 3600.0, pixelScale * height / 3600.0));
    }

    /// <summary>
    /// Pairs the object's horizontal position at one UTC instant with the observatory's horizon
    /// altitude at that azimuth; Time is observatory wall-clock time marked Unspecified, and a null
    /// moon leaves the moon fields unset.
    /// </summary>
    private ChartDataPointDto BuildPoint(
        double rightAscension,
        double declination,
        ObservatoryDto observatory,
        DateTime utc,
        MoonPositionDto? moon,
        double? precisionDegrees)
    {
        var (altitude, azimuth) = Astro.Horizontal(rightAscension, declination, observatory.Latitude, observatory.Longitude, utc);
        // Rounding happens only for a positive precision; null, zero or negative keep full values.
        // With 0.5, an altitude of 23.37 gives round(46.74) = 47, then 47 × 0.5 = 23.5.
        if (precisionDegrees is > 0)
        {
            altitude = Math.Round(altitude / precisionDegrees.Value) * precisionDegrees.Value;
            azimuth = Math.Round(azimuth / precisionDegrees.Value) * precisionDegrees.Value;
        }

        // The horizon lookup below receives the azimuth after any rounding.
        var point = new ChartDataPointDto
        {
            Time = DateTime.SpecifyKind(observatory.ConvertUtcToObservatoryTime(utc), DateTimeKind.Unspecified),
            DsoPosition = new CelestialPositionDto
            {
                RightAscension = rightAscension,
                Declination = declination,
                Altitude = altitude,
                Azimuth = azimuth
            },
            ObservatoryHorizonAltitude = observatory.GetHorizonAltitudeForAzimuth(azimuth)
        };
        if (moon != null)
        {
            point.MoonPosition = moon;
            // The moon passed in comes from MoonAt and is topocentric, so this distance already
            // reflects the observer's parallax.
            point.AngularDistanceToMoon = Astro.AngularDistance(rightAscension, declination, moon.RightAscension, moon.Declination);
        }
        return point;
    }

    /// <summary>
    /// The observatory longitude goes to Horizontal as east-positive elsewhere in this class, so it
    /// is negated into the west-positive form the other overload takes.
    /// </summary>
    private static MoonPositionDto MoonAt(ObservatoryDto observatory, DateTime utc)
        => MoonAt(observatory.Latitude, -observatory.Longitude, observatory.Elevation, utc);

    /// <summary>
    /// Topocentric moon for an observer; <paramref name="westLongitude"/> is positive west.
    /// </summary>
    private static MoonPositionDto MoonAt(double latitude, double westLongitude, double height, DateTime utc)
    {
        var jd = Astro.JulianDay(utc);
        var moon = Astro.MoonEquatorial(jd);
        var (ra, dec) = Astro.Topocentric(moon.RightAscension, moon.Declination, moon.ParallaxDegrees, latitude, westLongitude, height, jd);
        // Horizontal expects an east-positive longitude, hence westLongitude is negated back.
        var (altitude, azimuth) = Astro.Horizontal(ra, dec, latitude, -westLongitude, utc);
        // The illuminated fraction is geocentric and depends only on jd, not on the observer;
        // MoonIlluminatedFraction computes the moon again internally.
        return new MoonPositionDto
        {
            RightAscension = ra,
            Declination = dec,
            Altitude = altitude,
            Azimuth = azimuth,
            Distance = moon.DistanceKm,
            IlluminatedFraction = Astro.MoonIlluminatedFraction(jd)
        };
    }

    private static List<DateTime> StepTimes(DateTime startUtc, DateTime endUtc, TimeSpan step)
    {
        var times = new List<DateTime>();
        if (step <= TimeSpan.Zero)
        {
            return times;
        }
        // The end is included when a step lands on it: 20:00 to 21:00 in 30-minute steps gives
        // 20:00, 20:30 and 21:00.
        for (var t = startUtc; t <= endUtc; t = t.Add(step))
        {
            times.Add(t);
        }
        return times;
    }

    /// <summary>
    /// Evening crossing downwards through <paramref name="level"/> and the next crossing upwards;
    /// both null when the body does not pass the level in the window.
    /// </summary>
    private static (DateTime? Begin, DateTime? End) FindNight(Func<DateTime, double> altitude, double level, DateTime startUtc, DateTime endUtc)
    {
        var begin = FindCrossing(altitude, level, startUtc, endUtc, rising: false);
        if (begin == null)
        {
            return (null, null);
        }
        // The morning crossing is searched from the evening one; if the body does not come back up
        // through the level before endUtc, the begin is dropped too, so a half pair is never
        // returned.
        var end = FindCrossing(altitude, level, begin.Value, endUtc, rising: true);
        return end == null ? (null, null) : (begin, end);
    }

    /// <summary>
    /// First time in the window at which <paramref name="altitude"/> passes <paramref name="level"/>
    /// in the given direction, in UTC.
    /// </summary>
    private static DateTime? FindCrossing(Func<DateTime, double> altitude, double level, DateTime startUtc, DateTime endUtc, bool rising)
    {
        // Only the first crossing in the chosen direction is refined; a dip and recovery inside
        // one ten-minute step cancels out and is not seen.
        var t0 = startUtc;
        var a0 = altitude(t0) - level;
        while (t0 < endUtc)
        {
            var t1 = t0 + ScanStep > endUtc ? endUtc : t0 + ScanStep;
            var a1 = altitude(t1) - level;
            // A sample exactly on the level counts as above it, so a zero completes a rising
            // crossing, while a falling one is found only at the next negative sample.
            if (rising ? a0 < 0 && a1 >= 0 : a0 >= 0 && a1 < 0)
            {
                return Bisect(t => altitude(t) - level, t0, t1, 0, rising);
            }
            t0 = t1;
            a0 = a1;
        }
        return null;
    }

    /// <summary>
    /// For a rising crossing, low stays below the level and high at or above it; for a falling
    /// crossing it is the reverse. Each pass moves whichever bound lies on the midpoint's side.
    /// </summary>
    private static DateTime Bisect(Func<DateTime, double> f, DateTime low, DateTime high, double level, bool rising)
    {
        // Halving a ten-minute interval down to under a second.
        for (var i = 0; i < 20 && (high - low) > TimeSpan.FromSeconds(0.5); i++)
        {
            // A full ten-minute bracket is 600 s; 600 / 2^11 ≈ 0.29 s is the first width under 0.5
            // s, so it takes 11 passes, and the cap of 20 bounds wider brackets.
            var mid = low + TimeSpan.FromTicks((high - low).Ticks / 2);
            var value = f(mid) - level;
            // When value >= 0 matches rising, the midpoint is already past the crossing, so it
            // becomes the new high.
            if ((value >= 0) == rising)
            {
                high = mid;
            }
            else
            {
                low = mid;
            }
        }
        return DateTime.SpecifyKind(low + TimeSpan.FromTicks((high - low).Ticks / 2), DateTimeKind.Utc);
    }

    /// <summary>
    /// UTC for a time that names no observatory: a Utc time stays, any other is this machine's
    /// local time.
    /// </summary>
    private static DateTime ToUtc(DateTime time)
        => time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();

    /// <summary>
    /// UTC for a time at an observatory: a Utc time stays, a Local time is this machine's local
    /// time, an Unspecified one is the observatory's wall-clock time.
    /// </summary>
    private static DateTime ToUtc(ObservatoryDto observatory, DateTime time) => time.Kind switch
    {
        DateTimeKind.Utc => time,
        DateTimeKind.Local => time.ToUniversalTime(),
        _ => DateTime.SpecifyKind(observatory.ConvertObservatoryTimeToUtc(time), DateTimeKind.Utc)
    };

    /// <summary>
    /// Unspecified times are taken as already observatory time; Utc and Local times go to UTC first
    /// and then to the observatory's clock.
    /// </summary>
    private static DateTime ToObservatoryLocal(ObservatoryDto observatory, DateTime time) => time.Kind switch
    {
        DateTimeKind.Unspecified => time,
        _ => observatory.ConvertUtcToObservatoryTime(ToUtc(time))
    };

    /// <summary>
    /// The formulas. Angles in degrees, longitudes positive east unless named otherwise.
    /// </summary>
    private static class Astro
    {
        private const double Rad = Math.PI / 180.0;

        /// <summary>
        /// Counts days from the epoch built here, which is JD 2451545.0, so twelve hours later
        /// gives 2451545.5; DateTime subtraction ignores Kind, so callers must pass UTC.
        /// </summary>
        public static double JulianDay(DateTime utc)
            => 2451545.0 + (utc - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays;

        /// <summary>
        /// C# % keeps the dividend's sign, so -30 % 360 is -30 and adding 360 gives 330; 720 gives
        /// 0.
        /// </summary>
        public static double Normalize(double degrees)
        {
            var d = degrees % 360.0;
            return d < 0 ? d + 360.0 : d;
        }

        /// <summary>Angle brought into -180..180.</summary>
        public static double SignedAngle(double degrees)
        {
            // 180 stays 180 while 270 becomes -90, so results lie in (-180, 180].
            var d = Normalize(degrees);
            return d > 180.0 ? d - 360.0 : d;
        }

        private static double Sin(double degrees) => Math.Sin(degrees * Rad);
        private static double Cos(double degrees) => Math.Cos(degrees * Rad);

        /// <summary>Greenwich mean sidereal time in degrees (Meeus 12.4).</summary>
        public static double GreenwichSiderealTime(double jd)
        {
            // t counts Julian centuries from the same epoch; the linear term adds about 361° per
            // day, which Normalize folds back into 0..360.
            var t = (jd - 2451545.0) / 36525.0;
            return Normalize(280.46061837 + 360.98564736629 * (jd - 2451545.0) + 0.000387933 * t * t - t * t * t / 38710000.0);
        }

        public static double Altitude(double ra, double dec, double latitude, double longitude, DateTime utc)
            => Horizontal(ra, dec, latitude, longitude, utc).Altitude;

        /// <summary>Altitude and azimuth (from north through east) for an east-positive longitude.</summary>
        public static (double Altitude, double Azimuth) Horizontal(double ra, double dec, double latitude, double longitude, DateTime utc)
        {
            // The hour angle is left unnormalized because only its sine and cosine are used.
            var hourAngle = GreenwichSiderealTime(JulianDay(utc)) + longitude - ra;
            var sinAlt = Sin(latitude) * Sin(dec) + Cos(latitude) * Cos(dec) * Cos(hourAngle);
            // The clamp keeps rounding error just past ±1 from turning Asin into NaN.
            var altitude = Math.Asin(Math.Clamp(sinAlt, -1.0, 1.0)) / Rad;
            // Example: at latitude 50°, an object at declination 20° with hour angle 0 gives y = 0
            // and x ≈ 0.22 − 0.72 = −0.5, so atan2 yields 180°, due south.
            var y = -Cos(dec) * Sin(hourAngle);
            var x = Sin(dec) * Cos(latitude) - Cos(dec) * Sin(latitude) * Cos(hourAngle);
            var azimuth = Normalize(Math.Atan2(y, x) / Rad);
            return (altitude, azimuth);
        }

        /// <summary>Great-circle distance (Vincenty form, stable for small and large angles).</summary>
        public static double AngularDistance(double ra1, double dec1, double ra2, double dec2)
        {
            var dRa = ra2 - ra1;
            var a = Cos(dec2) * Sin(dRa);
            var b = Cos(dec1) * Sin(dec2) - Sin(dec1) * Cos(dec2) * Cos(dRa);
            var c = Sin(dec1) * Sin(dec2) + Cos(dec1) * Cos(dec2) * Cos(dRa);
            return Math.Atan2(Math.Sqrt(a * a + b * b), c) / Rad;
        }

        /// <summary>
        /// Nutation in longitude and in obliquity from a few periodic terms, converted from
        /// arcseconds to degrees; the obliquity returned is the mean one corrected by nutation in
        /// obliquity.
        /// </summary>
        private static (double Nutation, double Obliquity) NutationAndObliquity(double t)
        {
            var omega = 125.04452 - 1934.136261 * t;
            var sunMean = 280.4665 + 36000.7698 * t;
            var moonMean = 218.3165 + 481267.8813 * t;
            var nutation = (-17.20 * Sin(omega) - 1.32 * Sin(2 * sunMean) - 0.23 * Sin(2 * moonMean) + 0.21 * Sin(2 * omega)) / 3600.0;
            var obliquityNutation = (9.20 * Cos(omega) + 0.57 * Cos(2 * sunMean) + 0.10 * Cos(2 * moonMean) - 0.09 * Cos(2 * omega)) / 3600.0;
            // Mean obliquity starts at 23.439291° at the epoch and falls by about 46.8 arcseconds
            // per century.
            var mean = 23.439291111 - (46.8150 * t + 0.00059 * t * t - 0.001813 * t * t * t) / 3600.0;
            return (nutation, mean + obliquityNutation);
        }

        private static (double Ra, double Dec) EclipticToEquatorial(double longitude, double latitude, double obliquity)
        {
            // For latitude 0, as the sun uses it, this reduces to atan2(sin λ cos ε, cos λ); atan2
            // keeps the right quadrant and Normalize maps the result to 0..360.
            var ra = Math.Atan2(Sin(longitude) * Cos(obliquity) - Math.Tan(latitude * Rad) * Sin(obliquity), Cos(longitude)) / Rad;
            var dec = Math.Asin(Sin(latitude) * Cos(obliquity) + Cos(latitude) * Sin(obliquity) * Sin(longitude)) / Rad;
            return (Normalize(ra), dec);
        }

        /// <summary>Apparent ecliptic longitude (degrees) and distance (km) of the sun (Meeus ch. 25).</summary>
        private static (double Longitude, double DistanceKm) SunEcliptic(double jd)
        {
            var t = (jd - 2451545.0) / 36525.0;
            var l0 = 280.46646 + 36000.76983 * t + 0.0003032 * t * t;
            var m = 357.52911 + 35999.05029 * t - 0.0001537 * t * t;
            var e = 0.016708634 - 0.000042037 * t - 0.0000001267 * t * t;
            var c = (1.914602 - 0.004817 * t - 0.000014 * t * t) * Sin(m)
                    + (0.019993 - 0.000101 * t) * Sin(2 * m)
                    + 0.000289 * Sin(3 * m);
            // Adding c to the mean longitude gives the true longitude, and m + c is the angle from
            // which the distance below is derived.
            var trueLongitude = l0 + c;
            var anomaly = m + c;
            var distanceAu = 1.000001018 * (1 - e * e) / (1 + e * Cos(anomaly));
            var omega = 125.04 - 1934.136 * t;
            // Subtracting 0.00569 and 0.00478 sin(omega) turns the true longitude into an apparent
            // one.
            var apparent = trueLongitude - 0.00569 - 0.00478 * Sin(omega);
            return (Normalize(apparent), distanceAu * 149597870.7);
        }

        public static (double RightAscension, double Declination) SunEquatorial(double jd)
        {
            var t = (jd - 2451545.0) / 36525.0;
            var (longitude, _) = SunEcliptic(jd);
            var (_, obliquity) = NutationAndObliquity(t);
            // The sun's ecliptic latitude is taken as 0 and its distance is dropped; only the
            // obliquity from NutationAndObliquity is used here.
            return EclipticToEquatorial(longitude, 0, obliquity);
        }

        // Periodic terms of the moon's longitude and distance: D, M, M', F, Σl (1e-6°), Σr (m).
        private static readonly int[,] LongitudeDistanceTerms =
        {
            { 0, 0, 1, 0, 6288774, -20905355 },
            { 2, 0, -1, 0, 1274027, -3699111 },
            { 2, 0, 0, 0, 658314, -2955968 },
            { 0, 0, 2, 0, 213618, -569925 },
            { 0, 1, 0, 0, -185116, 48888 },
            { 0, 0, 0, 2, -114332, -3149 },
            { 2, 0, -2, 0, 58793, 246158 },
            { 2, -1, -1, 0, 57066, -152138 },
            { 2, 0, 1, 0, 53322, -170733 },
            { 2, -1, 0, 0, 45758, -204586 },
            { 0, 1, -1, 0, -40923, -129620 },
            { 1, 0, 0, 0, -34720, 108743 },
            { 0, 1, 1, 0, -30383, 104755 },
            { 2, 0, 0, -2, 15327, 10321 },
            { 0, 0, 1, 2, -12528, 0 },
            { 0, 0, 1, -2, 10980, 79661 },
            { 4, 0, -1, 0, 10675, -34782 },
            { 0, 0, 3, 0, 10034, -23210 },
            { 4, 0, -2, 0, 8548, -21636 },
            { 2, 1, -1, 0, -7888, 24208 },
            { 2, 1, 0, 0, -6766, 30824 },
            { 1, 0, -1, 0, -5163, -8379 },
            { 1, 1, 0, 0, 4987, -16675 },
            { 2, -1, 1, 0, 4036, -12831 },
            { 2, 0, 2, 0, 3994, -10445 },
            { 4, 0, 0, 0, 3861, -11650 },
            { 2, 0, -3, 0, 3665, 14403 },
            { 0, 1, -2, 0, -2689, -7003 },
            { 2, 0, -1, 2, -2602, 0 },
            { 2, -1, -2, 0, 2390, 10056 },
            { 1, 0, 1, 0, -2348, 6322 },
            { 2, -2, 0, 0, 2236, -9884 },
        };

        // Periodic terms of the moon's latitude: D, M, M', F, Σb (1e-6°).
        private static readonly int[,] LatitudeTerms =
        {
            { 0, 0, 0, 1, 5128122 },
            { 0, 0, 1, 1, 280602 },
            { 0, 0, 1, -1, 277693 },
            { 2, 0, 0, -1, 173237 },
            { 2, 0, -1, 1, 55413 },
            { 2, 0, -1, -1, 46271 },
            { 2, 0, 0, 1, 32573 },
            { 0, 0, 2, 1, 17198 },
            { 2, 0, 1, -1, 9266 },
            { 0, 0, 2, -1, 8822 },
            { 2, -1, 0, -1, 8216 },
            { 2, 0, -2, -1, 4324 },
            { 2, 0, 1, 1, 4200 },
            { 2, 1, 0, -1, -3359 },
            { 2, -1, -1, 1, 2463 },
            { 2, -1, 0, 1, 2211 },
            { 2, -1, -1, -1, 2065 },
            { 0, 1, -1, -1, -1870 },
            { 4, 0, -1, -1, 1828 },
            { 0, 1, 0, 1, -1794 },
            { 0, 0, 0, 3, -1749 },
            { 0, 1, -1, 1, -1565 },
            { 1, 0, 0, 1, -1491 },
            { 0, 1, 1, 1, -1475 },
            { 0, 1, 1, -1, -1410 },
            { 0, 1, 0, -1, -1344 },
            { 1, 0, 0, -1, -1335 },
            { 0, 0, 3, 1, 1107 },
        };

        /// <summary>Geocentric apparent position of the moon (Meeus ch. 47, main terms).</summary>
        public static (double RightAscension, double Declination, double DistanceKm, double ParallaxDegrees, double Longitude) MoonEquatorial(double jd)
        {
            var t = (jd - 2451545.0) / 36525.0;
            var lp = 218.3164477 + 481267.88123421 * t - 0.0015786 * t * t + t * t * t / 538841.0 - t * t * t * t / 65194000.0;
            var d = 297.8501921 + 445267.1114034 * t - 0.0018819 * t * t + t * t * t / 545868.0 - t * t * t * t / 113065000.0;
            var m = 357.5291092 + 35999.0502909 * t - 0.0001536 * t * t + t * t * t / 24490000.0;
            var mp = 134.9633964 + 477198.8675055 * t + 0.0087414 * t * t + t * t * t / 69699.0 - t * t * t * t / 14712000.0;
            var f = 93.2720950 + 483202.0175233 * t - 0.0036539 * t * t - t * t * t / 3526000.0 + t * t * t * t / 863310000.0;
            var e = 1 - 0.002516 * t - 0.0000074 * t * t;
            var a1 = 119.75 + 131.849 * t;
            var a2 = 53.09 + 479264.290 * t;
            var a3 = 313.45 + 481266.484 * t;

            double sumL = 0, sumR = 0, sumB = 0;
            for (var i = 0; i < LongitudeDistanceTerms.GetLength(0); i++)
            {
                // Each row's first four columns are integer multipliers of d, m, mp and f; sumL
                // takes the sine of the combined angle and sumR its cosine.
                var arg = LongitudeDistanceTerms[i, 0] * d + LongitudeDistanceTerms[i, 1] * m + LongitudeDistanceTerms[i, 2] * mp + LongitudeDistanceTerms[i, 3] * f;
                // Terms are scaled by e raised to the absolute coefficient of m, so a coefficient
                // of ±1 multiplies by e and ±2 by e².
                var factor = Math.Pow(e, Math.Abs(LongitudeDistanceTerms[i, 1]));
                sumL += LongitudeDistanceTerms[i, 4] * factor * Sin(arg);
                sumR += LongitudeDistanceTerms[i, 5] * factor * Cos(arg);
            }
            for (var i = 0; i < LatitudeTerms.GetLength(0); i++)
            {
                var arg = LatitudeTerms[i, 0] * d + LatitudeTerms[i, 1] * m + LatitudeTerms[i, 2] * mp + LatitudeTerms[i, 3] * f;
                var factor = Math.Pow(e, Math.Abs(LatitudeTerms[i, 1]));
                sumB += LatitudeTerms[i, 4] * factor * Sin(arg);
            }
            // Extra longitude and latitude terms built from a1, a2 and a3, in the same millionths
            // of a degree as the table sums.
            sumL += 3958 * Sin(a1) + 1962 * Sin(lp - f) + 318 * Sin(a2);
            sumB += -2235 * Sin(lp) + 382 * Sin(a3) + 175 * Sin(a1 - f) + 175 * Sin(a1 + f) + 127 * Sin(lp - mp) - 115 * Sin(lp + mp);

            var (nutation, obliquity) = NutationAndObliquity(t);
            // Table sums are in millionths of a degree, hence / 1e6; adding the nutation makes the
            // longitude apparent.
            var longitude = Normalize(lp + sumL / 1e6 + nutation);
            var latitude = sumB / 1e6;
            // Σr is in metres per the table comment, so / 1000 gives km, added to the 385000.56 km
            // base.
            var distance = 385000.56 + sumR / 1000.0;
            var (ra, dec) = EclipticToEquatorial(longitude, latitude, obliquity);
            // At 385000 km, asin(6378.14 / 385000) ≈ asin(0.01657) ≈ 0.949°.
            var parallax = Math.Asin(6378.14 / distance) / Rad;
            return (ra, dec, distance, parallax, longitude);
        }

        /// <summary>Topocentric right ascension and declination (Meeus ch. 40); longitude positive west.</summary>
        public static (double Ra, double Dec) Topocentric(double ra, double dec, double parallax, double latitude, double westLongitude, double heightMetres, double jd)
        {
            // rhoSin and rhoCos place the observer relative to Earth's centre, with the height in
            // metres scaled by 6378140; at the equator and sea level they are 0 and 1.
            var u = Math.Atan(0.99664719 * Math.Tan(latitude * Rad));
            var rhoSin = 0.99664719 * Math.Sin(u) + heightMetres / 6378140.0 * Sin(latitude);
            var rhoCos = Math.Cos(u) + heightMetres / 6378140.0 * Cos(latitude);
            // With a west-positive longitude the hour angle subtracts it, matching what Horizontal
            // gets by adding an east-positive one.
            var hourAngle = GreenwichSiderealTime(jd) - westLongitude - ra;
            var sinPi = Sin(parallax);
            // deltaRa is the parallax shift in right ascension, in radians; it and the declination
            // both come from atan2, which keeps their quadrants right.
            var deltaRa = Math.Atan2(-rhoCos * sinPi * Sin(hourAngle), Cos(dec) - rhoCos * sinPi * Cos(hourAngle));
            var topDec = Math.Atan2((Sin(dec) - rhoSin * sinPi) * Math.Cos(deltaRa), Cos(dec) - rhoCos * sinPi * Cos(hourAngle));
            return (Normalize(ra + deltaRa / Rad), topDec / Rad);
        }

        /// <summary>Illuminated fraction of the moon's disk (Meeus 48.1-48.3).</summary>
        public static double MoonIlluminatedFraction(double jd)
        {
            var moon = MoonEquatorial(jd);
            var (sunRa, sunDec) = SunEquatorial(jd);
            var (_, sunDistance) = SunEcliptic(jd);
            var cosPsi = Sin(sunDec) * Sin(moon.Declination) + Cos(sunDec) * Cos(moon.Declination) * Cos(sunRa - moon.RightAscension);
            var psi = Math.Acos(Math.Clamp(cosPsi, -1.0, 1.0));
            // Example: psi = 180° gives sin 0 and a positive denominator, so the angle is 0 and
            // the fraction 1; psi = 0 gives a negative denominator, an angle of 180° and a
            // fraction of 0.
            var phaseAngle = Math.Atan2(sunDistance * Math.Sin(psi), moon.DistanceKm - sunDistance * Math.Cos(psi));
            return (1 + Math.Cos(phaseAngle)) / 2.0;
        }
    }
}
