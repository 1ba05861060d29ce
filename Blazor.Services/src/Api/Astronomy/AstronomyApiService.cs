/*
 * Wraps the server's astronomy HTTP endpoints for the Blazor client. Each public call builds a
 * request DTO or query string, sends it through the injected HttpClient under the relative
 * api/astronomy path, and deserializes the JSON reply. Failures are logged and rethrown as
 * ApplicationException, with the original kept as InnerException. The one exception to that rule
 * is the moon avoidance call, which lets access token errors through unchanged. The optional
 * SessionData is used only by LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate,
 * which fetches that data for the session's observatory and stores it back into the session.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Astronomy;

public class AstronomyApiService : IAstronomyApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<AstronomyApiService> _logger;
    /// <summary>
    /// Optional and only read by the session loading method. When it is null, that method returns
    /// without doing anything.
    /// </summary>
    private readonly SessionData? _sessionData;
    /// <summary>
    /// This is a relative path, resolved against the BaseAddress of the injected HttpClient.
    /// </summary>
    private const string BaseUrl = "api/astronomy";

    /// <summary>
    /// ValueTuple exposes Item1 and Item2 as public fields rather than properties, so IncludeFields
    /// is needed to fill tuples at all. The element names such as Altitude exist only at compile
    /// time, so the JSON must carry item1 and item2, which web defaults match case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions TupleOptions = new(JsonSerializerDefaults.Web) { IncludeFields = true };

    /// <summary>
    /// The HttpClient's BaseAddress must be set for the relative BaseUrl paths to resolve.
    /// SessionData defaults to null so the service can be built without a session.
    /// </summary>
    public AstronomyApiService(HttpClient httpClient, ILogger<AstronomyApiService> logger, SessionData? sessionData = null)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _sessionData = sessionData;
    }

    /// <summary>
    /// Posts the coordinates, observer location and time to the altaz endpoint and reads a
    /// two-value tuple from the reply.
    /// </summary>
    public async Task<(double Altitude, double Azimuth)> GetAltitudeAzimuthAsync(
        double rightAscension, 
        double declination, 
        double latitude, 
        double longitude, 
        DateTime dateTime)
    {
        // Every failure, including network and deserialization errors, is logged and rethrown as
        // ApplicationException. The original exception is kept as InnerException.
        try
        {
            var request = new CelestialPositionRequestDto
            {
                RightAscension = rightAscension,
                Declination = declination,
                Latitude = latitude,
                Longitude = longitude,
                DateTime = dateTime
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/altaz", request);

            // Uses TupleOptions because the result is a ValueTuple, and the default options would
            // leave both values at 0.
            return await response.Content.ReadFromJsonAsync<(double Altitude, double Azimuth)>(TupleOptions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting altitude and azimuth");
            throw new ApplicationException("Failed to get altitude and azimuth", ex);
        }
    }

    /// <summary>
    /// Posts the same request shape as GetAltitudeAzimuthAsync, but to the position endpoint, and
    /// reads a full CelestialPositionDto.
    /// </summary>
    public async Task<CelestialPositionDto> GetCelestialPositionAsync(
        double rightAscension, 
        double declination, 
        double latitude, 
        double longitude, 
        DateTime dateTime)
    {
        try
        {
            var request = new CelestialPositionRequestDto
            {
                RightAscension = rightAscension,
                Declination = declination,
                Latitude = latitude,
                Longitude = longitude,
                DateTime = dateTime
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/position", request);
            // A non-success status throws HttpRequestException before the body is read, and the
            // catch below wraps it.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<CelestialPositionDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting celestial position");
            throw new ApplicationException("Failed to get celestial position", ex);
        }
    }

    /// <summary>
    /// Sends latitude, longitude and date in a LocationDateRequestDto, the same request type the
    /// rise, transit and set calls use.
    /// </summary>
    public async Task<AllTwilightTimesDto> GetTwilightTimesAsync(double latitude, double longitude, DateTime date)
    {
        try
        {
            var request = new LocationDateRequestDto
            {
                Latitude = latitude,
                Longitude = longitude,
                Date = date
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/twilight", request);

            return await response.Content.ReadFromJsonAsync<AllTwilightTimesDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting twilight times");
            throw new ApplicationException("Failed to get twilight times", ex);
        }
    }

    /// <summary>
    /// This is the only request here that carries an observer height along with the location and
    /// time.
    /// </summary>
    public async Task<MoonPositionDto> GetMoonPositionAsync(
        double latitude, 
        double longitude, 
        double height, 
        DateTime dateTime)
    {
        try
        {
            var request = new MoonPositionRequestDto
            {
                Latitude = latitude,
                Longitude = longitude,
                Height = height,
                DateTime = dateTime
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/moon/position", request);

            return await response.Content.ReadFromJsonAsync<MoonPositionDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Moon position");
            throw new ApplicationException("Failed to get Moon position", ex);
        }
    }

    /// <summary>
    /// Sends the time in the query string rather than a body, so it is percent-escaped. For
    /// example, the '+' of an offset would otherwise be read as a space.
    /// </summary>
    public async Task<double> GetMoonPhaseAsync(DateTime dateTime)
    {
        try
        {
            // The "o" format is round-trip ISO 8601. It keeps fractional seconds and, for UTC or
            // local values, the offset, so the server can read back the same instant.
            var request = $"{BaseUrl}/moon/phase?dateTime={Uri.EscapeDataString(dateTime.ToString("o"))}";
            // GetFromJsonAsync throws HttpRequestException for a non-success status, so this GET
            // path checks the status without an explicit call.
            return await _httpClient.GetFromJsonAsync<double>(request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Moon phase");
            throw new ApplicationException("Failed to get Moon phase", ex);
        }
    }

    /// <summary>
    /// The target phase is sent exactly as given, including its default of 0.0, with no check of
    /// its range.
    /// </summary>
    public async Task<DateTime> GetNextMoonPhaseAsync(DateTime fromDate, double targetPhase = 0.0)
    {
        try
        {
            var request = new NextPhaseRequestDto
            {
                FromDate = fromDate,
                TargetPhase = targetPhase
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/moon/nextphase", request);

            return await response.Content.ReadFromJsonAsync<DateTime>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting next Moon phase");
            throw new ApplicationException("Failed to get next Moon phase", ex);
        }
    }

    public async Task<(double RightAscension, double Declination)> GetSunPositionAsync(DateTime dateTime)
    {
        try
        {
            var request = $"{BaseUrl}/sun/position?dateTime={Uri.EscapeDataString(dateTime.ToString("o"))}";
            // The reply is read as a raw JsonElement rather than a tuple, so the values are found
            // by name through GetDouble instead of as item1 and item2.
            var result = await _httpClient.GetFromJsonAsync<JsonElement>(request);
            // Both members must be present and convertible to double. Otherwise reading them throws
            // and is wrapped below.
            return (GetDouble(result, "RightAscension"), GetDouble(result, "Declination"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Sun position");
            throw new ApplicationException("Failed to get Sun position", ex);
        }
    }

    /// <summary>
    /// Posts the target's coordinates and a start date, and reads the date the server returns,
    /// which may be null.
    /// </summary>
    public async Task<DateTime?> CalculateNextOppositionDateAsync(double rightAscension, double declination, DateTime fromDate)
    {
        try
        {
            var request = new NextOppositionRequestDto
            {
                RightAscension = rightAscension,
                Declination = declination,
                FromDate = fromDate
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/opposition/next", request);

            // The result is nullable, so a JSON null body comes back as null rather than a default
            // date.
            return await response.Content.ReadFromJsonAsync<DateTime?>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error calculating next opposition date");
            throw new ApplicationException("Failed to calculate next opposition date", ex);
        }
    }

    /// <summary>
    /// Same request and reply shape as GetSunRiseTransitSetTimesAsync. Only the endpoint path
    /// differs.
    /// </summary>
    public async Task<RiseTransitSetTimesDto> GetMoonRiseTransitSetTimesAsync(
        double latitude, 
        double longitude, 
        DateTime date)
    {
        try
        {
            var request = new LocationDateRequestDto
            {
                Latitude = latitude,
                Longitude = longitude,
                Date = date
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/moon/risetransitset", request);

            return await response.Content.ReadFromJsonAsync<RiseTransitSetTimesDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Moon rise/transit/set times");
            throw new ApplicationException("Failed to get Moon rise/transit/set times", ex);
        }
    }

    public async Task<RiseTransitSetTimesDto> GetSunRiseTransitSetTimesAsync(
        double latitude, 
        double longitude, 
        DateTime date)
    {
        try
        {
            var request = new LocationDateRequestDto
            {
                Latitude = latitude,
                Longitude = longitude,
                Date = date
            };

            var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/sun/risetransitset", request);

            return await response.Content.ReadFromJsonAsync<RiseTransitSetTimesDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Sun rise/transit/set times");
            throw new ApplicationException("Failed to get Sun rise/transit/set times", ex);
        }
    }

    /// <summary>
    /// The four coordinates go in the query string of a GET, and the reply body is read as a single
    /// number.
    /// </summary>
    public async Task<double> CalculateAngularDistanceAsync(double ra1, double dec1, double ra2, double dec2)
    {
        try
        {
            // Invariant formatting keeps '.' as the decimal separator whatever the current culture
            // is. For example, 12.5 is sent as "12.5", not "12,5".
            var request = FormattableString.Invariant($"{BaseUrl}/angular-distance?ra1={ra1}&dec1={dec1}&ra2={ra2}&dec2={dec2}");
            return await _httpClient.GetFromJsonAsync<double>(request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error calculating angular distance");
            throw new ApplicationException("Failed to calculate angular distance", ex);
        }
    }

    /// <summary>
    /// The full timestamp of month is sent, so the server decides which calendar month it falls in.
    /// </summary>
    public async Task<IEnumerable<(DateTime Date, double Phase)>> GetMoonPhasesForMonthAsync(DateTime month)
    {
        try
        {
            var request = $"{BaseUrl}/moon/phases-for-month?month={Uri.EscapeDataString(month.ToString("o"))}";
            // Each element is a tuple, so TupleOptions is needed here too, and every array item
            // must have item1 and item2 fields.
            return await _httpClient.GetFromJsonAsync<IEnumerable<(DateTime, double)>>(request, TupleOptions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Moon phases for month");
            throw new ApplicationException("Failed to get Moon phases for month", ex);
        }
    }

    /// <summary>
    /// Unlike the other POST calls, this one checks the status and maps a null body to an empty
    /// object.
    /// </summary>
    public async Task<BatchChartDataResponseDto> GetBatchChartDataAsync(BatchChartDataRequestDto request)
    {
        try
        {
            var endpoint = $"{BaseUrl}/batch-chart-data";
            var response = await _httpClient.PostAsJsonAsync(endpoint, request);
            // A non-success status throws HttpRequestException here. The catch below wraps it like
            // every other failure.
            response.EnsureSuccessStatusCode();

            // A JSON null body becomes an empty response object, so callers do not have to check
            // for null.
            return await response.Content.ReadFromJsonAsync<BatchChartDataResponseDto>() 
                ?? new BatchChartDataResponseDto();
        }
        catch (Exception ex)
        {
            // request.Id is read inside the catch. A null request would therefore throw
            // NullReferenceException from the handler itself.
            _logger.LogError(ex, "Error getting batch chart data for DSO {Id}", request.Id);
            throw new ApplicationException("Failed to get batch chart data", ex);
        }
    }

    /// <summary>
    /// Posts the observatory and date as one anonymous object, and maps a null reply body to an
    /// empty DTO like GetBatchChartDataAsync does.
    /// </summary>
    public async Task<AstronomicalDataWithMoonAvoidanceDto> GetAstronomicalDataWithMoonAvoidanceAsync(
        ObservatoryDto observatory, 
        DateTime selectedDate)
    {
        try
        {
            // The anonymous type is serialized with PostAsJsonAsync's default web options, so the
            // server receives camelCase names: observatory and selectedDate.
            var request = new 
            {
                Observatory = observatory,
                SelectedDate = selectedDate
            };
            
            var endpoint = $"{BaseUrl}/astronomical-data-with-moon-avoidance";
            var response = await _httpClient.PostAsJsonAsync(endpoint, request);
            response.EnsureSuccessStatusCode();
            
            return await response.Content.ReadFromJsonAsync<AstronomicalDataWithMoonAvoidanceDto>() 
                ?? new AstronomicalDataWithMoonAvoidanceDto();
        }
        catch (Exception ex) when (IsAccessTokenNotAvailableException(ex))
        {
            // The when filter runs before the stack unwinds, and a bare throw keeps the original
            // type and stack trace. Callers therefore get AccessTokenNotAvailableException
            // unwrapped and unlogged, and can handle it by its own type.
            throw;
        }
        catch (Exception ex)
        {
            // The null-conditional observatory?.Id keeps the logging call from throwing when a
            // null observatory was passed in.
            _logger.LogError(ex, "Error getting consolidated astronomical data with moon avoidance for observatory {ObservatoryId}", 
                observatory?.Id);
            throw new ApplicationException("Failed to get consolidated astronomical data with moon avoidance", ex);
        }
    }

    /// <summary>
    /// Loads the night of the date at the session's observatory, with its moon avoidance data,
    /// into the session. Without a session or a selected observatory the session keeps its night.
    /// </summary>
    public async Task LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate(DateTime date)
    {
        // A null session and a session with no selected observatory both end up here as null.
        var observatory = _sessionData?.SelectedObservatory;
        if (observatory is null)
        {
            return;
        }

        // Any exception from the fetch propagates before the session is touched, so the session
        // keeps its previous data.
        var data = await GetAstronomicalDataWithMoonAvoidanceAsync(observatory, date);
        // The null-forgiving operator holds because a non-null observatory can only have come from
        // a non-null session. The observatory object passed in is the same one that was sent to
        // the server.
        _sessionData!.UpdateAstronomicalDataWithMoonAvoidance(
            data.AstronomicalData, observatory, data.FilterAssignments, data.AvailableProfiles);
    }

    /// <summary>
    /// Scans the object's properties in order and returns the first whose name matches
    /// case-insensitively. For example, "rightAscension" matches "RightAscension". EnumerateObject
    /// throws InvalidOperationException if the element is not an object, and GetDouble throws if
    /// the value is not a JSON number.
    /// </summary>
    private static double GetDouble(JsonElement element, string name)
    {
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return property.Value.GetDouble();
            }
        }

        // Reached only when no property matches. The exception carries the missing name so the log
        // shows which member was absent.
        throw new KeyNotFoundException(name);
    }

    /// <summary>
    /// The type is matched by its full name, so this file needs no reference to the WebAssembly
    /// authentication types. The comparison is exact and ordinal, so only that exact type matches,
    /// not subclasses.
    /// </summary>
    private static bool IsAccessTokenNotAvailableException(Exception ex)
    {
        return string.Equals(
            ex.GetType().FullName,
            "Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException",
            StringComparison.Ordinal);
    }
}
