/*
 * Wraps the REST routes under api/client/configurations on the injected HttpClient. The list call
 * turns a non-success status into an empty list. Every single-item call starts its request and
 * hands the pending task to ReadAsync, which awaits it and turns a non-success status or an
 * HttpRequestException into a logged null. Delete reports success as a bool. Exceptions thrown by
 * the list and delete calls reach the caller.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// API service for client configurations on the "WebAPI" client. Get, Create and Update log a
/// failed call and return null.
/// </summary>
public class ClientConfigurationApiService : IClientConfigurationApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ClientConfigurationApiService> _logger;
    private const string BaseUrl = "api/client/configurations";

    public ClientConfigurationApiService(HttpClient httpClient, ILogger<ClientConfigurationApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<List<ClientConfigurationDto>> GetAllConfigurationsAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Loading client configurations failed with {StatusCode}", response.StatusCode);
            // Callers of the list call never get null, even on failure.
            return new List<ClientConfigurationDto>();
        }

        // A body of JSON null deserialises to null, and the fallback turns that into an empty list
        // as well.
        return await response.Content.ReadFromJsonAsync<List<ClientConfigurationDto>>() ?? new List<ClientConfigurationDto>();
    }

    /// <inheritdoc/>
    public Task<ClientConfigurationDto?> GetConfigurationByIdAsync(Guid id) => ReadAsync(_httpClient.GetAsync($"{BaseUrl}/{id}"), "Loading client configuration {Id}", id);

    /// <inheritdoc/>
    public Task<ClientConfigurationDto?> GetConfigurationByLicenseAsync(Guid licenseId) => ReadAsync(_httpClient.GetAsync($"{BaseUrl}/license/{licenseId}"), "Loading the client configuration of licence {Id}", licenseId);

    /// <inheritdoc/>
    public Task<ClientConfigurationDto?> CreateConfigurationAsync(ClientConfigurationDto dto) => ReadAsync(_httpClient.PostAsJsonAsync(BaseUrl, dto), "Creating client configuration {Id}", Guid.Empty);

    /// <inheritdoc/>
    public Task<ClientConfigurationDto?> UpdateConfigurationAsync(Guid id, ClientConfigurationDto dto) => ReadAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{id}", dto), "Updating client configuration {Id}", id);

    /// <inheritdoc/>
    public async Task<bool> DeleteConfigurationAsync(Guid id)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting client configuration {Id} failed with {StatusCode}", id, response.StatusCode);
        }

        // Any non-success status, 404 included, gives false after the warning.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The request is already running when it arrives here. Because the HttpClient methods keep
    /// their exceptions in the returned task, awaiting it inside the try is where a transport
    /// failure surfaces and gets caught.
    /// </summary>
    private async Task<ClientConfigurationDto?> ReadAsync(Task<HttpResponseMessage> call, string action, Guid id)
    {
        try
        {
            var response = await call;
            if (!response.IsSuccessStatusCode)
            {
                // The action is itself a message template whose {Id} placeholder comes first. For
                // example, "Updating client configuration {Id}" becomes "Updating client
                // configuration {Id} failed with {StatusCode}", with id filling {Id} and the
                // status filling {StatusCode}.
                _logger.LogWarning(action + " failed with {StatusCode}", id, response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<ClientConfigurationDto>();
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException becomes null here. A failure while reading the JSON body
            // is not caught and reaches the caller.
            _logger.LogError(ex, action + " failed", id);
            return null;
        }
    }
}
