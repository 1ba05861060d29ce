/*
 * Manages runtime stop safety policies: list, fetch by id or the default, create, update and
 * delete. The id and default lookups share GetOrNullAsync, which maps 404 and 204 to null and
 * throws for other failures. Update answers a 404 with null before any logging, while other
 * failures are logged and then thrown. Create throws on a null body. Delete reports its outcome as
 * a bool.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// API service for runtime stop safety policies on the "WebAPI" client.
/// </summary>
public class RuntimeStopSafetyPolicyApiService : IRuntimeStopSafetyPolicyApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<RuntimeStopSafetyPolicyApiService> _logger;
    private const string BaseUrl = "api/runtime-stop-safety-policies";

    public RuntimeStopSafetyPolicyApiService(HttpClient httpClient, ILogger<RuntimeStopSafetyPolicyApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<RuntimeStopSafetyPolicyDto>> GetAllAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        response.EnsureSuccessStatusCode();
        // A JSON null body becomes an empty sequence.
        return await response.Content.ReadFromJsonAsync<IEnumerable<RuntimeStopSafetyPolicyDto>>() ?? Enumerable.Empty<RuntimeStopSafetyPolicyDto>();
    }

    /// <inheritdoc/>
    public Task<RuntimeStopSafetyPolicyDto?> GetByIdAsync(Guid id) => GetOrNullAsync($"{BaseUrl}/{id}");

    /// <inheritdoc/>
    public Task<RuntimeStopSafetyPolicyDto?> GetDefaultAsync() => GetOrNullAsync($"{BaseUrl}/default");

    /// <inheritdoc/>
    public async Task<RuntimeStopSafetyPolicyDto> CreateAsync(RuntimeStopSafetyPolicyDto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, dto);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Creating runtime stop safety policy failed with {StatusCode}", response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<RuntimeStopSafetyPolicyDto>()
            ?? throw new InvalidOperationException("Failed to create runtime stop safety policy");
    }

    /// <inheritdoc/>
    public async Task<RuntimeStopSafetyPolicyDto?> UpdateAsync(RuntimeStopSafetyPolicyDto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{dto.Id}", dto);
        // A missing policy is an expected result here and returns null with no log entry; only
        // other failures reach the logging and throwing below.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Updating runtime stop safety policy {PolicyId} failed with {StatusCode}", dto.Id, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        // A success with a JSON null body also returns null, which callers cannot tell apart from
        // a missing policy.
        return await response.Content.ReadFromJsonAsync<RuntimeStopSafetyPolicyDto?>();
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteAsync(Guid id)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting runtime stop safety policy {PolicyId} failed with {StatusCode}", id, response.StatusCode);
        }

        // Any failed status gives false and is only logged as a warning; no exception is thrown
        // for a status.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// 404 or 204 means no policy and gives null. Any other failed status throws
    /// HttpRequestException, and a 200 with a JSON null body also gives null.
    /// </summary>
    private async Task<RuntimeStopSafetyPolicyDto?> GetOrNullAsync(string url)
    {
        var response = await _httpClient.GetAsync(url);
        if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.NoContent)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<RuntimeStopSafetyPolicyDto?>();
    }
}
