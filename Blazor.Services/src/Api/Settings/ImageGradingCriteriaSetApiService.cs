using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// Implementation of the image grading criteria set API service
/// </summary>
public class ImageGradingCriteriaSetApiService : IImageGradingCriteriaSetApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ImageGradingCriteriaSetApiService> _logger;
    private readonly JsonSerializerOptions _jsonOptions;

    // Short-lived client-side cache so repeated callers share one GET instead of each
    // fetching the full list per render.
    private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Null means no cached list; it is filled only by a successful GetAllAsync and cleared by
    /// every successful write.
    /// </summary>
    private IReadOnlyList<ImageGradingCriteriaSetDto>? _cachedCriteriaSets;
    /// <summary>
    /// Only meaningful while the list above is set; InvalidateCache resets it to DateTime.MinValue
    /// so the freshness check fails.
    /// </summary>
    private DateTime _cacheExpiresAtUtc;

    /// <summary>
    /// Initializes a new instance of the ImageGradingCriteriaSetApiService class
    /// </summary>
    /// <param name="httpClient">The HTTP client for API requests</param>
    /// <param name="logger">Logger instance</param>
    public ImageGradingCriteriaSetApiService(HttpClient httpClient, ILogger<ImageGradingCriteriaSetApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Configure JSON serialization options
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<ImageGradingCriteriaSetDto>> GetAllAsync(bool forceRefresh = false)
    {
        try
        {
            // Serve the short-lived cached response when fresh to avoid a redundant
            // GET /api/imagegradingcriteriasets.
            if (!forceRefresh && _cachedCriteriaSets != null && DateTime.UtcNow < _cacheExpiresAtUtc)
            {
                // Returns the same list instance to every caller within the window, so callers
                // must not cast and modify it.
                return _cachedCriteriaSets;
            }

            // Make the API request
            var response = await _httpClient.GetAsync("api/imagegradingcriteriasets");
            response.EnsureSuccessStatusCode();

            // Deserialize the response
            var content = await response.Content.ReadAsStringAsync();
            // A JSON null body is cached as an empty list, so the next five minutes also return
            // empty without a request.
            var criteriaSetList = JsonSerializer.Deserialize<List<ImageGradingCriteriaSetDto>>(content, _jsonOptions)
                ?? new List<ImageGradingCriteriaSetDto>();
            _cachedCriteriaSets = criteriaSetList;
            // Example: fetched at 12:00:00 UTC, the list is served from cache until 12:05:00 UTC
            // unless forceRefresh is set or a write invalidates it.
            _cacheExpiresAtUtc = DateTime.UtcNow.Add(CacheDuration);
            return criteriaSetList;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving image grading criteria sets");
            // Rethrown unchanged after logging, unlike the equipment service, which wraps failures
            // in ApplicationException.
            throw;
        }
    }

    /// <inheritdoc/>
    public void InvalidateCache()
    {
        // The fields are not updated atomically, so concurrent access can race; setting the list
        // to null is enough to force a fetch.
        _cachedCriteriaSets = null;
        _cacheExpiresAtUtc = DateTime.MinValue;
    }

    /// <inheritdoc/>
    public async Task<ImageGradingCriteriaSetDto?> GetByIdAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Criteria set ID cannot be empty", nameof(id));
        }

        // Make the API request
        var response = await _httpClient.GetAsync($"api/imagegradingcriteriasets/{id}");
        
        // Handle not found response
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        // Not found returns null; other failures throw HttpRequestException unwrapped and
        // unlogged.
        response.EnsureSuccessStatusCode();

        // Deserialize the response
        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<ImageGradingCriteriaSetDto>(content, _jsonOptions);
    }

    /// <inheritdoc/>
    public async Task<ImageGradingCriteriaSetDto?> GetDefaultAsync()
    {
        // Make the API request
        var response = await _httpClient.GetAsync("api/imagegradingcriteriasets/default");
        
        // Handle not found response
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            // Not found means no default set exists.
            return null;
        }

        response.EnsureSuccessStatusCode();

        // Deserialize the response
        var content = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<ImageGradingCriteriaSetDto>(content, _jsonOptions);
    }

    /// <inheritdoc/>
    public async Task<ImageGradingCriteriaSetDto> CreateAsync(ImageGradingCriteriaSetDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // Convert to JSON
        var json = JsonSerializer.Serialize(dto, _jsonOptions);
        var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

        // Make the API request
        var response = await _httpClient.PostAsync("api/imagegradingcriteriasets", content);
        response.EnsureSuccessStatusCode();

        // Deserialize the response (will contain the created entity with server-assigned ID)
        var responseContent = await response.Content.ReadAsStringAsync();
        var result = JsonSerializer.Deserialize<ImageGradingCriteriaSetDto>(responseContent, _jsonOptions);

        if (result == null)
        {
            throw new InvalidOperationException("Failed to deserialize created criteria set");
        }

        // Cleared only after the create succeeds and parses, so a failed call leaves the cached
        // list as it was.
        InvalidateCache();
        return result;
    }

    /// <inheritdoc/>
    public async Task<ImageGradingCriteriaSetDto> UpdateAsync(ImageGradingCriteriaSetDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // Convert to JSON
        var json = JsonSerializer.Serialize(dto, _jsonOptions);
        var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

        // Make the API request
        var response = await _httpClient.PutAsync($"api/imagegradingcriteriasets/{dto.Id}", content);
        // Unlike the equipment update, an empty dto.Id is not checked, and 404 throws here instead
        // of returning null.
        response.EnsureSuccessStatusCode();

        // Deserialize the response
        var responseContent = await response.Content.ReadAsStringAsync();
        var result = JsonSerializer.Deserialize<ImageGradingCriteriaSetDto>(responseContent, _jsonOptions);

        if (result == null)
        {
            throw new InvalidOperationException("Failed to deserialize updated criteria set");
        }

        InvalidateCache();
        return result;
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Criteria set ID cannot be empty", nameof(id));
        }

        // Make the API request
        var response = await _httpClient.DeleteAsync($"api/imagegradingcriteriasets/{id}");
        
        // Handle not found response
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }

        response.EnsureSuccessStatusCode();
        // A 404 returns before this line, so the cache stays as it was when nothing was deleted.
        InvalidateCache();
        return true;
    }
}
