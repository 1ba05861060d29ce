/*
 * Wraps the target-template endpoints under api/scheduler/target-templates. The list call logs a
 * failed status and returns null. Get, create and update start their request and pass the pending
 * task to ReadAsync, which maps 404 to null silently and other failures to null with an error log.
 * Delete reports success as a bool. Every call forwards the caller's cancellation token, which can
 * end a request with an exception, since nothing here catches exceptions.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API service for scheduler target templates on the "WebAPI" client.
/// </summary>
public class SchedulerTargetTemplateApiService : ISchedulerTargetTemplateApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SchedulerTargetTemplateApiService> _logger;
    private const string BaseUrl = "api/scheduler/target-templates";

    public SchedulerTargetTemplateApiService(HttpClient httpClient, ILogger<SchedulerTargetTemplateApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<List<SchedulerTargetTemplateDto>?> GetTemplatesAsync(Guid? equipmentId = null, CancellationToken cancellationToken = default)
    {
        // Without an equipment id the bare base URL asks for every template; with one, only that
        // equipment's.
        var url = equipmentId.HasValue ? $"{BaseUrl}?equipmentId={equipmentId.Value}" : BaseUrl;
        var response = await _httpClient.GetAsync(url, cancellationToken);
        // A failed list gives null, not an empty list, so callers can tell "none" from "could not
        // load".
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Loading scheduler target templates failed with {StatusCode}", response.StatusCode);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<List<SchedulerTargetTemplateDto>>(cancellationToken);
    }

    /// <inheritdoc/>
    public Task<SchedulerTargetTemplateDto?> GetTemplateByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        ReadAsync(_httpClient.GetAsync($"{BaseUrl}/{id}", cancellationToken), "get", cancellationToken);

    /// <inheritdoc/>
    public Task<SchedulerTargetTemplateDto?> CreateTemplateAsync(CreateSchedulerTargetTemplateDto dto, CancellationToken cancellationToken = default) =>
        ReadAsync(_httpClient.PostAsJsonAsync(BaseUrl, dto, cancellationToken), "create", cancellationToken);

    /// <inheritdoc/>
    public Task<SchedulerTargetTemplateDto?> UpdateTemplateAsync(UpdateSchedulerTargetTemplateDto dto, CancellationToken cancellationToken = default) =>
        ReadAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{dto.Id}", dto, cancellationToken), "update", cancellationToken);

    /// <inheritdoc/>
    public async Task<bool> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // A failed delete is logged as a warning and returned as false; no exception for a failed
        // status.
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}", cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting scheduler target template {Id} failed with {StatusCode}", id, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Awaits a request the caller has already started. 404 and other failures both give null, so
    /// the result alone does not say which happened.
    /// </summary>
    private async Task<SchedulerTargetTemplateDto?> ReadAsync(Task<HttpResponseMessage> call, string action, CancellationToken cancellationToken)
    {
        var response = await call;
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Scheduler target template {Action} failed with {StatusCode}", action, response.StatusCode);
            return null;
        }

        // A JSON body of null also gives null.
        return await response.Content.ReadFromJsonAsync<SchedulerTargetTemplateDto>(cancellationToken);
    }
}
