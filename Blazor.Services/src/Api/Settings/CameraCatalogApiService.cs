/*
 * Fetches the camera catalog with optional search text and manufacturer filters and builds the
 * query string itself, escaping each value. A failed status is logged and then thrown as
 * HttpRequestException. A successful call with a null body yields an empty list, so callers get
 * either a list or an exception.
 */
using System.Net.Http.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// API service for the camera catalogue on the "WebAPI" client.
/// </summary>
public class CameraCatalogApiService : ICameraCatalogApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CameraCatalogApiService> _logger;
    private const string BaseUrl = "api/camera-catalog";

    public CameraCatalogApiService(HttpClient httpClient, ILogger<CameraCatalogApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<CameraCatalogEntryDto>> GetCameraCatalogAsync(string? searchText = null, string? manufacturer = null)
    {
        // A null or blank filter is left out of the query, so the server applies no filter for it.
        var query = new List<string>();
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            query.Add($"searchText={Uri.EscapeDataString(searchText)}");
        }

        if (!string.IsNullOrWhiteSpace(manufacturer))
        {
            query.Add($"manufacturer={Uri.EscapeDataString(manufacturer)}");
        }

        // For example, searchText "mono cam" with no manufacturer gives
        // api/camera-catalog?searchText=mono%20cam; with neither filter, the bare base route is
        // requested.
        var url = query.Count == 0 ? BaseUrl : $"{BaseUrl}?{string.Join("&", query)}";
        var response = await _httpClient.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            // The status is logged here because EnsureSuccessStatusCode on the next step throws
            // and ends the method.
            _logger.LogError("Loading the camera catalog failed with {StatusCode}", response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        // A JSON null body becomes an empty list rather than null.
        return await response.Content.ReadFromJsonAsync<List<CameraCatalogEntryDto>>() ?? new List<CameraCatalogEntryDto>();
    }
}
