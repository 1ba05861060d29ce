/*
 * Wraps the server's equipment REST endpoints at api/equipments for the Blazor client: list,
 * fetch, create, update and delete, plus three calculations the server performs (focal ratio,
 * pixel scale, field of view). Every call goes through the injected HttpClient and reads bodies
 * with one shared set of JSON options. HttpRequestException and JsonException are logged and
 * rethrown as ApplicationException with a user-facing message; argument checks run before the try,
 * so they reach callers unwrapped. A 404 is mapped to null for fetch and update and to false for
 * delete, while the calculation calls pick one named property out of the response object.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// Implementation of the equipment API service
/// </summary>
public class EquipmentApiService : IEquipmentApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<EquipmentApiService> _logger;
    /// <summary>
    /// Shared by every read and write: property names are read case-insensitively, written in
    /// camelCase, and enums travel as their names rather than numbers.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// Initializes a new instance of the EquipmentApiService class
    /// </summary>
    /// <param name="httpClient">The HTTP client for API requests</param>
    /// <param name="logger">Logger instance</param>
    public EquipmentApiService(HttpClient httpClient, ILogger<EquipmentApiService> logger)
    {
        // Both dependencies are required; a missing one fails at construction instead of at the
        // first request.
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Configure JSON serialization options
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<EquipmentDto>> GetAllEquipmentAsync()
    {
        try
        {
            // Make the API request
            var response = await _httpClient.GetAsync("api/equipments");
            // Any non-2xx status, 404 included, throws HttpRequestException here, which the catch
            // below turns into ApplicationException; the list call has no not-found case.
            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var content = await response.Content.ReadAsStringAsync();
            var equipmentList = JsonSerializer.Deserialize<IEnumerable<EquipmentDto>>(content, _jsonOptions);

            // A body of the JSON literal null deserializes to null, so callers get an empty
            // sequence instead and never need a null check.
            return equipmentList ?? Array.Empty<EquipmentDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving equipment list");
            throw new ApplicationException("Failed to retrieve equipment list. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing equipment list");
            throw new ApplicationException("Error processing equipment data. Please try again later.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<EquipmentDto?> GetEquipmentByIdAsync(Guid id)
    {
        // Thrown outside the try, so callers see ArgumentException itself and no request is sent.
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Equipment ID cannot be empty", nameof(id));
        }

        try
        {
            // Make the API request
            var response = await _httpClient.GetAsync($"api/equipments/{id}");

            // Handle not found response
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // The 404 check has to come before EnsureSuccessStatusCode, which would otherwise
                // throw and report a missing item as a failure.
                return null;
            }

            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var content = await response.Content.ReadAsStringAsync();
            // Still returns null if the server answers 200 with a JSON null body.
            return JsonSerializer.Deserialize<EquipmentDto>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving equipment with ID: {EquipmentId}", id);
            throw new ApplicationException($"Failed to retrieve equipment with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing equipment with ID: {EquipmentId}", id);
            throw new ApplicationException("Error processing equipment data. Please try again later.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<EquipmentDto?> CreateEquipmentAsync(EquipmentDto equipmentDto)
    {
        if (equipmentDto == null)
        {
            throw new ArgumentNullException(nameof(equipmentDto));
        }

        try
        {
            // Convert to JSON
            var json = JsonSerializer.Serialize(equipmentDto, _jsonOptions);
            // The body is written with the shared options, so property names go out in camelCase
            // and enums as strings.
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            // Make the API request
            var response = await _httpClient.PostAsync("api/equipments", content);
            response.EnsureSuccessStatusCode();

            // Deserialize the response (will contain the created entity with server-assigned ID)
            var responseContent = await response.Content.ReadAsStringAsync();
            // The caller should use this returned object rather than the one it passed in, since
            // it reflects what the server stored.
            return JsonSerializer.Deserialize<EquipmentDto>(responseContent, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating equipment");
            throw new ApplicationException("Failed to create equipment. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error serializing/deserializing equipment data");
            throw new ApplicationException("Error processing equipment data. Please check your input and try again.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<EquipmentDto?> UpdateEquipmentAsync(EquipmentDto equipmentDto)
    {
        if (equipmentDto == null)
        {
            throw new ArgumentNullException(nameof(equipmentDto));
        }

        // The id is part of the PUT URL, so an empty one is rejected before serializing.
        if (equipmentDto.Id == Guid.Empty)
        {
            throw new ArgumentException("Equipment ID cannot be empty", nameof(equipmentDto.Id));
        }

        try
        {
            // Convert to JSON
            var json = JsonSerializer.Serialize(equipmentDto, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            // Make the API request
            var response = await _httpClient.PutAsync($"api/equipments/{equipmentDto.Id}", content);

            // Handle not found response
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            // EnsureSuccessStatusCode does not put the response body into its exception, so the
            // server's error text is logged here first; the throw that follows is then logged
            // again in the catch.
            if (!response.IsSuccessStatusCode)
            {
                var errorBody = await response.Content.ReadAsStringAsync();
                _logger.LogError("Equipment update failed with {StatusCode}: {ErrorBody}", response.StatusCode, errorBody);
            }

            // Reached with a success status or, after logging, to throw for any non-404 failure.
            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<EquipmentDto>(responseContent, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating equipment with ID: {EquipmentId}", equipmentDto.Id);
            throw new ApplicationException($"Failed to update equipment with ID {equipmentDto.Id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error serializing/deserializing equipment data for update");
            throw new ApplicationException("Error processing equipment data. Please check your input and try again.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteEquipmentAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Equipment ID cannot be empty", nameof(id));
        }

        // Nothing is deserialized here, so only HttpRequestException is caught and wrapped.
        try
        {
            // Make the API request
            var response = await _httpClient.DeleteAsync($"api/equipments/{id}");

            // Handle not found response
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // false means the id did not exist, true means any 2xx; every other status throws
                // and is wrapped below.
                return false;
            }

            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting equipment with ID: {EquipmentId}", id);
            throw new ApplicationException($"Failed to delete equipment with ID {id}. Please try again later.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<double> CalculateFocalRatioAsync(double aperture, double focalLength)
    {
        // FormattableString.Invariant writes the doubles with a period as decimal separator
        // whatever the current culture, so aperture 2.5 is sent as aperture=2.5 and not as 2,5.
        try
        {
            // Make the API request
            var response = await _httpClient.GetAsync(FormattableString.Invariant($"api/equipments/calculations/focal-ratio?aperture={aperture}&focalLength={focalLength}"));
            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var content = await response.Content.ReadAsStringAsync();
            // The server is expected to return an object such as {"value": 5.6}; only its value
            // property is read.
            var jsonObj = JsonDocument.Parse(content).RootElement;
            // GetProperty throws KeyNotFoundException when value is absent, and that type is not
            // in the catch filter, so it escapes without the ApplicationException wrapper.
            jsonObj = jsonObj.GetProperty("value");
            return jsonObj.GetDouble();
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException)
        {
            // The filter limits wrapping to transport and parse errors; any other exception
            // propagates unchanged.
            _logger.LogError(ex, "Error calculating focal ratio. Aperture: {Aperture}, Focal Length: {FocalLength}",
                aperture, focalLength);
            throw new ApplicationException("Failed to calculate focal ratio. Please try again later.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<double> CalculatePixelScaleAsync(double pixelSize, double focalLength)
    {
        // Same request-and-read pattern as the focal ratio call, with pixelSize and focalLength in
        // the query string.
        try
        {
            // Make the API request
            var response = await _httpClient.GetAsync(FormattableString.Invariant($"api/equipments/calculations/pixel-scale?pixelSize={pixelSize}&focalLength={focalLength}"));
            // A non-2xx status throws here and is logged and wrapped below.
            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var content = await response.Content.ReadAsStringAsync();
            // Expects the value property holding a number; a non-numeric value makes GetDouble
            // throw InvalidOperationException, which the filter does not wrap.
            var jsonObj = JsonDocument.Parse(content).RootElement;
            jsonObj = jsonObj.GetProperty("value");
            return jsonObj.GetDouble();
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException)
        {
            _logger.LogError(ex, "Error calculating pixel scale. Pixel Size: {PixelSize}, Focal Length: {FocalLength}",
                pixelSize, focalLength);
            throw new ApplicationException("Failed to calculate pixel scale. Please try again later.", ex);
        }
    }

    /// <inheritdoc/>
    public async Task<string> CalculateFOVAsync(int pixelX, int pixelY, double pixelSize, double focalLength)
    {
        // Two ints and two doubles go into the query; the doubles are again formatted invariantly.
        try
        {
            // Make the API request
            var response = await _httpClient.GetAsync(FormattableString.Invariant($"api/equipments/calculations/fov?pixelX={pixelX}&pixelY={pixelY}&pixelSize={pixelSize}&focalLength={focalLength}"));
            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var content = await response.Content.ReadAsStringAsync();
            var jsonObj = JsonDocument.Parse(content).RootElement;
            // This endpoint's answer is read as the server-formatted string in formattedValue, not
            // as a number, so the client does no formatting of its own.
            jsonObj = jsonObj.GetProperty("formattedValue");
            // A JSON null in formattedValue comes back as an empty string rather than null.
            return jsonObj.GetString() ?? string.Empty;
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException)
        {
            _logger.LogError(ex, "Error calculating FOV. PixelX: {PixelX}, PixelY: {PixelY}, PixelSize: {PixelSize}, FocalLength: {FocalLength}",
                pixelX, pixelY, pixelSize, focalLength);
            // Same wrapping rule as the other calculation calls, so the UI gets one message
            // whether the request or the parse failed.
            throw new ApplicationException("Failed to calculate field of view. Please try again later.", ex);
        }
    }
}
