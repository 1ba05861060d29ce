/*
 * Client-side access to deep sky object data, turning each operation into one HTTP request against
 * the api/deepskyobjects routes of the injected HttpClient, whose base address decides the host.
 * Each method sends its request, checks the status, reads the body as a string and deserializes it
 * with the one options object built in the constructor. Transport and status failures
 * (HttpRequestException) and malformed JSON (JsonException) are logged and rethrown as
 * ApplicationException, keeping the original as the inner exception. Single-object lookups, update
 * and delete treat 404 as "not there" and return null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Blazor.Services.Api.DSO.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;

namespace Blazor.Services.Api.DSO;

/// <summary>
/// Holds no per-call state besides the shared client and options, so its methods do not depend on
/// being called in any order.
/// </summary>
public class DeepSkyObjectApiService : IDeepSkyObjectApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeepSkyObjectApiService> _logger;
    /// <summary>
    /// Case-insensitive reading lets both PascalCase and camelCase server properties bind; the
    /// camelCase policy shapes the bodies written by Create and Update; the enum converter reads
    /// and writes enums as their names rather than numbers.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// Null arguments fail here at construction, so the methods below use the fields without null
    /// checks.
    /// </summary>
    public DeepSkyObjectApiService(HttpClient httpClient, ILogger<DeepSkyObjectApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    public async Task<IEnumerable<DeepSkyObjectDto>> GetAllDeepSkyObjectsAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/deepskyobjects");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            // A body that is the JSON literal null deserializes to null and is replaced with an
            // empty array so callers can always enumerate; an empty body is not valid JSON and
            // lands in the JsonException branch instead.
            return JsonSerializer.Deserialize<IEnumerable<DeepSkyObjectDto>>(content, _jsonOptions) ?? Array.Empty<DeepSkyObjectDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving all deep sky objects");
            throw new ApplicationException("Failed to retrieve deep sky objects. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing deep sky objects");
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// The batch size is passed through unchecked in the query string and defaults to 100; the
    /// result is the server-reported count of updated objects.
    /// </summary>
    public async Task<int> UpdateAllConstellationsAsync(int batchSize = 100)
    {
        try
        {
            // The POST carries no body; the batch size travels only in the query, for example
            // batchSize=100 gives "update-constellations?batchSize=100".
            var response = await _httpClient.PostAsync($"api/deepskyobjects/update-constellations?batchSize={batchSize}", null);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<UpdateResultDto>(content, _jsonOptions);
            // Zero is returned both when nothing was updated and when the body was the literal
            // null, so callers cannot tell those cases apart.
            return result?.UpdatedCount ?? 0;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating constellations for deep sky objects");
            throw new ApplicationException("Failed to update constellations. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing update result");
            throw new ApplicationException("Error processing update result data. Please try again later.", ex);
        }
    }

    public async Task<DeepSkyObjectDto?> GetDeepSkyObjectByIdAsync(Guid id)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/deepskyobjects/{id}");
            // The 404 check must come before EnsureSuccessStatusCode, otherwise a missing object
            // would throw and reach the caller as an ApplicationException; every other non-success
            // status still throws.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            // Can also return null when the server answers 200 with a JSON null body.
            return JsonSerializer.Deserialize<DeepSkyObjectDto>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving deep sky object with ID: {Id}", id);
            throw new ApplicationException($"Failed to retrieve deep sky object with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing deep sky object with ID: {Id}", id);
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Uses POST rather than GET because the chart request has to travel as the request body
    /// alongside the id in the path.
    /// </summary>
    public async Task<DeepSkyObjectDetailDto?> GetDeepSkyObjectDetailByIdAsync(Guid id, BatchChartDataRequestDto chartDataRequestDto)
    {
        try
        {
            // PostAsJsonAsync serializes with its own default settings rather than _jsonOptions,
            // so the string-enum converter is not applied to this request body.
            var response = await _httpClient.PostAsJsonAsync($"api/deepskyobjects/detail/{id}", chartDataRequestDto);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<DeepSkyObjectDetailDto>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving deep sky object with ID: {Id}", id);
            throw new ApplicationException($"Failed to retrieve deep sky object with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing deep sky object with ID: {Id}", id);
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    public async Task<IEnumerable<DeepSkyObjectDto>> GetDeepSkyObjectsByIdentifierAsync(string identifier)
    {
        try
        {
            // EscapeDataString keeps the identifier a single path segment, e.g. "NGC 224" becomes
            // "NGC%20224" and a slash becomes "%2F"; a null identifier makes it throw
            // ArgumentNullException, which neither catch clause handles.
            var response = await _httpClient.GetAsync($"api/deepskyobjects/identifier/{Uri.EscapeDataString(identifier)}");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<IEnumerable<DeepSkyObjectDto>>(content, _jsonOptions) ?? Array.Empty<DeepSkyObjectDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving deep sky objects by identifier: {Identifier}", identifier);
            throw new ApplicationException($"Failed to retrieve deep sky objects with identifier '{identifier}'. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing deep sky objects by identifier: {Identifier}", identifier);
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    public async Task<IEnumerable<DeepSkyObjectDto>> GetDeepSkyObjectsByTypeAsync(int typeId)
    {
        try
        {
            // The type id goes into the path as its plain decimal text with no range check; a 404
            // here is not special-cased and ends as an ApplicationException.
            var response = await _httpClient.GetAsync($"api/deepskyobjects/type/{typeId}");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<IEnumerable<DeepSkyObjectDto>>(content, _jsonOptions) ?? Array.Empty<DeepSkyObjectDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving deep sky objects by type: {TypeId}", typeId);
            throw new ApplicationException($"Failed to retrieve deep sky objects of type {typeId}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing deep sky objects by type: {TypeId}", typeId);
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    public async Task<IEnumerable<DeepSkyObjectDto>> GetDeepSkyObjectsByConstellationAsync(string constellationAbbreviation)
    {
        try
        {
            // Escaped the same way as identifiers so abbreviations with unusual characters still
            // form one segment.
            var response = await _httpClient.GetAsync($"api/deepskyobjects/constellation/{Uri.EscapeDataString(constellationAbbreviation)}");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<IEnumerable<DeepSkyObjectDto>>(content, _jsonOptions) ?? Array.Empty<DeepSkyObjectDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving deep sky objects in constellation: {Constellation}", constellationAbbreviation);
            throw new ApplicationException($"Failed to retrieve deep sky objects in constellation '{constellationAbbreviation}'. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing deep sky objects in constellation: {Constellation}", constellationAbbreviation);
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    public async Task<IEnumerable<ObjectNameDto>> GetDeepSkyObjectNamesAsync(Guid id)
    {
        try
        {
            // Unlike GetDeepSkyObjectByIdAsync, a 404 is not mapped to an empty result, so an
            // unknown id throws ApplicationException.
            var response = await _httpClient.GetAsync($"api/deepskyobjects/{id}/names");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<IEnumerable<ObjectNameDto>>(content, _jsonOptions) ?? Array.Empty<ObjectNameDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving alternative names for deep sky object: {Id}", id);
            throw new ApplicationException("Failed to retrieve alternative names for deep sky object. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing alternative names for deep sky object: {Id}", id);
            throw new ApplicationException("Error processing alternative names data. Please try again later.", ex);
        }
    }

    public async Task<DeepSkyObjectDto?> CreateDeepSkyObjectAsync(DeepSkyObjectCreateUpdateDto dto)
    {
        try
        {
            // Serialized with the shared options, so property names go out in camelCase and enums
            // as their names.
            var json = JsonSerializer.Serialize(dto, _jsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync("api/deepskyobjects", content);
            
            // Status is checked by hand instead of EnsureSuccessStatusCode so the server's error
            // body can be logged and put into the message.
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.LogError("Error creating DSO. Status: {Status}, Response: {Response}", response.StatusCode, errorContent);
                // This ApplicationException is not caught by either catch clause below, so it
                // reaches the caller with the status code and raw response text, e.g. "Failed to
                // create DSO: BadRequest - {...}".
                throw new ApplicationException($"Failed to create DSO: {response.StatusCode} - {errorContent}");
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<DeepSkyObjectDto>(responseContent, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating deep sky object: {Identifier}", dto.Identifier);
            // Unlike the other methods, the message here appends the inner exception's text
            // instead of a generic retry hint.
            throw new ApplicationException("Failed to create deep sky object: " + ex.Message, ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error serializing/deserializing deep sky object data");
            throw new ApplicationException("Error processing deep sky object data: " + ex.Message, ex);
        }
    }

    public async Task<DeepSkyObjectDto?> UpdateDeepSkyObjectAsync(Guid id, DeepSkyObjectCreateUpdateDto dto)
    {
        try
        {
            var json = JsonSerializer.Serialize(dto, _jsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // Sends the full create/update DTO with PUT, serialized the same way as in
            // CreateDeepSkyObjectAsync.
            var response = await _httpClient.PutAsync($"api/deepskyobjects/{id}", content);
            
            // A 404 means no object has this id and yields null; any other failure status throws
            // through EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();
            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<DeepSkyObjectDto>(responseContent, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating deep sky object: {Id}", id);
            throw new ApplicationException("Failed to update deep sky object. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error serializing/deserializing deep sky object data");
            throw new ApplicationException("Error processing deep sky object data. Please try again later.", ex);
        }
    }

    public async Task<bool> DeleteDeepSkyObjectAsync(Guid id)
    {
        try
        {
            // Only the status matters here; the response body is never read, which is also why
            // there is no JsonException branch.
            var response = await _httpClient.DeleteAsync($"api/deepskyobjects/{id}");
            // Returning false for 404 lets callers tell "already gone" apart from a failed delete,
            // which throws.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            response.EnsureSuccessStatusCode();
            // Any 2xx status, including 204 No Content, counts as a successful delete.
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting deep sky object: {Id}", id);
            throw new ApplicationException("Failed to delete deep sky object. Please try again later.", ex);
        }
    }
}
