using Microsoft.Extensions.Logging.Abstractions;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;

namespace Blazor.Tests;

/// <summary>
/// The astronomy service against values that can be checked by hand or from a worked example of
/// Meeus' Astronomical Algorithms. Every time given here is UTC.
/// </summary>
public class AstronomyTests
{
    private readonly AASharpAstronomyService _service = new(NullLogger<AASharpAstronomyService>.Instance);

    private static DateTime Utc(int year, int month, int day, int hour = 0, int minute = 0)
        => new(year, month, day, hour, minute, 0, DateTimeKind.Utc);

    private static ObservatoryDto Observatory(double latitude, double longitude) => new()
    {
        Name = "Test",
        Latitude = latitude,
        Longitude = longitude,
        Timezone = "UTC"
    };

    [Fact]
    public async Task Altitude_and_azimuth_match_the_worked_example_for_Washington()
    {
        // Meeus example 13.b: Venus (RA 23h09m16.641s, Dec -6°43'11.61") seen from the US Naval
        // Observatory (38°55'17"N, 77°03'56"W) on 1987 April 10 at 19:21 UT stands at altitude
        // 15.1249° and azimuth 68.0337° counted from south, i.e. 248.0337° from north.
        var (altitude, azimuth) = await _service.CalculateAltitudeAzimuthAsync(
            347.3193375, -6.7198917, 38.9213889, -77.0655556, Utc(1987, 4, 10, 19, 21));

        Assert.InRange(altitude, 15.1249 - 0.01, 15.1249 + 0.01);
        Assert.InRange(azimuth, 248.0337 - 0.01, 248.0337 + 0.01);
    }

    [Fact]
    public async Task Astronomical_dusk_at_the_equator_on_the_equinox_comes_72_minutes_after_sunset()
    {
        // On the equinox at latitude 0 the sun goes straight down at 15° per hour: it reaches -18°
        // 7.2 hours after it culminates. With the equation of time at -7.5 minutes on 2024 March 20
        // it culminates at 12:07:30 UT over longitude 0, so dark sky begins at 19:19:30 UT and
        // ends 14.4 hours before the next culmination, at 04:55:30 UT.
        var data = await _service.GetAstronomicalDataAsync(Observatory(0, 0), new DateTime(2024, 3, 20));

        Assert.NotNull(data.AstronomicalBegin);
        Assert.NotNull(data.AstronomicalEnd);
        Assert.InRange(data.AstronomicalBegin!.Value, Utc(2024, 3, 20, 19, 17), Utc(2024, 3, 20, 19, 22));
        Assert.InRange(data.AstronomicalEnd!.Value, Utc(2024, 3, 21, 4, 53), Utc(2024, 3, 21, 4, 58));
        // Civil and nautical twilight come 48 and 24 minutes earlier at dusk.
        Assert.InRange((data.AstronomicalBegin.Value - data.CivilBegin!.Value).TotalMinutes, 47, 49);
        Assert.InRange((data.AstronomicalBegin.Value - data.NauticalBegin!.Value).TotalMinutes, 23, 25);
    }

    [Fact]
    public async Task A_midsummer_night_at_Greenwich_has_no_astronomical_darkness()
    {
        // At latitude 51.48° with the sun at +23.44° the sun sinks at most to
        // -(90 - 51.48 - 23.44) = -15.1°: nautical twilight ends, astronomical twilight never does.
        var data = await _service.GetAstronomicalDataAsync(Observatory(51.4769, -0.0005), new DateTime(2024, 6, 20));

        Assert.Null(data.AstronomicalBegin);
        Assert.Null(data.AstronomicalEnd);
        Assert.NotNull(data.NauticalBegin);
        Assert.NotNull(data.NauticalEnd);
    }

    [Fact]
    public async Task The_moon_is_full_on_a_full_moon_night_and_dark_at_the_eclipse_new_moon()
    {
        // Full moon 2024 April 23 23:49 UT; new moon 2024 April 8 18:21 UT (the total solar
        // eclipse). The night data gives the phase at local midnight.
        var fullNight = await _service.GetAstronomicalDataAsync(Observatory(0, 0), new DateTime(2024, 4, 23));
        var eclipse = await _service.GetMoonPositionAsync(0, 0, 0, Utc(2024, 4, 8, 18, 21));

        Assert.True(fullNight.MoonIlluminatedFraction > 0.995, $"full moon fraction {fullNight.MoonIlluminatedFraction}");
        Assert.True(eclipse.IlluminatedFraction < 0.005, $"new moon fraction {eclipse.IlluminatedFraction}");
    }

    [Fact]
    public async Task The_illuminated_fraction_matches_the_worked_example()
    {
        // Meeus example 48.a: on 1992 April 12 at 0h the moon's disk is 0.6786 illuminated.
        var moon = await _service.GetMoonPositionAsync(0, 0, 0, Utc(1992, 4, 12));

        Assert.InRange(moon.IlluminatedFraction, 0.6786 - 0.003, 0.6786 + 0.003);
    }

    [Fact]
    public async Task The_full_moon_rises_at_sunset_over_Quito()
    {
        // Quito (0.22°S, 78.5°W) on the full-moon evening of 2024 April 23: the sun sets about
        // 18:02 local mean time of longitude 0 shifted by 78.5°/15 = 5h14m, i.e. 23:16 UT, and the
        // moon opposite the sun rises within the hour around it.
        var data = await _service.GetAstronomicalDataAsync(Observatory(-0.22, -78.5), new DateTime(2024, 4, 23));

        Assert.NotNull(data.MoonRise);
        Assert.InRange(data.MoonRise!.Value, Utc(2024, 4, 23, 22, 16), Utc(2024, 4, 24, 0, 16));
        // It sets about twelve hours later, near sunrise.
        Assert.NotNull(data.MoonSet);
        Assert.InRange(data.MoonSet!.Value, Utc(2024, 4, 24, 10, 16), Utc(2024, 4, 24, 12, 46));
    }

    [Fact]
    public async Task Angular_distances_match_hand_values()
    {
        Assert.Equal(90.0, await _service.CalculateAngularDistanceAsync(0, 0, 90, 0), 6);
        // Two points 1° from the pole on opposite sides are 2° apart.
        Assert.Equal(2.0, await _service.CalculateAngularDistanceAsync(10, 89, 190, 89), 6);
        // Vega and Altair of the summer triangle are 34.2° apart.
        Assert.InRange(await _service.CalculateAngularDistanceAsync(279.2347, 38.7837, 297.6958, 8.8683), 34.15, 34.25);
    }

    [Fact]
    public async Task Opposition_comes_when_the_sun_stands_12_hours_of_right_ascension_away()
    {
        // The sun is at RA 12h at the September equinox (2024 September 22) and at RA 17h35m
        // about December 15, when Orion's nebula (RA 5h35m) culminates at midnight.
        var equinoxPoint = await _service.CalculateNextOppositionDateAsync(0, 0, new DateTime(2024, 1, 1));
        var orion = await _service.CalculateNextOppositionDateAsync(83.82, -5.39, new DateTime(2024, 1, 1));

        Assert.InRange(equinoxPoint!.Value, new DateTime(2024, 9, 21), new DateTime(2024, 9, 23));
        Assert.InRange(orion!.Value, new DateTime(2024, 12, 13), new DateTime(2024, 12, 17));
    }

    [Fact]
    public async Task Field_of_view_follows_from_pixel_scale_and_image_size()
    {
        var (width, height) = await _service.CalculateFieldOfViewAsync(2.0, 6000, 4000);

        Assert.Equal(6000 * 2.0 / 3600, width, 9);
        Assert.Equal(4000 * 2.0 / 3600, height, 9);
    }

    [Fact]
    public async Task Night_chart_peaks_at_the_culmination_altitude()
    {
        // Orion's nebula (Dec -5.39°) culminates at 90 - 52.52 - 5.39 = 32.09° over Berlin; a
        // five-minute chart over a January night reaches that within a few hundredths.
        var berlin = Observatory(52.52, 13.405);
        var id = Guid.NewGuid();
        var charts = await _service.GetBatchChartDataForMultipleDsosAsync(
            new List<Guid> { id }, new List<double> { 83.82 }, new List<double> { -5.39 }, berlin,
            Utc(2024, 1, 15, 12), Utc(2024, 1, 16, 12), TimeSpan.FromMinutes(5));

        var points = charts[id].DataPoints;
        Assert.Equal(24 * 12 + 1, points.Count);
        var peak = points.MaxBy(p => p.DsoPosition.Altitude)!;
        Assert.InRange(peak.DsoPosition.Altitude, 32.09 - 0.05, 32.09 + 0.05);
        // At culmination it stands due south.
        Assert.InRange(peak.DsoPosition.Azimuth, 178, 182);
        // The moon distance of each point is the separation of the two positions.
        var point = points[100];
        Assert.Equal(
            await _service.CalculateAngularDistanceAsync(83.82, -5.39, point.MoonPosition.RightAscension, point.MoonPosition.Declination),
            point.AngularDistanceToMoon, 6);
    }

    [Fact]
    public async Task Imaging_minutes_cover_the_dark_night_for_a_circumpolar_object_and_none_for_one_that_never_rises()
    {
        // Over Berlin (52.5°N) an object at Dec +89° never sets, one at Dec -60° never rises. With
        // a filter that has no moon profile every ten-minute sample of the dark night counts.
        var berlin = Observatory(52.52, 13.405);
        var possibilities = new ImagingPossibilitiesService(_service, NullLogger<ImagingPossibilitiesService>.Instance);
        var night = await _service.GetAstronomicalDataAsync(berlin, new DateTime(2024, 1, 15, 16, 0, 0));
        var samples = (int)((night.AstronomicalEnd!.Value - night.AstronomicalBegin!.Value).TotalMinutes / 10) + 1;

        var polar = await possibilities.CalculateImagingPossibilitiesAsync(
            new DeepSkyObjectDto { Id = Guid.NewGuid(), RightAscension = 37.95, Declination = 89.0 },
            berlin, new DateTime(2024, 1, 15), new DateTime(2024, 1, 15),
            new Dictionary<string, MoonAvoidanceProfileDto> { ["L"] = null! });
        var southern = await possibilities.CalculateImagingPossibilitiesAsync(
            new DeepSkyObjectDto { Id = Guid.NewGuid(), RightAscension = 37.95, Declination = -60.0 },
            berlin, new DateTime(2024, 1, 15), new DateTime(2024, 1, 15),
            new Dictionary<string, MoonAvoidanceProfileDto> { ["L"] = null! });

        Assert.Equal(samples * 10, Assert.Single(polar).TotalImagingMinutes);
        Assert.Equal(night.AstronomicalBegin, polar[0].AstronomicalTwilightStart);
        Assert.Equal(0, Assert.Single(southern).TotalImagingMinutes);
    }

    [Fact]
    public async Task The_imaging_window_ends_when_the_object_sets()
    {
        // Over Berlin an object on the celestial equator stays above the horizon for less than half
        // of each sidereal day, so a two-day walk sees it rise, set and rise again; the longest
        // window is one pass, never the span from the first rise to the end of the walk.
        var possibilities = new ImagingPossibilitiesService(_service, NullLogger<ImagingPossibilitiesService>.Instance);

        var (minutes, windows) = await possibilities.CalculateObservableMinutesAndWindowsMultipleProfiles(
            Utc(2024, 1, 15), Utc(2024, 1, 17), TimeSpan.FromMinutes(10), new List<MoonAvoidanceProfileDto>(),
            null, 0.0, 0.0, Observatory(52.52, 13.405));

        var (start, end) = windows[Guid.Empty];
        Assert.InRange(minutes[Guid.Empty], 16 * 60, 26 * 60);
        Assert.InRange((end!.Value - start!.Value).TotalHours, 8, 13);
    }
}
