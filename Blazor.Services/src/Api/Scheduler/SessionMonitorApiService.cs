/*
 * Calls three GET endpoints under one route for the session monitor: the active sessions, the
 * status of one observatory and equipment pair, and the recent captured images, optionally
 * filtered by target. No method throws for a failed HTTP status. A non-success answer becomes
 * null, and otherwise the JSON body is deserialized. A null result can come from a failed call or
 * from a JSON null body.
 */
using System.Net;
using System.Net.Http.Json;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API service for watching running sessions and their latest frames on the "WebAPI" client.
/// </summary>
public class SessionMonitorApiService : ISessionMonitorApiService
{
    private readonly HttpClient _httpClient;
    private const string BaseUrl = "api/scheduler/session-monitor";

    public SessionMonitorApiService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <inheritdoc/>
    public async Task<List<SessionStatusDto>?> GetActiveSessionsAsync()
    {
        // The relative route is resolved against the injected client's base address.
        var response = await _httpClient.GetAsync($"{BaseUrl}/active");
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<List<SessionStatusDto>>();
    }

    /// <inheritdoc/>
    public async Task<SessionStatusDto?> GetSessionStatusAsync(Guid observatoryId, Guid equipmentId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/status?observatoryId={observatoryId}&equipmentId={equipmentId}");
        // A 404 and any other failure both give null, so a caller cannot tell a missing session
        // from a server error.
        if (response.StatusCode == HttpStatusCode.NotFound || !response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<SessionStatusDto>();
    }

    /// <inheritdoc/>
    public async Task<List<RecentCapturedImageDto>?> GetRecentImagesAsync(Guid? targetId = null, int count = 10)
    {
        // The target filter is left out when there is none, but count is always sent; with no
        // target and the default count the request is recent-images?count=10.
        var url = targetId.HasValue
            ? $"{BaseUrl}/recent-images?targetId={targetId.Value}&count={count}"
            : $"{BaseUrl}/recent-images?count={count}";
        var response = await _httpClient.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<List<RecentCapturedImageDto>>();
    }
}
