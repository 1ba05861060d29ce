/*
 * Client for the backend's observation-note routes; each method sends one request through the
 * injected HttpClient and maps the status to a result. The list read turns 404 into an empty
 * sequence and any other error status into a logged null. Create and update log the failure and
 * then throw HttpRequestException. Delete logs a warning and returns false. Reading one note by id
 * throws on any error status, including 404.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.DSO.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.DSO;

namespace Blazor.Services.Api.DSO;

/// <summary>
/// API service for the observation notes of deep-sky objects on the "WebAPI" client.
/// </summary>
public class ObservationNoteApiService : IObservationNoteApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ObservationNoteApiService> _logger;
    private const string BaseUrl = "api/observationnotes";

    public ObservationNoteApiService(HttpClient httpClient, ILogger<ObservationNoteApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<ObservationNoteDto>?> GetObservationNotesAsync(Guid deepSkyObjectId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/deepskyobject/{deepSkyObjectId}");
        // An object without notes answers 404, which is shown as an empty sequence; a null result
        // therefore means only that the request failed.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return Enumerable.Empty<ObservationNoteDto>();
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Loading observation notes of {DeepSkyObjectId} failed with {StatusCode}", deepSkyObjectId, response.StatusCode);
            return null;
        }

        // This can still be null when the body is the JSON literal null.
        return await response.Content.ReadFromJsonAsync<IEnumerable<ObservationNoteDto>>();
    }

    /// <inheritdoc/>
    public async Task<ObservationNoteDto> GetObservationNoteByIdAsync(Guid id)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{id}");
        response.EnsureSuccessStatusCode();
        // A missing note (404) also throws here, from EnsureSuccessStatusCode, since no status is
        // checked first.
        return await response.Content.ReadFromJsonAsync<ObservationNoteDto>()
            ?? throw new InvalidOperationException($"Observation note {id} was not returned");
    }

    /// <inheritdoc/>
    public async Task<ObservationNoteDto> CreateObservationNoteAsync(CreateObservationNoteDto createDto)
    {
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, createDto);
        if (!response.IsSuccessStatusCode)
        {
            // The status is logged before EnsureSuccessStatusCode throws, so the failure is
            // recorded even if the caller catches the exception.
            _logger.LogError("Creating an observation note failed with {StatusCode}", response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ObservationNoteDto>()
            ?? throw new InvalidOperationException("Failed to create observation note");
    }

    /// <inheritdoc/>
    public async Task<ObservationNoteDto> UpdateObservationNoteAsync(Guid id, UpdateObservationNoteDto updateDto)
    {
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{id}", updateDto);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Updating observation note {Id} failed with {StatusCode}", id, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ObservationNoteDto>()
            ?? throw new InvalidOperationException("Failed to update observation note");
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteObservationNoteAsync(Guid id)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting observation note {Id} failed with {StatusCode}", id, response.StatusCode);
        }

        // Only an error status gives false; network exceptions from DeleteAsync still propagate.
        return response.IsSuccessStatusCode;
    }
}
