/*
 * Wraps the backend's bug-report endpoints over an injected HttpClient, whose base address the
 * relative paths are resolved against. It can submit a report, list reports and resolve one report
 * by id. Each method logs any exception and rethrows it unchanged, so callers still see the
 * original exception type.
 */
using System.Net.Http.Json;
using Blazor.Services.Api.AUser.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.AUser;

public class BugReportApiService : IBugReportApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<BugReportApiService> _logger;

    public BugReportApiService(HttpClient httpClient, ILogger<BugReportApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<BugReportDto> SubmitBugReportAsync(CreateBugReportDto request)
    {
        try
        {
            // The request body is serialized with HttpClient's default JSON settings.
            var response = await _httpClient.PostAsJsonAsync("api/bug-reports", request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<BugReportDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error submitting bug report");
            throw;
        }
    }

    /// <summary>
    /// The count is sent as a query value, so the default call requests
    /// "api/bug-reports?count=500".
    /// </summary>
    public async Task<List<BugReportDto>> GetBugReportsAsync(int count = 500)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/bug-reports?count={count}");
            response.EnsureSuccessStatusCode();
            // A body that is JSON null becomes an empty list, so a successful call yields a list.
            return await response.Content.ReadFromJsonAsync<List<BugReportDto>>() ?? new List<BugReportDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading bug reports");
            throw;
        }
    }

    public async Task<ResolveBugReportResultDto> ResolveBugReportAsync(Guid reportId, ResolveBugReportRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync($"api/bug-reports/{reportId}/resolve", request);
            // This method does not use EnsureSuccessStatusCode. A failing status raises
            // ApplicationException carrying the server's response text, so the message can come
            // from the backend.
            if (!response.IsSuccessStatusCode)
            {
                var errorMessage = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrWhiteSpace(errorMessage))
                    errorMessage = $"Resolving the bug report failed with status code {(int)response.StatusCode}.";
                throw new ApplicationException(errorMessage);
            }
            return await response.Content.ReadFromJsonAsync<ResolveBugReportResultDto>();
        }
        catch (Exception ex)
        {
            // The report id is included in the log, and the ApplicationException or transport
            // error is rethrown as is.
            _logger.LogError(ex, "Error resolving bug report {ReportId}", reportId);
            throw;
        }
    }
}
