using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Shared.Model.DTO.Settings;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// Thin HTTP client for the admin-managed global layout defaults. Every method swallows errors
/// (logging them) rather than throwing and returns a fallback value instead.
/// </summary>
public class GlobalPageDefaultViewApiService : IGlobalPageDefaultViewApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<GlobalPageDefaultViewApiService> _logger;
    /// <summary>
    /// Page and device segments are appended to this path, each escaped so slashes or spaces in
    /// them stay within one segment.
    /// </summary>
    private const string BaseUrl = "api/layout-defaults/global";

    public GlobalPageDefaultViewApiService(
        HttpClient httpClient,
        ILogger<GlobalPageDefaultViewApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>Returns the row, or <c>null</c> when none exists (404) or the call fails.</summary>
    public async Task<GlobalPageDefaultViewDto?> GetAsync(string pageId, string deviceType)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException with StatusCode set on a non-success
            // response, which lets the first catch pick out 404.
            return await _httpClient.GetFromJsonAsync<GlobalPageDefaultViewDto>(
                $"{BaseUrl}/{Uri.EscapeDataString(pageId)}/{Uri.EscapeDataString(deviceType)}");
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.NotFound)
        {
            // 404 means no default has been set, a normal case, so it is not logged.
            return null;
        }
        catch (Exception reEx)
        {
            _logger.LogError(reEx, "Error loading global page default view for {PageId}/{DeviceType}", pageId, deviceType);
            // Any other failure is logged and also reported as null, so callers cannot tell a
            // failure from a missing row.
            return null;
        }
    }

    /// <summary>PUTs the dto; returns the row read from the response body, or <c>null</c> on a
    /// failed/unauthorized call.</summary>
    public async Task<GlobalPageDefaultViewDto?> SetAsync(GlobalPageDefaultViewDto dto)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync(BaseUrl, dto);
            if (!response.IsSuccessStatusCode)
            {
                // Non-success statuses return null without logging; only exceptions are logged.
                return null;
            }
            return await response.Content.ReadFromJsonAsync<GlobalPageDefaultViewDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving global page default view for {PageId}/{DeviceType}", dto.PageId, dto.DeviceType);
            return null;
        }
    }

    /// <summary>Returns whether the delete call succeeded (<c>false</c> on a failed/unauthorized call).</summary>
    public async Task<bool> DeleteAsync(string pageId, string deviceType)
    {
        try
        {
            var response = await _httpClient.DeleteAsync(
                $"{BaseUrl}/{Uri.EscapeDataString(pageId)}/{Uri.EscapeDataString(deviceType)}");
            // A non-success status, including not found, returns false without logging.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting global page default view for {PageId}/{DeviceType}", pageId, deviceType);
            return false;
        }
    }
}
