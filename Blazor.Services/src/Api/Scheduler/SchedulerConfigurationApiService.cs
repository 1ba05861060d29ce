/*
 * Client for scheduler configurations and their collaboration target policies under
 * "api/scheduler/configurations". Responses are read with _readOptions, and request bodies are
 * written with _writeOptions. Single-item lookups return null on 404. Create and update calls go
 * through EnsureSuccessWithDetailsAsync so the server's error text ends up in the exception
 * message. Delete and set-default report the status as a bool instead of throwing. Only
 * HttpRequestException is caught and logged; other exceptions pass through unlogged.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

public class SchedulerConfigurationApiService : ISchedulerConfigurationApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SchedulerConfigurationApiService> _logger;
    /// <summary>
    /// Case-insensitive camelCase reading that also accepts enum values written as strings.
    /// </summary>
    private readonly JsonSerializerOptions _readOptions;
    /// <summary>
    /// Has no JsonStringEnumConverter, so enums in request bodies are written as numbers even
    /// though responses may carry them as strings.
    /// </summary>
    private readonly JsonSerializerOptions _writeOptions;

    public SchedulerConfigurationApiService(HttpClient httpClient, ILogger<SchedulerConfigurationApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _readOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() }
        };

        _writeOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }

    public async Task<List<SchedulerConfigurationDto>> GetConfigurationsAsync()
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException for a non-2xx status, which is logged
            // and rethrown; a JSON null body becomes an empty list.
            var configurations = await _httpClient.GetFromJsonAsync<List<SchedulerConfigurationDto>>(
                "api/scheduler/configurations", _readOptions);
            return configurations ?? new List<SchedulerConfigurationDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving scheduler configurations");
            throw;
        }
    }

    public async Task<SchedulerConfigurationDto?> GetConfigurationByIdAsync(Guid id)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<SchedulerConfigurationDto>(
                $"api/scheduler/configurations/{id}", _readOptions);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public async Task<SchedulerConfigurationDto?> GetDefaultConfigurationAsync()
    {
        try
        {
            // The same 404-to-null rule applies when no default configuration exists.
            return await _httpClient.GetFromJsonAsync<SchedulerConfigurationDto>(
                "api/scheduler/configurations/default", _readOptions);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public async Task<SchedulerConfigurationDto> CreateConfigurationAsync(SchedulerConfigurationDto configDto)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(
                "api/scheduler/configurations", configDto, _writeOptions);
            // Must run before reading the body, so an error payload is never deserialized as a
            // configuration.
            await EnsureSuccessWithDetailsAsync(response, "creating");
            // A 2xx response with a JSON null body throws InvalidOperationException, which the
            // HttpRequestException catch does not log.
            return await response.Content.ReadFromJsonAsync<SchedulerConfigurationDto>(_readOptions)
                   ?? throw new InvalidOperationException("Failed to create configuration");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating configuration");
            throw;
        }
    }

    public async Task<SchedulerConfigurationDto> UpdateConfigurationAsync(SchedulerConfigurationDto configDto)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync(
                $"api/scheduler/configurations/{configDto.Id}", configDto, _writeOptions);
            await EnsureSuccessWithDetailsAsync(response, "updating");
            return await response.Content.ReadFromJsonAsync<SchedulerConfigurationDto>(_readOptions)
                   ?? throw new InvalidOperationException("Failed to update configuration");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating configuration");
            throw;
        }
    }

    public async Task<SchedulerCollaborationTargetPolicyDto?> GetCollaborationTargetPolicyAsync(Guid id)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<SchedulerCollaborationTargetPolicyDto>(
                $"api/scheduler/configurations/{id}/collaboration-target-policy",
                _readOptions);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public async Task<SchedulerCollaborationTargetPolicyDto> UpdateCollaborationTargetPolicyAsync(
        Guid id,
        SchedulerCollaborationTargetPolicyDto policy)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync(
                $"api/scheduler/configurations/{id}/collaboration-target-policy",
                policy,
                _writeOptions);
            // The action text is inserted as is, giving messages like "Error updating
            // collaboration target policy scheduler configuration: ...".
            await EnsureSuccessWithDetailsAsync(response, "updating collaboration target policy");
            return await response.Content.ReadFromJsonAsync<SchedulerCollaborationTargetPolicyDto>(_readOptions)
                   ?? throw new InvalidOperationException("Failed to update collaboration target policy");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating scheduler collaboration target policy");
            throw;
        }
    }

    public async Task<bool> DeleteConfigurationAsync(Guid id)
    {
        try
        {
            // DeleteAsync does not throw on error statuses, so a 404 or 409 simply returns false.
            // Only transport failures reach the catch.
            var response = await _httpClient.DeleteAsync($"api/scheduler/configurations/{id}");
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting configuration");
            throw;
        }
    }

    public async Task<bool> SetDefaultConfigurationAsync(Guid id)
    {
        try
        {
            // Same bool contract as delete: any non-2xx status yields false, and the response body
            // is discarded.
            var response = await _httpClient.PostAsync($"api/scheduler/configurations/{id}/set-default", null);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error setting default configuration");
            throw;
        }
    }

    /// <summary>
    /// Example: a 400 with body "Name is required" while creating throws
    /// HttpRequestException("Error creating scheduler configuration: Name is required") carrying
    /// StatusCode 400.
    /// </summary>
    private static async Task EnsureSuccessWithDetailsAsync(HttpResponseMessage response, string action)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        var content = await response.Content.ReadAsStringAsync();
        // An empty or whitespace body adds nothing useful to the message, so it falls through to
        // the standard exception.
        if (!string.IsNullOrWhiteSpace(content))
        {
            throw new HttpRequestException(
                $"Error {action} scheduler configuration: {content}",
                null,
                response.StatusCode);
        }

        // The status is already known to be non-2xx, so this line always throws.
        response.EnsureSuccessStatusCode();
    }
}
