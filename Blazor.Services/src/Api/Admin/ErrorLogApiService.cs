/*
 * Admin client for listing, fetching, deleting and posting error log entries through the
 * api/ErrorLogs endpoint. Reads swallow failures into an empty list or null, deletes log and
 * rethrow, and posting a log never throws.
 */
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Admin.Interfaces;
using Shared.Model.DTO.Admin;
using System.Net.Http.Json;

namespace Blazor.Services.Api.Admin;

public class ErrorLogApiService : IErrorLogApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ErrorLogApiService> _logger;

    public ErrorLogApiService(HttpClient httpClient, ILogger<ErrorLogApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<List<ErrorLogDto>> GetLogsAsync(int count = 100)
    {
        try
        {
            // count goes straight into the query string; a null body also yields an empty list.
            return await _httpClient.GetFromJsonAsync<List<ErrorLogDto>>($"api/ErrorLogs?count={count}") ?? [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching error logs");
            return [];
        }
    }

    public async Task<ErrorLogDto?> GetLogAsync(int id)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<ErrorLogDto>($"api/ErrorLogs/{id}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching error log {Id}", id);
            return null;
        }
    }

    public async Task ClearLogsAsync()
    {
        try
        {
            // The response status is not inspected, so only exceptions from sending the request
            // reach the catch and are rethrown.
            await _httpClient.DeleteAsync("api/ErrorLogs");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing error logs");
            throw;
        }
    }

    public async Task DeleteLogAsync(int id)
    {
        try
        {
            await _httpClient.DeleteAsync($"api/ErrorLogs/{id}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting error log {Id}", id);
            throw;
        }
    }

    public async Task LogErrorAsync(ErrorLogDto log)
    {
        try
        {
            await _httpClient.PostAsJsonAsync("api/ErrorLogs", log);
        }
        catch (Exception ex)
        {
            // Not rethrown, so a failure while reporting an error cannot raise a further error in
            // the caller; it is only logged locally.
            _logger.LogError(ex, "Error logging error to server");
        }
    }
}
