using Microsoft.Extensions.Logging;
using Blazor.Services.Api.AImage.Interfaces;
using Shared.Model.DTO.Nasa;
using System.Net.Http.Json;

namespace Blazor.Services.Api.AImage;

/// <summary>
/// Service for retrieving NASA APOD entries from the API
/// </summary>
public class NasaApodApiService : INasaApodApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<NasaApodApiService> _logger;

    public NasaApodApiService(HttpClient httpClient, ILogger<NasaApodApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Get the last three days' NASA APOD entries
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of APOD entries</returns>
    public async Task<List<ApodEntryDto>> GetLastThreeDaysApodAsync(CancellationToken cancellationToken = default)
    {
        // Every failure, including cancellation, is logged and turned into an empty list, so
        // callers cannot tell a failure from a day with no entries.
        try
        {
            var apodEntries = await _httpClient.GetFromJsonAsync<List<ApodEntryDto>>("api/nasa/apod/last-three-days", cancellationToken);
            return apodEntries ?? [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching last three days APOD entries from API");
            return [];
        }
    }

    /// <summary>
    /// Get NASA APOD entry for a specific date
    /// </summary>
    /// <param name="date">The date to get APOD for</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The APOD entry for the specified date if available, null otherwise</returns>
    public async Task<ApodEntryDto?> GetApodForDateAsync(DateTime date, CancellationToken cancellationToken = default)
    {
        try
        {
            // The date goes into the path as yyyy-MM-dd, for example 2024-03-07; the time part is
            // dropped.
            var apodEntry = await _httpClient.GetFromJsonAsync<ApodEntryDto>($"api/nasa/apod/{date:yyyy-MM-dd}", cancellationToken);
            return apodEntry;
        }
        catch (Exception ex)
        {
            // Returns null for both "not available" and any failure, including cancellation.
            _logger.LogError(ex, "Error fetching APOD entry for date {Date} from API", date);
            return null;
        }
    }
}
