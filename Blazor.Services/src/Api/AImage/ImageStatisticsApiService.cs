using Microsoft.Extensions.Logging;
using Blazor.Services.Api.AImage.Interfaces;
using Shared.Model.DTO.AImage;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Blazor.Services.Api.AImage;

/// <summary>
/// Service for accessing temporal statistics about user's AstroImages
/// </summary>
public class ImageStatisticsApiService : IImageStatisticsApiService
{
    private readonly HttpClient _httpClient;
    private readonly JsonSerializerOptions _jsonOptions;
    private readonly ILogger<ImageStatisticsApiService> _logger;

    public ImageStatisticsApiService(HttpClient httpClient, ILogger<ImageStatisticsApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Options are case-insensitive and read enums written as strings; the default reader would
        // reject string enum values and miss properties whose casing differs from the DTO.
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Gets comprehensive temporal statistics for the current user's astronomical images
    /// </summary>
    /// <returns>Enhanced statistics DTO with year, month, and week breakdowns</returns>
    public async Task<ImageStatisticsDto> GetImageStatisticsAsync()
    {
        // A non-success status throws HttpRequestException to the caller; unlike the admin
        // services, nothing here catches or logs.
        var response = await _httpClient.GetAsync("api/ImageStatistics");
        response.EnsureSuccessStatusCode();

        // A JSON null body yields an empty DTO instead of null, so callers never see null.
        return await response.Content.ReadFromJsonAsync<ImageStatisticsDto>(_jsonOptions) ?? new ImageStatisticsDto();
    }
    /// <summary>
    /// Gets exposure time summary by filter for a specific target (hours)
    /// </summary>
    /// <param name="targetId">The target ID</param>
    /// <returns>Dictionary with filter name as key and total exposure hours as value</returns>
    public async Task<Dictionary<string, double>> GetExposureSummaryByFilterAsync(Guid targetId)
    {
        var response = await _httpClient.GetAsync($"api/ImageStatistics/exposure-summary/{targetId}");
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<FilterExposureSummaryDto>(_jsonOptions);
        // A null body or a null dictionary both come back as an empty dictionary, never null.
        return result?.FilterExposures ?? new Dictionary<string, double>();
    }

    /// <summary>
    /// Gets mean value summary by filter for a specific target
    /// </summary>
    /// <param name="targetId">The target ID</param>
    /// <returns>Dictionary with filter name as key and mean value as value</returns>
    public async Task<Dictionary<string, double>> GetMeanValuesByFilterAsync(Guid targetId)
    {
        var response = await _httpClient.GetAsync($"api/ImageStatistics/mean-values/{targetId}");
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<FilterValueSummaryDto>(_jsonOptions);
        // Mean and median share one DTO shape, so both read FilterValues; a missing body yields an
        // empty dictionary.
        return result?.FilterValues ?? new Dictionary<string, double>();
    }

    /// <summary>
    /// Gets median value summary by filter for a specific target
    /// </summary>
    /// <param name="targetId">The target ID</param>
    /// <returns>Dictionary with filter name as key and median value as value</returns>
    public async Task<Dictionary<string, double>> GetMedianValuesByFilterAsync(Guid targetId)
    {
        var response = await _httpClient.GetAsync($"api/ImageStatistics/median-values/{targetId}");
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<FilterValueSummaryDto>(_jsonOptions);
        // Same fallback as the mean values: empty dictionary, never null.
        return result?.FilterValues ?? new Dictionary<string, double>();
    }

    /// <summary>
    /// Gets total exposure time across all filters for a specific target (hours)
    /// </summary>
    /// <param name="targetId">The target ID</param>
    /// <returns>Total exposure hours</returns>
    public async Task<double> GetTotalExposureTimeAsync(Guid targetId)
    {
        var response = await _httpClient.GetAsync($"api/ImageStatistics/total-exposure/{targetId}");
        response.EnsureSuccessStatusCode();
        // Reads a bare JSON number, so the default options only matter for parsing; a literal JSON
        // null here would throw rather than return zero.
        return await response.Content.ReadFromJsonAsync<double>(_jsonOptions);
    }

    /// <summary>
    /// Gets all unique camera names from the user's images
    /// </summary>
    /// <returns>List of unique camera names</returns>
    public async Task<List<string>> GetUniqueCamerasAsync()
    {
        var response = await _httpClient.GetAsync("api/ImageStatistics/cameras");
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<UniqueValuesDto>(_jsonOptions);
        // Camera, telescope and observer lists all come back through UniqueValuesDto; null falls
        // back to an empty list.
        return result?.Values ?? new List<string>();
    }

    /// <summary>
    /// Gets all unique telescope names from the user's images
    /// </summary>
    /// <returns>List of unique telescope names</returns>
    public async Task<List<string>> GetUniqueTelescopesAsync()
    {
        var response = await _httpClient.GetAsync("api/ImageStatistics/telescopes");
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<UniqueValuesDto>(_jsonOptions);
        return result?.Values ?? new List<string>();
    }

    /// <summary>
    /// Gets all unique observer names from the user's images
    /// </summary>
    /// <returns>List of unique observer names</returns>
    public async Task<List<string>> GetUniqueObserversAsync()
    {
        var response = await _httpClient.GetAsync("api/ImageStatistics/observers");
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<UniqueValuesDto>(_jsonOptions);
        return result?.Values ?? new List<string>();
    }
}
