/*
 * Admin client for reading, updating and test-sending the email configuration over HTTP. Each
 * method turns failures into a return value instead of throwing: reads and updates yield null, and
 * a test yields a TestEmailResultDto with Success false.
 */
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Admin.Interfaces;
using Shared.Model.DTO.Admin;
using System.Net.Http.Json;

namespace Blazor.Services.Api.Admin;

/// <summary>
/// API service implementation for email configuration management
/// </summary>
public class EmailConfigurationApiService : IEmailConfigurationApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<EmailConfigurationApiService> _logger;

    public EmailConfigurationApiService(HttpClient httpClient, ILogger<EmailConfigurationApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<EmailConfigurationDto?> GetConfigurationAsync()
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status, so both a rejected request and a
            // transport error end up as a logged null.
            return await _httpClient.GetFromJsonAsync<EmailConfigurationDto>("api/admin/email");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get email configuration");
            return null;
        }
    }

    public async Task<EmailConfigurationDto?> UpdateConfigurationAsync(UpdateEmailConfigurationDto dto)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync("api/admin/email", dto);
            // Turns a non-2xx reply into an exception, so the catch returns null rather than
            // deserializing an error body.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<EmailConfigurationDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update email configuration");
            return null;
        }
    }

    public async Task<TestEmailResultDto?> TestConfigurationAsync(TestEmailDto dto)
    {
        try
        {
            // Test emails may take longer due to SMTP connection with timeouts
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            // The 60-second token bounds only the POST, and the status is not checked, so any JSON
            // body the server returns is read as the test result.
            var response = await _httpClient.PostAsJsonAsync("api/admin/email/test", dto, cts.Token);
            return await response.Content.ReadFromJsonAsync<TestEmailResultDto>();
        }
        catch (OperationCanceledException)
        {
            // Also covers HttpClient's own timeout, which surfaces as a TaskCanceledException;
            // this path returns a failed result without logging.
            return new TestEmailResultDto
            {
                Success = false,
                ErrorMessage = "Request timed out",
                TestedAt = DateTime.UtcNow
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to test email configuration");
            return new TestEmailResultDto
            {
                Success = false,
                ErrorMessage = ex.Message,
                TestedAt = DateTime.UtcNow
            };
        }
    }
}
