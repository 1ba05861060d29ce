/*
 * Wraps the scheduler's scheduled-target HTTP endpoints for the Blazor side, turning JSON
 * responses into DTOs and logging and rethrowing transport errors. Two static caches keep image
 * payloads across all instances in the process: AstroBin images keyed by image id, and HiPS
 * preview images keyed by target id. Responses that return targets go through
 * HydrateAndCacheTargetImages, which stores any image data the server sent and fills it back in
 * when a later response omits it. Both caches are trimmed by CleanupCache just before new entries
 * are written.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Concurrent;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Targets;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API client for scheduled target operations
/// </summary>
public class ScheduledTargetApiService : IScheduledTargetApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ScheduledTargetApiService> _logger;
    private readonly JsonSerializerOptions _jsonOptions;
    /// <summary>
    /// Size caps used by CleanupCache; they are checked only when a cleanup runs, so inserts made
    /// after a cleanup can take a cache past its cap until the next one.
    /// </summary>
    private const int AstroBinImageCacheMaxEntries = 2000;
    private const int HipsImageCacheMaxEntries = 5000;
    /// <summary>
    /// Static, so it is shared by every instance in the process; ConcurrentDictionary lets
    /// concurrent calls read and write it without extra locking.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (string ImageData, string ContentType, DateTimeOffset ExpiresAtUtc)> _astroBinImageCache = new();
    /// <summary>
    /// Keyed by scheduled target id; it holds the last non-empty HiPS image seen for each target
    /// until its expiry.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, (string Base64, string ContentType, DateTimeOffset ExpiresAtUtc)> _hipsImageCache = new();
    /// <summary>
    /// Each entry's expiry is its write time plus this TTL, so ordering entries by expiry also
    /// orders them by when they were last written.
    /// </summary>
    private static readonly TimeSpan AstroBinImageCacheTtl = TimeSpan.FromDays(7);
    private static readonly TimeSpan HipsImageCacheTtl = TimeSpan.FromDays(30);

    /// <summary>
    /// Shape of the assign endpoint's JSON reply; only the id and URL are passed back to the
    /// caller.
    /// </summary>
    private class AssignAstroBinImageResponse
    {
        public string? Message { get; set; }
        public string? AstroBinImageId { get; set; }
        public string? AstroBinImageUrl { get; set; }
    }

    public ScheduledTargetApiService(HttpClient httpClient, ILogger<ScheduledTargetApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Case-insensitive reads, camelCase names and enums written as strings; the same options
        // are used for every serialize and deserialize call here.
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// A null JSON body becomes an empty list, and the result then goes through the image hydration
    /// step.
    /// </summary>
    public async Task<List<ScheduledTargetDto>> GetScheduledTargetsAsync(bool includeCapturedImagesSummary = false)
    {
        try
        {
            // The summary flag is added to the query only when true, so the server's default
            // applies otherwise.
            string queryString = "api/scheduler/targets";
            if (includeCapturedImagesSummary)
                queryString += "?includeCapturedImagesSummary=true";
            var response = await _httpClient.GetAsync(queryString);
            
            response.EnsureSuccessStatusCode();
            
            var targets = await response.Content.ReadFromJsonAsync<List<ScheduledTargetDto>>(_jsonOptions);
            var result = targets ?? new List<ScheduledTargetDto>();
            // Either stores each target's HiPS image or restores it from the cache, changing the
            // returned DTOs in place.
            HydrateAndCacheTargetImages(result);
            return result;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving scheduled targets");
            throw;
        }
    }

    /// <summary>
    /// Unlike GetScheduledTargetsAsync, this result is returned without going through the HiPS
    /// cache.
    /// </summary>
    public async Task<List<ScheduledTargetDto>> GetScheduledTargetsByObservatoryAsync(Guid observatoryId, bool includeCapturedImagesSummary = false)
    {
        try
        {
            string queryString = $"api/scheduler/targets/by-observatory/{observatoryId}";
            if (includeCapturedImagesSummary)
                queryString += "?includeCapturedImagesSummary=true";
            var response = await _httpClient.GetAsync(queryString);
            
            response.EnsureSuccessStatusCode();
            
            var targets = await response.Content.ReadFromJsonAsync<List<ScheduledTargetDto>>(_jsonOptions);
            return targets ?? new List<ScheduledTargetDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving scheduled targets by observatory {ObservatoryId}", observatoryId);
            throw;
        }
    }

    public async Task<List<ScheduledTargetDto>> GetScheduledTargetsByEquipmentAsync(Guid equipmentId)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/scheduler/targets/by-equipment/{equipmentId}");
            
            response.EnsureSuccessStatusCode();
            
            var targets = await response.Content.ReadFromJsonAsync<List<ScheduledTargetDto>>(_jsonOptions);
            return targets ?? new List<ScheduledTargetDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving scheduled targets by equipment {EquipmentId}", equipmentId);
            throw;
        }
    }

    /// <summary>
    /// Returns temporary-skip rows for one piece of equipment; a null body becomes an empty list.
    /// </summary>
    public async Task<List<ScheduledTargetTemporarySkipDto>> GetTemporarilySkippedTargetsByEquipmentAsync(Guid equipmentId, int take = 25)
    {
        try
        {
            // Keeps the requested count between 1 and 200, so take 0 sends 1 and take 500 sends
            // 200.
            var boundedTake = Math.Clamp(take, 1, 200);
            var response = await _httpClient.GetAsync($"api/scheduler/targets/temporary-skips?equipmentId={equipmentId}&take={boundedTake}");
            response.EnsureSuccessStatusCode();
            var rows = await response.Content.ReadFromJsonAsync<List<ScheduledTargetTemporarySkipDto>>(_jsonOptions);
            return rows ?? new List<ScheduledTargetTemporarySkipDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving temporary skips by equipment {EquipmentId}", equipmentId);
            throw;
        }
    }

    /// <summary>
    /// The status string is put into the URL path as given.
    /// </summary>
    public async Task<List<ScheduledTargetDto>> GetScheduledTargetsByStatusAsync(string status, bool includeCapturedImagesSummary = false)
    {
        try
        {
            string queryString = $"api/scheduler/targets/by-status/{status}";
            if (includeCapturedImagesSummary)
                queryString += "?includeCapturedImagesSummary=true";
            var response = await _httpClient.GetAsync(queryString);
            
            response.EnsureSuccessStatusCode();
            
            var targets = await response.Content.ReadFromJsonAsync<List<ScheduledTargetDto>>(_jsonOptions);
            return targets ?? new List<ScheduledTargetDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving scheduled targets by status {Status}", status);
            throw;
        }
    }

    /// <summary>
    /// Both ids go in the query string; the response goes straight to the caller without image
    /// hydration.
    /// </summary>
    public async Task<List<ScheduledTargetDto>> GetTargetsForSchedulingAsync(Guid observatoryId, Guid equipmentId)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/scheduler/targets/for-scheduling?observatoryId={observatoryId}&equipmentId={equipmentId}");
            
            response.EnsureSuccessStatusCode();
            
            var targets = await response.Content.ReadFromJsonAsync<List<ScheduledTargetDto>>(_jsonOptions);
            return targets ?? new List<ScheduledTargetDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving targets for scheduling");
            throw;
        }
    }

    /// <summary>
    /// Same query shape as GetTargetsForSchedulingAsync, but against the preview endpoint.
    /// </summary>
    public async Task<List<ScheduledTargetDto>> GetAllTargetsForPreviewAsync(Guid observatoryId, Guid equipmentId)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/scheduler/targets/for-preview?observatoryId={observatoryId}&equipmentId={equipmentId}");
            
            response.EnsureSuccessStatusCode();
            
            var targets = await response.Content.ReadFromJsonAsync<List<ScheduledTargetDto>>(_jsonOptions);
            return targets ?? new List<ScheduledTargetDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving all targets for preview");
            throw;
        }
    }

    /// <summary>
    /// A 404 gives null instead of an exception; every other non-success status throws through
    /// EnsureSuccessStatusCode.
    /// </summary>
    public async Task<ScheduledTargetDto?> GetScheduledTargetByIdAsync(Guid id)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/scheduler/targets/{id}");
            
            // Checked before EnsureSuccessStatusCode, which would otherwise turn the 404 into an
            // HttpRequestException.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            
            response.EnsureSuccessStatusCode();
            
            var target = await response.Content.ReadFromJsonAsync<ScheduledTargetDto>(_jsonOptions);
            // Wrapped in a one-item list so the shared hydration helper can update the cache or
            // fill in the image.
            if (target is not null)
                HydrateAndCacheTargetImages(new List<ScheduledTargetDto> { target });
            return target;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving scheduled target {TargetId}", id);
            throw;
        }
    }

    /// <summary>
    /// Serializes by hand so the exact request JSON can be logged at debug level before it is
    /// posted.
    /// </summary>
    public async Task<ScheduledTargetDto> CreateScheduledTargetAsync(CreateScheduledTargetDto createDto)
    {
        try
        {
            var json = JsonSerializer.Serialize(createDto, _jsonOptions);
            _logger.LogDebug("CreateScheduledTarget request: {Json}", json);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/scheduler/targets", content);
            
            // Reads the error body so the server's message goes into both the log and the
            // exception text.
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.LogError("CreateScheduledTarget failed with {StatusCode}: {Error}", response.StatusCode, errorContent);
                // This exception is caught by the catch below, so a failed create is logged twice
                // before it reaches the caller.
                throw new HttpRequestException($"Create failed: {response.StatusCode} - {errorContent}");
            }
            
            var target = await response.Content.ReadFromJsonAsync<ScheduledTargetDto>(_jsonOptions);
            if (target is not null)
                HydrateAndCacheTargetImages(new List<ScheduledTargetDto> { target });
            // A successful status with a null body is reported as InvalidOperationException, which
            // the catch does not handle.
            return target ?? throw new InvalidOperationException("Failed to create scheduled target");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating scheduled target");
            throw;
        }
    }

    /// <summary>
    /// Same flow as create, but a PUT to the target's own URL built from updateDto.Id.
    /// </summary>
    public async Task<ScheduledTargetDto> UpdateScheduledTargetAsync(UpdateScheduledTargetDto updateDto)
    {
        try
        {
            var json = JsonSerializer.Serialize(updateDto, _jsonOptions);
            _logger.LogDebug("UpdateScheduledTarget request: {Json}", json);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            
            // updateDto.Id is read here and again in the catch, so it is also used for error
            // logging.
            var response = await _httpClient.PutAsync($"api/scheduler/targets/{updateDto.Id}", content);
            
            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                _logger.LogError("UpdateScheduledTarget failed with {StatusCode}: {Error}", response.StatusCode, error);
                throw new HttpRequestException($"Update failed: {response.StatusCode} - {error}");
            }
            
            var target = await response.Content.ReadFromJsonAsync<ScheduledTargetDto>(_jsonOptions);
            if (target is not null)
                HydrateAndCacheTargetImages(new List<ScheduledTargetDto> { target });
            return target ?? throw new InvalidOperationException("Failed to update scheduled target");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating scheduled target {TargetId}", updateDto.Id);
            throw;
        }
    }

    /// <summary>
    /// Posts with no body; the server returns the updated target, which is hydrated like the other
    /// single-target results.
    /// </summary>
    public async Task<ScheduledTargetDto> ClearTemporarySkipAsync(Guid id)
    {
        try
        {
            var response = await _httpClient.PostAsync($"api/scheduler/targets/{id}/clear-temporary-skip", null);
            
            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                _logger.LogError("ClearTemporarySkip failed for {TargetId} with {StatusCode}: {Error}", id, response.StatusCode, error);
                throw new HttpRequestException($"Clear temporary skip failed: {response.StatusCode} - {error}");
            }
            
            var target = await response.Content.ReadFromJsonAsync<ScheduledTargetDto>(_jsonOptions);
            if (target is not null)
                HydrateAndCacheTargetImages(new List<ScheduledTargetDto> { target });
            return target ?? throw new InvalidOperationException("Failed to clear temporary skip");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error clearing temporary skip for target {TargetId}", id);
            throw;
        }
    }

    /// <summary>
    /// Returns false for 404 and true for any other success; other failures are logged and
    /// rethrown.
    /// </summary>
    public async Task<bool> DeleteScheduledTargetAsync(Guid id)
    {
        // The HiPS cache entry is dropped before the request, so it is gone even when the delete
        // later fails.
        _hipsImageCache.TryRemove(id, out _);

        try
        {
            var response = await _httpClient.DeleteAsync($"api/scheduler/targets/{id}");

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting scheduled target {TargetId}", id);
            throw;
        }
    }

    /// <summary>
    /// The body is the bare JSON number, so 42.5 minutes is sent as 42.5 rather than inside an
    /// object.
    /// </summary>
    public async Task<ImagingGoalDto> UpdateImagingGoalProgressAsync(Guid goalId, double completedMinutes)
    {
        try
        {
            var json = JsonSerializer.Serialize(completedMinutes, _jsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _httpClient.PutAsync($"api/scheduler/targets/goals/{goalId}/progress", content);

            response.EnsureSuccessStatusCode();

            var goal = await response.Content.ReadFromJsonAsync<ImagingGoalDto>(_jsonOptions);
            return goal ?? throw new InvalidOperationException("Failed to update imaging goal progress");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating imaging goal {GoalId}", goalId);
            throw;
        }
    }

    /// <summary>
    /// Checks the in-memory cache first and calls the API only on a miss or expired entry; HTTP
    /// errors are logged and turned into null rather than thrown.
    /// </summary>
    public async Task<(string ImageData, string ContentType)?> GetAstroBinCachedImageAsync(string astroBinImageId)
    {
        if (string.IsNullOrEmpty(astroBinImageId))
            return null;

        // An expired entry is not removed here; it is overwritten on a successful fetch or dropped
        // by a later cleanup.
        if (_astroBinImageCache.TryGetValue(astroBinImageId, out var entry) && entry.ExpiresAtUtc > DateTimeOffset.UtcNow)
        {
            return (entry.ImageData, entry.ContentType);
        }

        try
        {
            var response = await _httpClient.GetAsync($"api/scheduler/targets/astrobin-image/{astroBinImageId}");
            
            // A 404 also drops any stale cached copy so it cannot be served again.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _astroBinImageCache.TryRemove(astroBinImageId, out _);
                return null;
            }
            
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadFromJsonAsync<AstroBinCachedImageResponse>(_jsonOptions);
            (string, string)? result = body is null ? null : (body.ImageDataBase64, body.ContentType);
            // Only a non-null body is cached; it is stored with a fresh 7-day expiry after
            // trimming the cache.
            if (result is not null)
            {
                CleanupAstroBinCacheIfNeeded();
                _astroBinImageCache[astroBinImageId] = (result.Value.Item1, result.Value.Item2, DateTimeOffset.UtcNow.Add(AstroBinImageCacheTtl));
            }
            return result;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving AstroBin cached image {ImageId}", astroBinImageId);
            // Unlike the other methods, transport failures are swallowed here and the caller gets
            // null, the same as not found.
            return null;
        }
    }

    /// <summary>
    /// Has no try/catch, so transport errors reach the caller without being logged; a non-success
    /// status gives (false, null, null).
    /// </summary>
    public async Task<(bool Success, string? AstroBinImageId, string? AstroBinImageUrl)> AssignAstroBinImageAsync(Guid scheduledTargetId, string astroBinImageId)
    {
        // The value passed as astroBinImageId is sent in the AstroBinImageUrl property of the
        // request body.
        var request = new { AstroBinImageUrl = astroBinImageId };
        var response = await _httpClient.PostAsJsonAsync($"api/scheduler/targets/{scheduledTargetId}/assign-astrobin-image", request);
        
        if (response.IsSuccessStatusCode)
        {
            var assignResponse = await response.Content.ReadFromJsonAsync<AssignAstroBinImageResponse>(_jsonOptions);
            // Drops the cached image for the id the server reports, so the next
            // GetAstroBinCachedImageAsync fetches it again.
            if (!string.IsNullOrWhiteSpace(assignResponse?.AstroBinImageId))
                _astroBinImageCache.TryRemove(assignResponse.AstroBinImageId, out _);
            return (true, assignResponse?.AstroBinImageId, assignResponse?.AstroBinImageUrl);
        }
        
        return (false, null, null);
    }

    /// <summary>
    /// Returns whether the server accepted the delete; transport errors propagate without being
    /// logged.
    /// </summary>
    public async Task<bool> RemoveAstroBinImageAsync(Guid scheduledTargetId)
    {
        // Empties the whole shared AstroBin cache, not just this target's entry, before the
        // request is sent.
        _astroBinImageCache.Clear();
        var response = await _httpClient.DeleteAsync($"api/scheduler/targets/{scheduledTargetId}/remove-astrobin-image");
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// For each target with image data, stores or refreshes its cache entry with a 30-day expiry;
    /// for each without, copies in the cached image if it has not expired.
    /// </summary>
    private static void HydrateAndCacheTargetImages(List<ScheduledTargetDto> targets)
    {
        var now = DateTimeOffset.UtcNow;
        // Cleanup runs once before the loop, so a large response can add entries past the cap
        // until the next call.
        CleanupHipsCacheIfNeeded();
        foreach (var target in targets)
        {
            // Whitespace-only data counts as missing, so it never replaces a cached image.
            if (!string.IsNullOrWhiteSpace(target.HipsImageDataBase64))
            {
                _hipsImageCache[target.Id] = (
                    target.HipsImageDataBase64,
                    target.HipsImageContentType,
                    now.Add(HipsImageCacheTtl));
                // A target that brought its own image needs no restore from the cache, so the loop
                // moves to the next target.
                continue;
            }

            // Expired entries are ignored here but stay in the dictionary until CleanupCache
            // removes them.
            if (_hipsImageCache.TryGetValue(target.Id, out var cached) && cached.ExpiresAtUtc > now)
            {
                target.HipsImageDataBase64 = cached.Base64;
                target.HipsImageContentType = cached.ContentType;
            }
        }
    }

    /// <summary>
    /// The AstroBin tuple has different element names, but tuple names do not affect the type, so
    /// the generic helper accepts it.
    /// </summary>
    private static void CleanupAstroBinCacheIfNeeded()
    {
        CleanupCache(_astroBinImageCache, AstroBinImageCacheMaxEntries);
    }

    private static void CleanupHipsCacheIfNeeded()
    {
        CleanupCache(_hipsImageCache, HipsImageCacheMaxEntries);
    }

    /// <summary>
    /// Removes expired entries first, then, if the count is still over the cap, removes the entries
    /// with the earliest expiry until it is back at the cap.
    /// </summary>
    private static void CleanupCache<TKey>(
        ConcurrentDictionary<TKey, (string Base64, string ContentType, DateTimeOffset ExpiresAtUtc)> cache,
        int maxEntries)
    {
        var now = DateTimeOffset.UtcNow;
        foreach (var kvp in cache)
        {
            // Removing while enumerating is allowed on ConcurrentDictionary; the enumeration may
            // or may not see changes made during it.
            if (kvp.Value.ExpiresAtUtc <= now)
                cache.TryRemove(kvp.Key, out _);
        }

        // With 4,990 live entries and a cap of 5,000 nothing more is removed.
        if (cache.Count <= maxEntries)
            return;

        // With 5,003 live entries and a cap of 5,000, overflow is 3, so the three entries that
        // expire first are removed.
        var overflow = cache.Count - maxEntries;
        // ToList takes a snapshot of the keys before any removal, so the sort is not affected by
        // the entries being deleted.
        foreach (var key in cache.OrderBy(kvp => kvp.Value.ExpiresAtUtc).Take(overflow).Select(kvp => kvp.Key).ToList())
            cache.TryRemove(key, out _);
    }
}
