/*
 * Handles the user's key and value pairs: list all, read one by key, add, delete by id and update
 * by key. Keys are put into the route path after Uri.EscapeDataString. Reading by key answers null
 * for any failed status, logging only statuses other than 404. Add and update log failures and
 * then throw, and delete returns a bool.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// API service for the user's stored key and value pairs on the "WebAPI" client.
/// </summary>
public class UserKeyStorageApiService : IUserKeyStorageApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<UserKeyStorageApiService> _logger;
    private const string BaseUrl = "api/userkeystorage";

    public UserKeyStorageApiService(HttpClient httpClient, ILogger<UserKeyStorageApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<List<UserKeyStorageDTO>> GetAllAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        response.EnsureSuccessStatusCode();
        // A JSON null body becomes an empty list.
        return await response.Content.ReadFromJsonAsync<List<UserKeyStorageDTO>>() ?? new List<UserKeyStorageDTO>();
    }

    /// <inheritdoc/>
    public async Task<UserKeyStorageDTO?> GetByKeyAsync(string key)
    {
        // The key is escaped as one path segment; for example, the key "a b/c" is requested as
        // key/a%20b%2Fc.
        var response = await _httpClient.GetAsync($"{BaseUrl}/key/{Uri.EscapeDataString(key)}");
        if (!response.IsSuccessStatusCode)
        {
            // A failed read (signed out, server error) counts as no entry, as the other settings
            // services of this folder answer a failed call with their fallback.
            if (response.StatusCode != HttpStatusCode.NotFound)
            {
                // A 404 is the ordinary answer for an absent key, so only other statuses are
                // logged.
                _logger.LogWarning("Reading key {Key} failed with {StatusCode}", key, response.StatusCode);
            }

            return null;
        }

        // A 200 with a JSON null body also returns null, the same as a missing key.
        return await response.Content.ReadFromJsonAsync<UserKeyStorageDTO?>();
    }

    /// <inheritdoc/>
    public async Task<UserKeyStorageDTO> AddAsync(UserKeyStorageDTO keyStorage)
    {
        ArgumentNullException.ThrowIfNull(keyStorage);
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, keyStorage);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Storing key {Key} failed with {StatusCode}", keyStorage.Key, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<UserKeyStorageDTO>()
            ?? throw new InvalidOperationException("Failed to store key");
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteAsync(Guid id)
    {
        // Deletion works by the entry's Guid id, not by its key, so callers need the id from an
        // earlier read.
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting stored key {Id} failed with {StatusCode}", id, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }

    /// <inheritdoc/>
    public async Task<UserKeyStorageDTO> UpdateByKeyAsync(string key, string value)
    {
        // The key is sent both escaped in the route and unescaped in the body DTO, on which only
        // Key and Value are set.
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/key/{Uri.EscapeDataString(key)}", new UserKeyStorageDTO { Key = key, Value = value });
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Updating stored key {Key} failed with {StatusCode}", key, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<UserKeyStorageDTO>()
            ?? throw new InvalidOperationException("Failed to update key");
    }
}
