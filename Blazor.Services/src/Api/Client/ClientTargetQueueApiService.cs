/*
 * Client for one client licence's target queue and scheduler mode on the backend routes under
 * api/client/queue. Each method sends one HTTP request through the injected HttpClient and turns
 * the status and body into DTOs, null or a bool. The read methods turn 404 into an empty list or
 * null, and the next-item read also turns 204 into null; any other error status throws
 * HttpRequestException. Adding logs the failure and then throws. Remove, reorder, status, clear
 * and set-mode go through SucceedsAsync, which reports an error status as false instead of
 * throwing.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Client.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// API service for the target queue of a client licence on the "WebAPI" client.
/// </summary>
public class ClientTargetQueueApiService : IClientTargetQueueApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ClientTargetQueueApiService> _logger;
    /// <summary>
    /// A relative route, so the injected HttpClient needs a BaseAddress; without one, HttpClient
    /// throws when a request is sent.
    /// </summary>
    private const string BaseUrl = "api/client/queue";

    public ClientTargetQueueApiService(HttpClient httpClient, ILogger<ClientTargetQueueApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<List<ClientTargetQueueDto>> GetQueueAsync(Guid clientLicenseId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{clientLicenseId}");
        // A licence without a queue answers 404, which is returned as an empty list instead of an
        // error.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return new List<ClientTargetQueueDto>();
        }

        response.EnsureSuccessStatusCode();
        // A body that deserializes to null, such as the JSON literal null, also gives an empty
        // list.
        return await response.Content.ReadFromJsonAsync<List<ClientTargetQueueDto>>() ?? new List<ClientTargetQueueDto>();
    }

    /// <inheritdoc/>
    public async Task<ClientTargetQueueDto> AddToQueueAsync(AddToQueueDto dto)
    {
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, dto);
        if (!response.IsSuccessStatusCode)
        {
            // The ids and status are logged before EnsureSuccessStatusCode throws, because the
            // HttpRequestException the caller receives does not carry the target or licence.
            _logger.LogError("Adding target {TargetId} to the queue of {ClientLicenseId} failed with {StatusCode}", dto.ScheduledTargetId, dto.ClientLicenseId, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ClientTargetQueueDto>()
            ?? throw new InvalidOperationException("Failed to add the target to the queue");
    }

    /// <inheritdoc/>
    public Task<bool> RemoveFromQueueAsync(Guid queueItemId) => SucceedsAsync(_httpClient.DeleteAsync($"{BaseUrl}/item/{queueItemId}"), "remove queue item");

    /// <inheritdoc/>
    public Task<bool> ReorderQueueAsync(ReorderQueueDto dto) => SucceedsAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/reorder", dto), "reorder queue");

    /// <inheritdoc/>
    public Task<bool> UpdateQueueItemStatusAsync(Guid queueItemId, QueueItemStatus status) =>
        SucceedsAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/item/{queueItemId}/status", new { status = status.ToString() }), "update queue item status");

    /// <inheritdoc/>
    public async Task<ClientTargetQueueDto?> GetNextQueueItemAsync(Guid clientLicenseId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{clientLicenseId}/next");
        // Both 404 and 204 mean there is no next item. They are tested before the body is read,
        // because a 204 answer carries no JSON to read.
        if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.NoContent)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ClientTargetQueueDto?>();
    }

    /// <inheritdoc/>
    public Task<bool> ClearQueueAsync(Guid clientLicenseId) => SucceedsAsync(_httpClient.DeleteAsync($"{BaseUrl}/{clientLicenseId}"), "clear queue");

    /// <inheritdoc/>
    public async Task<SchedulerMode> GetSchedulerModeAsync(Guid clientLicenseId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{clientLicenseId}/scheduler-mode");
        response.EnsureSuccessStatusCode();
        var mode = await response.Content.ReadFromJsonAsync<UpdateSchedulerModeDto>();
        // If the body deserializes to null, the result is default(SchedulerMode), the enum's zero
        // value.
        return mode?.Mode ?? default;
    }

    /// <inheritdoc/>
    public Task<bool> SetSchedulerModeAsync(UpdateSchedulerModeDto dto) =>
        SucceedsAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{dto.ClientLicenseId}/scheduler-mode", dto), "set scheduler mode");

    /// <summary>
    /// The HTTP call has already started when the task is passed in. Only an error status is turned
    /// into false and logged as a warning; exceptions thrown by the call itself, such as network
    /// failures, still reach the caller.
    /// </summary>
    private async Task<bool> SucceedsAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Queue call '{Action}' failed with {StatusCode}", action, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }
}
