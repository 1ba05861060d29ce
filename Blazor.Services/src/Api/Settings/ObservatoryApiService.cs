/*
 * Handles observatory CRUD and reading and setting the user's default observatory, sending JSON
 * over the injected HttpClient. Get, create, update and set-default turn a failed status into an
 * exception through EnsureSuccessStatusCode, and create and update log the status first. Delete
 * instead reports the outcome as a bool and only logs a warning. The single-object calls throw
 * InvalidOperationException when the server sends a null body, while the list call falls back to
 * an empty sequence. The default lookup is the only call that maps 404 and 204 to null instead of
 * throwing.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// API service for the user's observatories on the "WebAPI" client.
/// </summary>
public class ObservatoryApiService : IObservatoryApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ObservatoryApiService> _logger;
    private const string BaseUrl = "api/observatories";

    public ObservatoryApiService(HttpClient httpClient, ILogger<ObservatoryApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<ObservatoryDto>> GetUserObservatoriesAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        response.EnsureSuccessStatusCode();
        // A JSON null body becomes an empty sequence, so callers never get null from this method.
        return await response.Content.ReadFromJsonAsync<IEnumerable<ObservatoryDto>>() ?? Enumerable.Empty<ObservatoryDto>();
    }

    /// <inheritdoc/>
    public async Task<ObservatoryDto> GetObservatoryByIdAsync(Guid id)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{id}");
        response.EnsureSuccessStatusCode();
        // A successful status with a JSON null body is treated as an error, not returned as null.
        return await response.Content.ReadFromJsonAsync<ObservatoryDto>()
            ?? throw new InvalidOperationException($"Observatory {id} was not returned");
    }

    /// <inheritdoc/>
    public async Task<ObservatoryDto> CreateObservatoryAsync(ObservatoryDto observatoryDto)
    {
        ArgumentNullException.ThrowIfNull(observatoryDto);
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, observatoryDto);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Creating observatory failed with {StatusCode}", response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ObservatoryDto>()
            ?? throw new InvalidOperationException("Failed to create observatory");
    }

    /// <inheritdoc/>
    public async Task<ObservatoryDto> UpdateObservatoryAsync(ObservatoryDto observatoryDto)
    {
        ArgumentNullException.ThrowIfNull(observatoryDto);
        // The route id is taken from the DTO itself, so the DTO must carry the Id of the
        // observatory being changed.
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{observatoryDto.Id}", observatoryDto);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Updating observatory {ObservatoryId} failed with {StatusCode}", observatoryDto.Id, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ObservatoryDto>()
            ?? throw new InvalidOperationException("Failed to update observatory");
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteObservatoryAsync(Guid id)
    {
        // Any failed status, not only 404, gives false without throwing; a transport failure from
        // DeleteAsync still propagates as an exception.
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting observatory {ObservatoryId} failed with {StatusCode}", id, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }

    /// <inheritdoc/>
    public async Task<ObservatoryDto?> GetDefaultObservatoryAsync()
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/default");
        // No default set comes back as 404 (or an empty body) and is returned as null.
        if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.NoContent)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        // This is a nullable read, so a 200 answer whose body is JSON null also yields null.
        return await response.Content.ReadFromJsonAsync<ObservatoryDto?>();
    }

    /// <inheritdoc/>
    public async Task SetDefaultObservatoryAsync(Guid observatoryId)
    {
        // The id is sent both in the route and in a JSON body holding an observatoryId property;
        // any failure throws, and nothing is returned on success.
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{observatoryId}/default", new { observatoryId });
        response.EnsureSuccessStatusCode();
    }
}
