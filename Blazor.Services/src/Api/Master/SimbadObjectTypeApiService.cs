/*
 * Wraps the server's "api/simbad-object-types" endpoints in typed async calls that return DTOs.
 * Each method logs, sends one request through the shared HttpClient, checks the status and parses
 * the body with the single JsonSerializerOptions built in the constructor. Where a method checks
 * for 404, it does so before the general success check, so a missing record comes back as null or
 * false instead of an error. Other HTTP failures and unparseable bodies are logged and rethrown as
 * ApplicationException, with the original exception kept as InnerException. Any other exception,
 * such as argument errors or cancellations, passes through unwrapped.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.Master.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Master;

namespace Blazor.Services.Api.Master;

/// <summary>
/// API client service implementation for Simbad object type operations.
/// </summary>
public class SimbadObjectTypeApiService : ISimbadObjectTypeApiService
{
    /// <summary>
    /// Request paths are relative, so they resolve against this client's BaseAddress, which must be
    /// set by whoever supplies the client.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<SimbadObjectTypeApiService> _logger;
    /// <summary>
    /// Built once and used only to read responses: case-insensitive matching binds both PascalCase
    /// and camelCase JSON, and the string enum converter accepts enum names while still allowing
    /// numeric values.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="SimbadObjectTypeApiService"/> class.
    /// </summary>
    /// <param name="httpClient">HTTP client for API requests.</param>
    /// <param name="logger">Logger instance for logging.</param>
    public SimbadObjectTypeApiService(HttpClient httpClient, ILogger<SimbadObjectTypeApiService> logger)
    {
        // Both dependencies are checked here, so no later method has to guard against a null
        // client or logger.
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        
        // Configure JSON serialization options
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters =
            {
                // Convert enum values to/from strings
                new JsonStringEnumConverter()
            }
        };
    }

    /// <inheritdoc />
    public async Task<IEnumerable<SimbadObjectTypeDto>> GetAllObjectTypesAsync()
    {
        try
        {
            _logger.LogDebug("Fetching all Simbad object types from API");
            
            var response = await _httpClient.GetAsync("api/simbad-object-types");
            // No 404 branch here, unlike the single-item methods, so an empty or missing
            // collection route surfaces as ApplicationException rather than an empty result.
            response.EnsureSuccessStatusCode();
            
            var content = await response.Content.ReadAsStringAsync();
            // A body of literal "null" deserializes to null, while an empty or malformed body
            // throws JsonException, which the second catch wraps.
            var objectTypes = JsonSerializer.Deserialize<IEnumerable<SimbadObjectTypeDto>>(content, _jsonOptions);
            
            // Callers never receive null; a "null" body becomes an empty sequence.
            var result = objectTypes ?? Enumerable.Empty<SimbadObjectTypeDto>();
            _logger.LogInformation("Successfully retrieved Simbad object types from API");
            
            return result;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving all Simbad object types from API");
            // Timeouts surface as TaskCanceledException, not HttpRequestException, so they skip
            // both catches and reach the caller unwrapped.
            throw new ApplicationException("Failed to retrieve Simbad object types. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing Simbad object types from API response");
            throw new ApplicationException("Error processing Simbad object type data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<SimbadObjectTypeDto?> GetObjectTypeByIdAsync(int id)
    {
        try
        {
            _logger.LogDebug("Fetching Simbad object type with ID: {ObjectTypeId} from API", id);
            
            // The id goes into the route as is; zero or negative values are not rejected locally,
            // and the server's response decides the outcome.
            var response = await _httpClient.GetAsync($"api/simbad-object-types/{id}");
            
            // Handle not found
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // This check must stay ahead of EnsureSuccessStatusCode, which would otherwise
                // turn the 404 into an exception.
                _logger.LogWarning("Simbad object type with ID {ObjectTypeId} not found", id);
                return null;
            }
            
            response.EnsureSuccessStatusCode();
            
            var content = await response.Content.ReadAsStringAsync();
            // A "null" body also yields null, so the caller cannot tell it apart from a not-found
            // result.
            var objectType = JsonSerializer.Deserialize<SimbadObjectTypeDto>(content, _jsonOptions);
            
            _logger.LogInformation("Successfully retrieved Simbad object type with ID: {ObjectTypeId} from API", id);
            return objectType;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving Simbad object type with ID: {ObjectTypeId} from API", id);
            throw new ApplicationException($"Failed to retrieve Simbad object type with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing Simbad object type with ID: {ObjectTypeId} from API response", id);
            throw new ApplicationException("Error processing Simbad object type data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<SimbadObjectTypeDto?> GetObjectTypeByLabelAsync(string label)
    {
        try
        {
            // The check sits inside the try, but ArgumentException matches neither catch, so it
            // reaches the caller unchanged.
            if (string.IsNullOrWhiteSpace(label))
            {
                throw new ArgumentException("Label cannot be empty", nameof(label));
            }

            _logger.LogDebug("Fetching Simbad object type with label: {Label} from API", label);
            
            // EscapeDataString keeps a label as a single path segment: "Galaxy/AGN" becomes
            // "Galaxy%2FAGN" and a space becomes "%20".
            var response = await _httpClient.GetAsync($"api/simbad-object-types/by-label/{Uri.EscapeDataString(label)}");
            
            // Handle not found
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Simbad object type with label {Label} not found", label);
                return null;
            }
            
            response.EnsureSuccessStatusCode();
            
            var content = await response.Content.ReadAsStringAsync();
            var objectType = JsonSerializer.Deserialize<SimbadObjectTypeDto>(content, _jsonOptions);
            
            _logger.LogInformation("Successfully retrieved Simbad object type with label: {Label} from API", label);
            return objectType;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving Simbad object type with label: {Label} from API", label);
            throw new ApplicationException($"Failed to retrieve Simbad object type with label '{label}'. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing Simbad object type with label: {Label} from API response", label);
            throw new ApplicationException("Error processing Simbad object type data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<SimbadObjectTypeDto?> CreateObjectTypeAsync(SimbadObjectTypeDto objectTypeDto)
    {
        try
        {
            // This ArgumentNullException is not caught below, and because it fires before any
            // request, objectTypeDto is non-null inside both catch blocks.
            if (objectTypeDto == null)
            {
                throw new ArgumentNullException(nameof(objectTypeDto));
            }

            _logger.LogDebug("Creating new Simbad object type: {Label} via API", objectTypeDto.Label);
            
            // The request body is written by System.Net.Http.Json with its default web settings,
            // not with _jsonOptions, so enum properties go out as numbers even though responses
            // are read with string support.
            var response = await _httpClient.PostAsJsonAsync("api/simbad-object-types", objectTypeDto);
            response.EnsureSuccessStatusCode();
            
            var content = await response.Content.ReadAsStringAsync();
            var createdObjectType = JsonSerializer.Deserialize<SimbadObjectTypeDto>(content, _jsonOptions);
            
            // Uses the null-conditional operator because a "null" response body leaves
            // createdObjectType null.
            _logger.LogInformation("Successfully created new Simbad object type with ID: {ObjectTypeId} via API", createdObjectType?.Id);
            return createdObjectType;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating Simbad object type: {Label} via API", objectTypeDto.Label);
            throw new ApplicationException("Failed to create Simbad object type. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing created Simbad object type from API response");
            throw new ApplicationException("Error processing Simbad object type data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<SimbadObjectTypeDto?> UpdateObjectTypeAsync(SimbadObjectTypeDto objectTypeDto)
    {
        try
        {
            if (objectTypeDto == null)
            {
                throw new ArgumentNullException(nameof(objectTypeDto));
            }

            _logger.LogDebug("Updating Simbad object type with ID: {ObjectTypeId} via API", objectTypeDto.Id);
            
            // The Id travels both in the route and in the body, so the DTO must already carry the
            // Id of the record to replace.
            var response = await _httpClient.PutAsJsonAsync($"api/simbad-object-types/{objectTypeDto.Id}", objectTypeDto);
            
            // Handle not found
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Simbad object type with ID {ObjectTypeId} not found during update", objectTypeDto.Id);
                // Null here means the server answered 404; a successful response with a "null"
                // body also returns null.
                return null;
            }
            
            response.EnsureSuccessStatusCode();
            
            var content = await response.Content.ReadAsStringAsync();
            var updatedObjectType = JsonSerializer.Deserialize<SimbadObjectTypeDto>(content, _jsonOptions);
            
            // Logs the Id that was sent, not the one in the response.
            _logger.LogInformation("Successfully updated Simbad object type with ID: {ObjectTypeId} via API", objectTypeDto.Id);
            return updatedObjectType;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating Simbad object type with ID: {ObjectTypeId} via API", objectTypeDto.Id);
            throw new ApplicationException($"Failed to update Simbad object type with ID {objectTypeDto.Id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing updated Simbad object type from API response");
            throw new ApplicationException("Error processing Simbad object type data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<bool> DeleteObjectTypeAsync(int id)
    {
        try
        {
            _logger.LogDebug("Deleting Simbad object type with ID: {ObjectTypeId} via API", id);
            
            var response = await _httpClient.DeleteAsync($"api/simbad-object-types/{id}");
            
            // Handle not found
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Simbad object type with ID {ObjectTypeId} not found during deletion", id);
                // False means only 404; every other non-success status throws, so false never
                // stands for a general failure.
                return false;
            }
            
            // Any 2xx, including 204 with no body, counts as success, and the body is never read,
            // which is why this method has no JsonException catch.
            response.EnsureSuccessStatusCode();
            
            _logger.LogInformation("Successfully deleted Simbad object type with ID: {ObjectTypeId} via API", id);
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting Simbad object type with ID: {ObjectTypeId} via API", id);
            throw new ApplicationException($"Failed to delete Simbad object type with ID {id}. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<int> ImportObjectTypesFromSimbadAsync()
    {
        try
        {
            _logger.LogDebug("Importing Simbad object types via API");
            
            // The POST carries no content; the server does the import and only returns a count.
            var response = await _httpClient.PostAsync("api/simbad-object-types/import", null);
            response.EnsureSuccessStatusCode();
            
            var content = await response.Content.ReadAsStringAsync();
            // Expects a bare JSON number, for example "42" gives 42; "null" or any non-numeric
            // body throws JsonException because int cannot be null.
            var importCount = JsonSerializer.Deserialize<int>(content, _jsonOptions);
            
            _logger.LogInformation("Successfully imported {Count} Simbad object types via API", importCount);
            return importCount;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error importing Simbad object types via API");
            throw new ApplicationException("Failed to import Simbad object types. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing import result from API response");
            // Unlike the other methods, the message speaks of the import result, and the original
            // JsonException stays available as InnerException.
            throw new ApplicationException("Error processing import result. Please try again later.", ex);
        }
    }
}
