/*
 * Client for the scheduler preview, tonight-preview and run endpoints that reports failures as
 * data rather than exceptions. A non-2xx status or any caught exception is converted into a result
 * DTO with Success = false and an ErrorMessage, so callers check Success instead of catching. A
 * successful response is deserialized with the library's default web JSON settings. The result can
 * still be null if the body is JSON null.
 */
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using System.Net.Http.Json;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API service implementation for scheduler preview and execution operations
/// </summary>
public class SchedulerPreviewApiService : ISchedulerPreviewApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SchedulerPreviewApiService> _logger;

    public SchedulerPreviewApiService(HttpClient httpClient, ILogger<SchedulerPreviewApiService> logger)
    {
        // Neither argument is checked for null here; a null client only fails once a method runs.
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<SchedulerPreviewDto?> GeneratePreviewAsync(SchedulerPreviewRequestDto request)
    {
        try
        {
            _logger.LogInformation("Generating scheduler preview for date {Date}", request.PreviewDate);

            var response = await _httpClient.PostAsJsonAsync("api/scheduler/preview", request);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<SchedulerPreviewDto>();
            }

            _logger.LogWarning("Failed to generate preview: {StatusCode}", response.StatusCode);
            // The message uses the enum name of the status, for example a 500 gives "API returned
            // InternalServerError".
            return new SchedulerPreviewDto
            {
                Success = false,
                ErrorMessage = $"API returned {response.StatusCode}"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating scheduler preview");
            // This branch also covers deserialization errors raised while reading a 2xx body.
            return new SchedulerPreviewDto
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    public async Task<SchedulerRunResponseDto?> RunSchedulerAsync(SchedulerRunRequestDto request)
    {
        try
        {
            _logger.LogInformation("Running scheduler from {Start} to {End}", request.StartDate, request.EndDate);

            var response = await _httpClient.PostAsJsonAsync("api/scheduler/run", request);

            if (response.IsSuccessStatusCode)
            {
                // Same success path as the preview call, but deserialized into the run response
                // type.
                return await response.Content.ReadFromJsonAsync<SchedulerRunResponseDto>();
            }

            _logger.LogWarning("Failed to run scheduler: {StatusCode}", response.StatusCode);
            // Failure results use the same status-name message format as GeneratePreviewAsync.
            return new SchedulerRunResponseDto
            {
                Success = false,
                ErrorMessage = $"API returned {response.StatusCode}"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error running scheduler");
            return new SchedulerRunResponseDto
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Get tonight's preview using fresh dynamic execution
    /// </summary>
    public async Task<SchedulerPreviewDto?> GetTonightPreviewAsync(Guid observatoryId, Guid equipmentId, Guid configurationId)
    {
        try
        {
            _logger.LogInformation("Getting tonight's preview for observatory {ObsId}, equipment {EqId}", observatoryId, equipmentId);

            // Guids format as hyphenated hex, which needs no URL escaping in the query string.
            var url = $"api/scheduler/preview/tonight?observatoryId={observatoryId}&equipmentId={equipmentId}&configurationId={configurationId}";
            var response = await _httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<SchedulerPreviewDto>();
            }

            _logger.LogWarning("Failed to get tonight's preview: {StatusCode}", response.StatusCode);
            // Failure results follow the same format as the other two calls, so callers can handle
            // all three the same way.
            return new SchedulerPreviewDto
            {
                Success = false,
                ErrorMessage = $"API returned {response.StatusCode}"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting tonight's preview");
            return new SchedulerPreviewDto
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }
}
