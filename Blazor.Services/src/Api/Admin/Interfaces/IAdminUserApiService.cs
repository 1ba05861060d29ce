/*
 * Declares admin operations on users: listing user summaries, sending an email or a notification,
 * setting a trial end date, applying a courtesy period, and recalculating goal progress. Every
 * member returns a nullable result, so callers must handle null.
 */
using Shared.Model.DTO.Admin;

namespace Blazor.Services.Api.Admin.Interfaces;

/// <summary>
/// API client for the admin user-management endpoints.
/// </summary>
public interface IAdminUserApiService
{
    Task<List<AdminUserSummaryDto>?> GetUsersAsync();
    Task<SendAdminUserEmailResponseDto?> SendEmailAsync(SendAdminUserEmailRequestDto request);
    Task<SendAdminUserNotificationResponseDto?> SendNotificationAsync(SendAdminUserNotificationRequestDto request);
    Task<SetAdminUserTrialEndDateResponseDto?> SetTrialEndDateAsync(SetAdminUserTrialEndDateRequestDto request);
    Task<ApplyAdminUserCourtesyPeriodResponseDto?> ApplyCourtesyPeriodAsync(ApplyAdminUserCourtesyPeriodRequestDto request);
    Task<RecalculateAdminUserGoalProgressResponseDto?> RecalculateGoalProgressAsync(RecalculateAdminUserGoalProgressRequestDto request);
}
