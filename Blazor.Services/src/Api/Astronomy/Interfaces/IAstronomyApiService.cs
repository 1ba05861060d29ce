/*
 * Declares astronomy calculations: altitude and azimuth or a celestial position from RA, Dec,
 * observer location and time; twilight times; Moon and Sun positions; rise, transit and set times;
 * Moon phases; angular distance; and next opposition date. It also covers batched chart data and
 * moon-avoidance data for an observatory.
 * LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate returns no data. It loads
 * results into the session, so its effect depends on session state and not only on its argument.
 */
using Shared.Model.Common;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Astro;

namespace Blazor.Services.Api.Astronomy.Interfaces
{
    public interface IAstronomyApiService
    {
        Task<(double Altitude, double Azimuth)> GetAltitudeAzimuthAsync(double rightAscension, double declination, double latitude, double longitude, DateTime dateTime);
        Task<CelestialPositionDto> GetCelestialPositionAsync(double rightAscension, double declination, double latitude, double longitude, DateTime dateTime);
        Task<AllTwilightTimesDto> GetTwilightTimesAsync(double latitude, double longitude, DateTime date);
        /// <summary>
        /// Unlike the other location-based calls, this one also takes a height.
        /// </summary>
        Task<MoonPositionDto> GetMoonPositionAsync(double latitude, double longitude, double height, DateTime dateTime);
        Task<double> GetMoonPhaseAsync(DateTime dateTime);
        /// <summary>
        /// The targetPhase parameter defaults to 0.0.
        /// </summary>
        Task<DateTime> GetNextMoonPhaseAsync(DateTime fromDate, double targetPhase = 0.0);
        Task<(double RightAscension, double Declination)> GetSunPositionAsync(DateTime dateTime);
        /// <summary>
        /// The result is nullable, so a caller may get no date back.
        /// </summary>
        Task<DateTime?> CalculateNextOppositionDateAsync(double rightAscension, double declination, DateTime fromDate);
        Task<RiseTransitSetTimesDto> GetMoonRiseTransitSetTimesAsync(double latitude, double longitude, DateTime date);
        Task<RiseTransitSetTimesDto> GetSunRiseTransitSetTimesAsync(double latitude, double longitude, DateTime date);
        Task<double> CalculateAngularDistanceAsync(double ra1, double dec1, double ra2, double dec2);
        Task<IEnumerable<(DateTime Date, double Phase)>> GetMoonPhasesForMonthAsync(DateTime month);
        /// <summary>
        /// Takes one request DTO for the whole batch and returns a nullable response.
        /// </summary>
        Task<BatchChartDataResponseDto?> GetBatchChartDataAsync(BatchChartDataRequestDto request);
        Task<AstronomicalDataWithMoonAvoidanceDto?> GetAstronomicalDataWithMoonAvoidanceAsync(ObservatoryDto observatory, DateTime selectedDate);
        /// <summary>
        /// Loads the night of the date at the session's current observatory into the session.
        /// </summary>
        Task LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate(DateTime date);
    }
}
