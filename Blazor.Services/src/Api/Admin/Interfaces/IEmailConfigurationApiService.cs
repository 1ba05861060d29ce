using Shared.Model.DTO.Admin;

namespace Blazor.Services.Api.Admin.Interfaces;

/// <summary>
/// API service interface for email configuration operations.
/// </summary>
public interface IEmailConfigurationApiService
{
    /// <summary>
    /// Admin contract for email configuration; null results mean the call failed.
    /// </summary>
    Task<EmailConfigurationDto?> GetConfigurationAsync();
    Task<EmailConfigurationDto?> UpdateConfigurationAsync(UpdateEmailConfigurationDto dto);
    /// <summary>
    /// Sends a test email with the given settings and returns the outcome.
    /// </summary>
    Task<TestEmailResultDto?> TestConfigurationAsync(TestEmailDto dto);
}
