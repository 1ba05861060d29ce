/*
 * Exposes the scheduler target-panel REST endpoints under BaseUrl as typed async calls over one
 * injected HttpClient. Each method writes an information log, sends a single request and lets
 * EnsureSuccessStatusCode turn a non-2xx status into an HttpRequestException. The one exception to
 * this is a 404 from GetPanelByIdAsync, which becomes null. Any exception, cancellation included,
 * is logged as an error with the target or panel id and rethrown unchanged. Target-scoped routes
 * put the target id right after BaseUrl, while panel-scoped routes use "panels/{panelId}". The
 * methods share only the client and logger, so they can be called in any order.
 */
using System.Net.Http.Json;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// Service for interacting with the Scheduled Target Panel API endpoints
/// </summary>
public class ScheduledTargetPanelApiService : IScheduledTargetPanelApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ScheduledTargetPanelApiService> _logger;
    /// <summary>
    /// Relative path, so the injected HttpClient needs a BaseAddress for these request URIs to
    /// resolve.
    /// </summary>
    private const string BaseUrl = "api/scheduler/targets";

    /// <summary>
    /// Null arguments are rejected here with ArgumentNullException, so a misconfigured registration
    /// fails when the service is built rather than on its first request.
    /// </summary>
    public ScheduledTargetPanelApiService(HttpClient httpClient, ILogger<ScheduledTargetPanelApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns the panels of one target; for example, a target id produces a GET to
    /// "api/scheduler/targets/{guid}/panels".
    /// </summary>
    public async Task<List<ScheduledTargetPanelDto>> GetPanelsAsync(Guid targetId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Fetching panels for target {TargetId}", targetId);

            var response = await _httpClient.GetAsync($"{BaseUrl}/{targetId}/panels", cancellationToken);
            response.EnsureSuccessStatusCode();

            var panels = await response.Content.ReadFromJsonAsync<List<ScheduledTargetPanelDto>>(cancellationToken);
            // A JSON null body becomes an empty list, so callers never get null from this method,
            // only a list or an exception.
            return panels ?? new List<ScheduledTargetPanelDto>();
        }
        catch (Exception ex)
        {
            // The catch also receives OperationCanceledException when the token fires, so a
            // cancelled fetch is logged as an error before being rethrown.
            _logger.LogError(ex, "Error fetching panels for target {TargetId}", targetId);
            throw;
        }
    }

    public async Task<ScheduledTargetPanelDto?> GetPanelByIdAsync(Guid panelId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Fetching panel {PanelId}", panelId);

            var response = await _httpClient.GetAsync($"{BaseUrl}/panels/{panelId}", cancellationToken);
            // The 404 check must come before EnsureSuccessStatusCode, otherwise a missing panel
            // would throw instead of returning null; every other non-2xx status still throws.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();

            // Can still return null if the server answers 2xx with a JSON null body.
            return await response.Content.ReadFromJsonAsync<ScheduledTargetPanelDto>(cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching panel {PanelId}", panelId);
            throw;
        }
    }

    public async Task EnableCustomPanelGoalsAsync(Guid targetId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Enabling custom panel goals for target {TargetId}", targetId);

            // The POST sends no body because the action is carried entirely by the route segment.
            var response = await _httpClient.PostAsync($"{BaseUrl}/{targetId}/enable-custom-panel-goals", null, cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error enabling custom panel goals for target {TargetId}", targetId);
            throw;
        }
    }

    public async Task DisableCustomPanelGoalsAsync(Guid targetId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Disabling custom panel goals for target {TargetId}", targetId);

            // Mirrors EnableCustomPanelGoalsAsync and differs only in the route segment.
            var response = await _httpClient.PostAsync($"{BaseUrl}/{targetId}/disable-custom-panel-goals", null, cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disabling custom panel goals for target {TargetId}", targetId);
            throw;
        }
    }

    public async Task UpdatePanelGoalsAsync(Guid panelId, List<PanelImagingGoalDto> goals, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Updating goals for panel {PanelId}", panelId);

            // The list is serialized with the library's default web JSON settings, which produce
            // camelCase property names.
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/panels/{panelId}/goals", goals, cancellationToken: cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating goals for panel {PanelId}", panelId);
            throw;
        }
    }

    public async Task UpdatePanelCustomGoalsAsync(Guid panelId, List<PanelImagingGoalDto> customGoals, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null list fails at Count here, before any request is sent, and the failure goes
            // through the same log-and-rethrow path.
            _logger.LogInformation("Updating custom goals for panel {PanelId} with {Count} goals", panelId, customGoals.Count);

            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/panels/{panelId}/custom-goals", customGoals, cancellationToken: cancellationToken);

            // On a non-2xx response the body is read and logged with the status first, because the
            // exception thrown by EnsureSuccessStatusCode does not contain the server's error
            // text; the catch then logs a second error entry.
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Failed to update custom goals for panel {PanelId}. Status: {StatusCode}, Response: {Response}",
                    panelId, response.StatusCode, errorContent);
            }

            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating custom goals for panel {PanelId}", panelId);
            throw;
        }
    }

    /// <summary>
    /// Update completion times for base goals for a single panel
    /// </summary>
    public async Task UpdateBaseGoalCompletionAsync(Guid panelId, List<PanelImagingGoalDto> baseGoalUpdates, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Updating base goal completion times for panel {PanelId} with {Count} goals", panelId, baseGoalUpdates.Count);

            // Goes to the per-panel base-goal-completion route. Failure handling matches
            // UpdatePanelCustomGoalsAsync: the body is logged, then the call throws.
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/panels/{panelId}/base-goal-completion", baseGoalUpdates, cancellationToken: cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Failed to update base goal completion for panel {PanelId}. Status: {StatusCode}, Response: {Response}",
                    panelId, response.StatusCode, errorContent);
            }

            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating base goal completion for panel {PanelId}", panelId);
            throw;
        }
    }

    /// <summary>
    /// Bulk update base goal completion times for all panels of a target
    /// </summary>
    public async Task UpdateAllPanelsBaseGoalCompletionAsync(Guid targetId, Dictionary<Guid, List<PanelImagingGoalDto>> panelGoalUpdates, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null dictionary fails at Count here, before any request is sent.
            _logger.LogInformation("Bulk updating base goal completion for {PanelCount} panels of target {TargetId}", panelGoalUpdates.Count, targetId);

            // The dictionary becomes a JSON object whose property names are the panel Guid strings
            // and whose values are goal arrays, all sent in one request for the target.
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{targetId}/panels/base-goal-completion", panelGoalUpdates, cancellationToken: cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Failed to bulk update base goal completion for target {TargetId}. Status: {StatusCode}, Response: {Response}",
                    targetId, response.StatusCode, errorContent);
            }

            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error bulk updating base goal completion for target {TargetId}", targetId);
            throw;
        }
    }

    public async Task RegeneratePanelsAsync(Guid targetId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Regenerating panels for target {TargetId}", targetId);

            // Bodyless POST; this client reads no result, so callers must refetch with
            // GetPanelsAsync to see the regenerated panels.
            var response = await _httpClient.PostAsync($"{BaseUrl}/{targetId}/regenerate-panels", null, cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error regenerating panels for target {TargetId}", targetId);
            throw;
        }
    }

    public async Task UpdatePanelPropertiesAsync(Guid panelId, UpdatePanelPropertiesDto updateDto, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Updating properties for panel {PanelId}", panelId);

            // Unlike the goal-update methods, a failure here throws without logging the response
            // body.
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/panels/{panelId}/properties", updateDto, cancellationToken: cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating properties for panel {PanelId}", panelId);
            throw;
        }
    }

    public async Task UpdateAllPanelsPropertiesAsync(Guid targetId, Dictionary<Guid, UpdatePanelPropertiesDto> panelUpdates, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Bulk updating panel properties for target {TargetId} with {Count} panels", targetId, panelUpdates.Count);

            // Sends every panel's properties in one request as a JSON object keyed by panel Guid;
            // an empty dictionary still sends a request.
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{targetId}/panels/properties", panelUpdates, cancellationToken: cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error bulk updating panel properties for target {TargetId}", targetId);
            throw;
        }
    }

    public async Task BulkUpdatePanelsAsync(Guid targetId, BulkPanelUpdateDto bulkUpdate, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Bulk updating ALL panel data for target {TargetId} (properties + custom goals + base completion)", targetId);

            // Combines several per-kind updates into one request. Unlike the separate
            // base-completion and custom-goal methods, it does not read or log the response body
            // on failure.
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{targetId}/panels/bulk-update", bulkUpdate, cancellationToken: cancellationToken);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error bulk updating panels for target {TargetId}", targetId);
            throw;
        }
    }
}
