/*
 * Wraps the exposure-template endpoints under api/scheduler/exposure-templates. The list call and
 * every single-template call turn a failed status into null after logging it, while delete reports
 * success as a bool. Get, create and update start their request and hand the pending task to
 * ReadAsync, which maps 404 to null without logging. Only the single get also catches exceptions,
 * so a dialog that resolves referenced templates does not fail when the server is unreachable.
 * Every call forwards the caller's cancellation token.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API service for exposure templates on the "WebAPI" client.
/// </summary>
public class ExposureTemplateApiService : IExposureTemplateApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ExposureTemplateApiService> _logger;
    private const string BaseUrl = "api/scheduler/exposure-templates";

    public ExposureTemplateApiService(HttpClient httpClient, ILogger<ExposureTemplateApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<List<ExposureTemplateDto>?> GetTemplatesAsync(Guid? observatoryId = null, Guid? equipmentId = null, CancellationToken cancellationToken = default)
    {
        // Only the filters that are given go into the query. With both, the URL is
        // "?observatoryId=…&equipmentId=…"; with neither, it is the bare base URL, which asks for
        // every template.
        var query = new List<string>();
        if (observatoryId.HasValue)
        {
            query.Add($"observatoryId={observatoryId.Value}");
        }

        if (equipmentId.HasValue)
        {
            query.Add($"equipmentId={equipmentId.Value}");
        }

        var url = query.Count == 0 ? BaseUrl : $"{BaseUrl}?{string.Join("&", query)}";
        var response = await _httpClient.GetAsync(url, cancellationToken);
        // A failed list is logged and returned as null, not as an empty list, so callers can tell
        // "no templates" from "could not load".
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Loading exposure templates failed with {StatusCode}", response.StatusCode);
            return null;
        }

        return await response.Content.ReadFromJsonAsync<List<ExposureTemplateDto>>(cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<ExposureTemplateDto?> GetTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // A template that can't be fetched, for example with the server unreachable, reads as
        // missing, as a 404 does, so the dialogs that load referenced templates still finish.
        try
        {
            return await ReadAsync(_httpClient.GetAsync($"{BaseUrl}/{id}", cancellationToken), "get", cancellationToken);
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, is logged and read as a missing template.
            _logger.LogError(ex, "Loading exposure template {Id} failed", id);
            return null;
        }
    }

    /// <inheritdoc/>
    public Task<ExposureTemplateDto?> CreateTemplateAsync(CreateExposureTemplateDto dto, CancellationToken cancellationToken = default) =>
        ReadAsync(_httpClient.PostAsJsonAsync(BaseUrl, dto, cancellationToken), "create", cancellationToken);

    /// <inheritdoc/>
    public Task<ExposureTemplateDto?> UpdateTemplateAsync(Guid id, UpdateExposureTemplateDto dto, CancellationToken cancellationToken = default) =>
        ReadAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{id}", dto, cancellationToken), "update", cancellationToken);

    /// <inheritdoc/>
    public async Task<bool> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Failure is logged only as a warning and reported through the return value; nothing is
        // thrown for a failed status.
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}", cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Deleting exposure template {Id} failed with {StatusCode}", id, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Awaits a request the caller has already started. Both 404 and other failures give null, so a
    /// caller cannot tell a missing template from a failed call by the result alone.
    /// </summary>
    private async Task<ExposureTemplateDto?> ReadAsync(Task<HttpResponseMessage> call, string action, CancellationToken cancellationToken)
    {
        var response = await call;
        // 404 is treated as an ordinary "not found" and is not logged.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Exposure template {Action} failed with {StatusCode}", action, response.StatusCode);
            return null;
        }

        // A JSON body of null also gives null.
        return await response.Content.ReadFromJsonAsync<ExposureTemplateDto>(cancellationToken);
    }
}
