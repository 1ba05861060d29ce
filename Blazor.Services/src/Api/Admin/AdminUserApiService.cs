/*
 * Wraps the admin user endpoints for the Blazor client: one GET returns the user summary list, and
 * five POSTs each send a request DTO as JSON and read back the matching response DTO. No state is
 * kept between calls beyond the injected HttpClient and logger, so the methods can be called in
 * any order. The POST methods share one shape: post, check the status, then parse the reply. The
 * catch blocks are the only place the logger is used.
 */
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Admin.Interfaces;
using Shared.Model.DTO.Admin;
using System.Net.Http.Json;

namespace Blazor.Services.Api.Admin;

/// <summary>
/// Blazor WASM service for calling admin user email and notification endpoints.
/// </summary>
public class AdminUserApiService : IAdminUserApiService
{
    /// <summary>
    /// Every request goes through this client; the paths are relative, so they resolve against the
    /// client's base address.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<AdminUserApiService> _logger;

    public AdminUserApiService(HttpClient httpClient, ILogger<AdminUserApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<List<AdminUserSummaryDto>> GetUsersAsync()
    {
        // Each method here logs and swallows every exception, returning an empty list or null, so
        // a null result means the call failed.
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<AdminUserSummaryDto>>("api/admin/users");
            // A JSON null body becomes an empty list, the same result a failure gives, so an empty
            // list does not prove there are no users.
            return result ?? [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load admin users.");
            return [];
        }
    }

    public async Task<SendAdminUserEmailResponseDto?> SendEmailAsync(SendAdminUserEmailRequestDto request)
    {
        try
        {
            // EnsureSuccessStatusCode turns any non-2xx reply into an exception, which the catch
            // turns into null.
            var response = await _httpClient.PostAsJsonAsync("api/admin/users/send-email", request);
            response.EnsureSuccessStatusCode();
            // Without explicit options this uses the web JSON defaults: camelCase names, read
            // case-insensitively. A 2xx reply whose body is JSON null also returns null here.
            return await response.Content.ReadFromJsonAsync<SendAdminUserEmailResponseDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send admin user email.");
            return null;
        }
    }

    public async Task<SendAdminUserNotificationResponseDto?> SendNotificationAsync(SendAdminUserNotificationRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/admin/users/send-notification", request);
            // Same post, check, parse sequence as sending email; only the path and DTO types
            // differ.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<SendAdminUserNotificationResponseDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send admin user notification.");
            return null;
        }
    }

    public async Task<SetAdminUserTrialEndDateResponseDto?> SetTrialEndDateAsync(SetAdminUserTrialEndDateRequestDto request)
    {
        try
        {
            // The new trial end date travels in the posted request DTO, not in the path or query
            // string.
            var response = await _httpClient.PostAsJsonAsync("api/admin/users/set-trial-end-date", request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<SetAdminUserTrialEndDateResponseDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to set admin user trial end date.");
            return null;
        }
    }

    public async Task<ApplyAdminUserCourtesyPeriodResponseDto?> ApplyCourtesyPeriodAsync(ApplyAdminUserCourtesyPeriodRequestDto request)
    {
        try
        {
            // A non-success reply, a dropped connection or a body that does not parse all end in
            // the catch below and return null.
            var response = await _httpClient.PostAsJsonAsync("api/admin/users/apply-courtesy-period", request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<ApplyAdminUserCourtesyPeriodResponseDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to apply admin user courtesy period.");
            return null;
        }
    }

    public async Task<RecalculateAdminUserGoalProgressResponseDto?> RecalculateGoalProgressAsync(RecalculateAdminUserGoalProgressRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/admin/users/recalculate-goal-progress", request);
            response.EnsureSuccessStatusCode();
            // A null result cannot be told apart from a failed request; callers should treat null
            // as failure.
            return await response.Content.ReadFromJsonAsync<RecalculateAdminUserGoalProgressResponseDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to recalculate goal progress for admin-selected users.");
            return null;
        }
    }
}
