/*
 * Wraps the scheduled-session endpoints under api/scheduler/sessions, including batch create,
 * completion and three kinds of delete. Its three helpers set the error policy. ReadListAsync maps
 * 404 to an empty list and throws on other failures. ReadAsync maps 404 and other failures to
 * null. SucceedsAsync reports deletes as a bool. Dates in queries pass through Iso, and the
 * single-day route uses a plain yyyy-MM-dd path part. Nothing here takes a cancellation token.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API service for scheduled imaging sessions on the "WebAPI" client.
/// </summary>
public class ScheduledSessionApiService : IScheduledSessionApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ScheduledSessionApiService> _logger;
    private const string BaseUrl = "api/scheduler/sessions";

    public ScheduledSessionApiService(HttpClient httpClient, ILogger<ScheduledSessionApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The "o" round-trip format keeps fractional seconds and the Kind's offset ("Z" for UTC).
    /// Escaping turns ':' into %3A and '+' into %2B, so a positive offset is not decoded as a space
    /// by the server.
    /// </summary>
    private static string Iso(DateTime value) => Uri.EscapeDataString(value.ToString("o", CultureInfo.InvariantCulture));

    /// <inheritdoc/>
    public Task<List<ScheduledSessionDto>> GetSessionsAsync(DateTime startDate, DateTime endDate) =>
        ReadListAsync($"{BaseUrl}?startDate={Iso(startDate)}&endDate={Iso(endDate)}");

    /// <inheritdoc/>
    public Task<List<ScheduledSessionDto>> GetSessionsByDateAsync(DateTime date) =>
        ReadListAsync($"{BaseUrl}/date/{date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}");

    /// <inheritdoc/>
    public Task<List<ScheduledSessionDto>> GetSessionsByTargetAsync(Guid targetId) => ReadListAsync($"{BaseUrl}/target/{targetId}");

    /// <inheritdoc/>
    public Task<ScheduledSessionDto?> GetSessionByIdAsync(Guid id) => ReadAsync(_httpClient.GetAsync($"{BaseUrl}/{id}"), "get");

    /// <inheritdoc/>
    public Task<ScheduledSessionDto?> CreateSessionAsync(ScheduledSessionDto session) => ReadAsync(_httpClient.PostAsJsonAsync(BaseUrl, session), "create");

    /// <inheritdoc/>
    public async Task<List<ScheduledSessionDto>?> CreateSessionsAsync(List<ScheduledSessionDto> sessions)
    {
        // All sessions go in one request, so the server can accept or reject the whole batch
        // together.
        var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/batch", sessions);
        if (!response.IsSuccessStatusCode)
        {
            // A null list is logged as a count of 0; a failure gives null rather than a partial
            // list.
            _logger.LogError("Creating {Count} sessions failed with {StatusCode}", sessions?.Count ?? 0, response.StatusCode);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<List<ScheduledSessionDto>>();
    }

    /// <inheritdoc/>
    public Task<ScheduledSessionDto?> UpdateSessionAsync(ScheduledSessionDto sessionDto) =>
        ReadAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{sessionDto.Id}", sessionDto), "update");

    /// <inheritdoc/>
    public Task<bool> DeleteSessionAsync(Guid id) => SucceedsAsync(_httpClient.DeleteAsync($"{BaseUrl}/{id}"), "delete");

    /// <inheritdoc/>
    public Task<bool> DeleteSessionsByTargetAsync(Guid targetId) => SucceedsAsync(_httpClient.DeleteAsync($"{BaseUrl}/target/{targetId}"), "delete by target");

    /// <inheritdoc/>
    public Task<bool> DeleteSessionsByDateRangeAsync(DateTime startDate, DateTime endDate, Guid observatoryId, Guid equipmentId) =>
        SucceedsAsync(_httpClient.DeleteAsync($"{BaseUrl}/range?startDate={Iso(startDate)}&endDate={Iso(endDate)}&observatoryId={observatoryId}&equipmentId={equipmentId}"), "delete by date range");

    /// <inheritdoc/>
    public Task<ScheduledSessionDto?> CompleteSessionAsync(Guid id, double actualDurationMinutes) =>
        ReadAsync(_httpClient.PostAsJsonAsync($"{BaseUrl}/{id}/complete", new { actualDurationMinutes }), "complete");

    /// <summary>
    /// Used by the date-range, single-day and by-target listings.
    /// </summary>
    private async Task<List<ScheduledSessionDto>> ReadListAsync(string url)
    {
        var response = await _httpClient.GetAsync(url);
        // 404 reads as "no sessions" and gives an empty list.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return new List<ScheduledSessionDto>();
        }

        // Other failures throw HttpRequestException; a JSON body of null gives an empty list, so
        // the result itself is never null.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<ScheduledSessionDto>>() ?? new List<ScheduledSessionDto>();
    }

    /// <summary>
    /// Both 404 and other failures give null, and only the latter is logged, so callers cannot tell
    /// a missing session from a failed call by the result.
    /// </summary>
    private async Task<ScheduledSessionDto?> ReadAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Scheduled session {Action} failed with {StatusCode}", action, response.StatusCode);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<ScheduledSessionDto>();
    }

    /// <summary>
    /// Shared by the three deletes. Failures are logged as warnings and returned as false, and
    /// nothing is thrown for a failed status.
    /// </summary>
    private async Task<bool> SucceedsAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Scheduled session {Action} failed with {StatusCode}", action, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }
}
