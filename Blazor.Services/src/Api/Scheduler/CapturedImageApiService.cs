/*
 * Wraps the scheduler's captured-image HTTP endpoints for the Blazor client and keeps four
 * process-wide caches in front of them. Two caches hold per-image thumbnail and micro-thumbnail
 * strings for seven days. The other two hold per-target image lists and per-target micro-thumbnail
 * maps for thirty seconds. Read methods either store thumbnails from responses that carry them or
 * patch cached thumbnails onto responses that lack them. Most write methods cache the thumbnails
 * the backend returns and then drop the target-level entries, so the next per-target read goes
 * back to the server. Most methods log and return null, false or zero on failure, while the grade
 * override and the regrade call throw instead.
 */
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using Blazor.Services.Api.Scheduler.Interfaces;
using Shared.Model.DTO.Scheduler;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// The caches are static, so every instance of this service in the process reads and writes the
/// same entries, whichever HttpClient it was built with.
/// </summary>
public class CapturedImageApiService : ICapturedImageApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<CapturedImageApiService> _logger;
    /// <summary>
    /// Each cap is checked by a cleanup helper just before an insert, and trimming runs before the
    /// new entry is written. A full cache can therefore sit one entry above its cap: with 5000 live
    /// entries and nothing expired, adding a new id gives 5001.
    /// </summary>
    private const int ThumbnailCacheMaxEntries = 5000;
    private const int MicroThumbnailCacheMaxEntries = 5000;
    private const int TargetImagesCacheMaxEntries = 500;
    private const int TargetMicroThumbnailsCacheMaxEntries = 500;
    /// <summary>
    /// Per-image caches are keyed by capture id. Each value carries the absolute UTC time after
    /// which reads ignore it and cleanup removes it.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, (string Base64, DateTimeOffset Expires)> _thumbnailCache = new();
    private static readonly ConcurrentDictionary<Guid, (string Base64, DateTimeOffset Expires)> _microThumbnailCache = new();
    /// <summary>
    /// Keys come from GetByTargetAsync as "target:{id}:includeThumbnails:True" or "...:False", so
    /// one target can have two entries. InvalidateTargetCaches relies on the shared "target:{id}:"
    /// prefix to drop both.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (List<CapturedImageDto> Images, DateTimeOffset Expires)> _targetImagesCache = new();
    /// <summary>
    /// Holds a copy of the per-target micro-thumbnail map from GetMicroThumbnailsForTargetAsync,
    /// keyed by target id.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, (Dictionary<Guid, string> Thumbnails, DateTimeOffset Expires)> _targetMicroThumbnailsCache = new();
    /// <summary>
    /// Per-image entries live a week. The per-target entries below live 30 seconds, which bounds
    /// how stale a list can be when no invalidation runs in this process.
    /// </summary>
    private static readonly TimeSpan ThumbnailCacheTtl = TimeSpan.FromDays(7);
    private static readonly TimeSpan MicroThumbnailCacheTtl = TimeSpan.FromDays(7);
    private static readonly TimeSpan TargetImagesCacheTtl = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan TargetMicroThumbnailsCacheTtl = TimeSpan.FromSeconds(30);

    public CapturedImageApiService(HttpClient httpClient, ILogger<CapturedImageApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Trims the per-target micro-thumbnail cache in two passes: first every entry whose expiry has
    /// passed, then, if still over the cap, the entries with the earliest expiry. Every write uses
    /// the same 30 s TTL, so the earliest expiry means the least recently written entry. For
    /// example, 503 live entries against a cap of 500 removes the three oldest.
    /// </summary>
    private static void CleanupTargetMicroThumbnailsCacheIfNeeded()
    {
        var now = DateTimeOffset.UtcNow;

        // ConcurrentDictionary allows TryRemove while it is being enumerated, so expired entries
        // are dropped in this same pass without a snapshot.
        foreach (var kvp in _targetMicroThumbnailsCache)
        {
            if (kvp.Value.Expires <= now)
            {
                _targetMicroThumbnailsCache.TryRemove(kvp.Key, out _);
            }
        }

        if (_targetMicroThumbnailsCache.Count <= TargetMicroThumbnailsCacheMaxEntries)
        {
            return;
        }

        // ToList snapshots the keys to evict before any removal, so the sort and Take run over a
        // fixed set.
        var toRemoveCount = _targetMicroThumbnailsCache.Count - TargetMicroThumbnailsCacheMaxEntries;
        foreach (var target in _targetMicroThumbnailsCache
                     .OrderBy(kvp => kvp.Value.Expires)
                     .Take(toRemoveCount)
                     .Select(kvp => kvp.Key)
                     .ToList())
        {
            _targetMicroThumbnailsCache.TryRemove(target, out _);
        }
    }

    /// <summary>
    /// Drops target-level cache entries after a change to a capture. The per-image thumbnail caches
    /// are left untouched.
    /// </summary>
    private static void InvalidateTargetCaches(Guid? targetId)
    {
        // A null or empty id means the affected target is unknown, so both target caches are
        // cleared in full.
        if (!targetId.HasValue || targetId.Value == Guid.Empty)
        {
            _targetImagesCache.Clear();
            _targetMicroThumbnailsCache.Clear();
            return;
        }

        // This prefix matches both the True and False keys that GetByTargetAsync writes for this
        // target. The trailing colon keeps the match to this exact id.
        var prefix = $"target:{targetId.Value}:";
        foreach (var key in _targetImagesCache.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
        {
            _targetImagesCache.TryRemove(key, out _);
        }

        _targetMicroThumbnailsCache.TryRemove(targetId.Value, out _);
    }

    /// <summary>
    /// Fetches one page of a target's captures. This path reads no target-level cache and only
    /// fills or reads the per-image thumbnail caches.
    /// </summary>
    public async Task<List<CapturedImageDto>?> GetCapturedImagesAsync(Guid targetId, int skip = 0, int take = 50, bool includeThumbnails = false)
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<CapturedImageDto>>(
                $"api/scheduler/captured-images/target/{targetId}?skip={skip}&take={take}&includeThumbnails={includeThumbnails.ToString().ToLowerInvariant()}");
            // When thumbnails were requested, the response carries them and they are stored.
            // CacheThumbnails ignores a null result.
            if (includeThumbnails)
            {
                CacheThumbnails(result);
            }
            else
            {
                // Without thumbnails, any unexpired cached thumbnail or micro-thumbnail is copied
                // onto the matching item, so a lightweight list can still show images already
                // seen. Items with no cache entry keep what the server sent.
                if (result is not null)
                {
                    foreach (var item in result)
                    {
                        if (_thumbnailCache.TryGetValue(item.Id, out var cachedThumb) && cachedThumb.Expires > DateTimeOffset.UtcNow)
                        {
                            item.ThumbnailBase64 = cachedThumb.Base64;
                        }

                        if (_microThumbnailCache.TryGetValue(item.Id, out var cachedMicro) && cachedMicro.Expires > DateTimeOffset.UtcNow)
                        {
                            item.MicroThumbnailBase64 = cachedMicro.Base64;
                        }
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            // GetFromJsonAsync throws on a non-success status, so HTTP errors, network failures
            // and bad JSON all end here and return null.
            _logger.LogError(ex, "Error getting captured images for target {TargetId}", targetId);
            return null;
        }
    }

    /// <summary>
    /// Returns a map from capture id to micro-thumbnail for a whole target, served from the 30 s
    /// target cache while it is unexpired.
    /// </summary>
    public async Task<Dictionary<Guid, string>?> GetMicroThumbnailsForTargetAsync(Guid targetId)
    {
        if (_targetMicroThumbnailsCache.TryGetValue(targetId, out var cached) &&
            cached.Expires > DateTimeOffset.UtcNow)
        {
            // Returns a copy so that a caller who edits the dictionary cannot change the cached
            // entry.
            return new Dictionary<Guid, string>(cached.Thumbnails);
        }

        try
        {
            var result = await _httpClient.GetFromJsonAsync<Dictionary<Guid, string>>(
                $"api/scheduler/captured-images/target/{targetId}/micro-thumbnails");

            if (result is null)
            {
                return null;
            }

            // Each entry also goes into the 7-day per-image micro-thumbnail cache. Blank values
            // are skipped there but still kept in the per-target map.
            foreach (var kvp in result)
            {
                CacheMicroThumbnail(kvp.Key, kvp.Value);
            }

            // Trimming runs before the write, so the entry about to be stored is never the one
            // evicted.
            CleanupTargetMicroThumbnailsCacheIfNeeded();
            // Stores a separate copy, so edits to the dictionary returned below do not reach later
            // cache hits.
            _targetMicroThumbnailsCache[targetId] = (new Dictionary<Guid, string>(result), DateTimeOffset.UtcNow.Add(TargetMicroThumbnailsCacheTtl));

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting micro-thumbnails for target {TargetId}", targetId);
            return null;
        }
    }

    /// <summary>
    /// Uses the same thumbnail handling as GetCapturedImagesAsync, but requests thumbnails by
    /// default.
    /// </summary>
    public async Task<List<CapturedImageDto>?> GetRecentGoalAssignedImagesAsync(int count = 12, bool includeThumbnails = true)
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<CapturedImageDto>>(
                $"api/scheduler/captured-images/recent-goal-assigned?count={count}&includeThumbnails={includeThumbnails.ToString().ToLowerInvariant()}");

            if (includeThumbnails)
            {
                CacheThumbnails(result);
            }
            else if (result is not null)
            {
                foreach (var item in result)
                {
                    if (_thumbnailCache.TryGetValue(item.Id, out var cachedThumb) && cachedThumb.Expires > DateTimeOffset.UtcNow)
                    {
                        item.ThumbnailBase64 = cachedThumb.Base64;
                    }

                    if (_microThumbnailCache.TryGetValue(item.Id, out var cachedMicro) && cachedMicro.Expires > DateTimeOffset.UtcNow)
                    {
                        item.MicroThumbnailBase64 = cachedMicro.Base64;
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting recent goal-assigned captured images");
            return null;
        }
    }

    /// <summary>
    /// Fetches a page of the cloud library. Paging values are coerced before the request, and the
    /// optional filters are sent only when they hold a value.
    /// </summary>
    public async Task<PagedCapturedImagesResultDto?> GetCloudCapturedImagesAsync(int skip = 0, int take = 24, bool includeThumbnails = true, string? searchText = null, Guid? scheduledTargetId = null, bool acceptedOnly = false)
    {
        try
        {
            // A skip below 0 becomes 0 and take is clamped to 1..100. For example, skip -5 and
            // take 500 send skip=0&take=100, and take 0 sends take=1.
            var query = new List<string>
            {
                $"skip={Math.Max(0, skip)}",
                $"take={Math.Clamp(take, 1, 100)}",
                $"includeThumbnails={includeThumbnails.ToString().ToLowerInvariant()}",
                $"acceptedOnly={acceptedOnly.ToString().ToLowerInvariant()}"
            };

            // Whitespace-only text adds no filter. Other text is trimmed and URL-encoded, so
            // spaces, & and = cannot split the query string.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                query.Add($"searchText={UrlEncoder.Default.Encode(searchText.Trim())}");
            }

            // An empty Guid is treated the same as no target filter.
            if (scheduledTargetId.HasValue && scheduledTargetId.Value != Guid.Empty)
            {
                query.Add($"scheduledTargetId={scheduledTargetId.Value}");
            }

            var url = $"api/scheduler/captured-images/cloud-library?{string.Join("&", query)}";
            var result = await _httpClient.GetFromJsonAsync<PagedCapturedImagesResultDto>(url);
            if (result is null)
            {
                return null;
            }

            // A null Items becomes an empty list, and that list is written back below, so a
            // non-null result always reaches the caller with a non-null Items.
            var images = result.Items?.ToList() ?? new List<CapturedImageDto>();
            if (includeThumbnails)
            {
                CacheThumbnails(images);
            }
            else
            {
                foreach (var item in images)
                {
                    if (_thumbnailCache.TryGetValue(item.Id, out var cachedThumb) && cachedThumb.Expires > DateTimeOffset.UtcNow)
                    {
                        item.ThumbnailBase64 = cachedThumb.Base64;
                    }

                    if (_microThumbnailCache.TryGetValue(item.Id, out var cachedMicro) && cachedMicro.Expires > DateTimeOffset.UtcNow)
                    {
                        item.MicroThumbnailBase64 = cachedMicro.Base64;
                    }
                }
            }

            result.Items = images;
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting cloud captured image library");
            return null;
        }
    }

    public async Task<CapturedImageSummaryDto?> GetCapturedImageSummaryAsync(Guid targetId)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<CapturedImageSummaryDto>(
                $"api/scheduler/captured-images/target/{targetId}/summary");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting captured image summary for target {TargetId}", targetId);
            return null;
        }
    }

    /// <summary>
    /// Posts a new capture. On success, the returned thumbnails are cached and that target's list
    /// caches are dropped. A non-success status returns null without reading the body.
    /// </summary>
    public async Task<CapturedImageDto?> AddCapturedImageAsync(CapturedImageDto image)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/scheduler/captured-images", image);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<CapturedImageDto>();
                if (result is not null)
                {
                    CacheThumbnail(result.Id, result.ThumbnailBase64);
                    CacheMicroThumbnail(result.Id, result.MicroThumbnailBase64);
                    // Runs after the thumbnails are cached, so the next GetByTargetAsync refetches
                    // the list and can patch them in. A null target id clears every target cache.
                    InvalidateTargetCaches(result.ScheduledTargetId);
                }

                return result;
            }
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error adding captured image");
            return null;
        }
    }

    /// <summary>
    /// Sends all images in one request. For each saved image the backend reports, it caches the
    /// thumbnails and drops that image's target entries. Several images for one target simply
    /// repeat the same removal.
    /// </summary>
    public async Task<CapturedImageBulkUpsertResultDto?> BulkUpsertCapturedImagesAsync(IEnumerable<CapturedImageDto> images, bool recalculateGoalProgress = true)
    {
        try
        {
            // The sequence is enumerated once here, so any lazy source is materialised before the
            // request is sent.
            var request = new CapturedImageBulkUpsertRequestDto
            {
                Images = images.ToList(),
                RecalculateGoalProgress = recalculateGoalProgress
            };

            var response = await _httpClient.PostAsJsonAsync("api/scheduler/captured-images/bulk-upsert", request);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<CapturedImageBulkUpsertResultDto>();
            if (result is null)
            {
                return null;
            }

            foreach (var image in result.SavedImages)
            {
                CacheThumbnail(image.Id, image.ThumbnailBase64);
                CacheMicroThumbnail(image.Id, image.MicroThumbnailBase64);
                InvalidateTargetCaches(image.ScheduledTargetId);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error bulk upserting captured images");
            return null;
        }
    }

    /// <summary>
    /// Puts the whole DTO to the image's own URL and, on success, refreshes the caches the same way
    /// AddCapturedImageAsync does.
    /// </summary>
    public async Task<CapturedImageDto?> UpdateCapturedImageAsync(CapturedImageDto image)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync($"api/scheduler/captured-images/{image.Id}", image);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<CapturedImageDto>();
                if (result is not null)
                {
                    CacheThumbnail(result.Id, result.ThumbnailBase64);
                    CacheMicroThumbnail(result.Id, result.MicroThumbnailBase64);
                    InvalidateTargetCaches(result.ScheduledTargetId);
                }

                return result;
            }
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating captured image {ImageId}", image.Id);
            return null;
        }
    }

    /// <summary>
    /// Deletes a capture and, on success, forgets both of its cached thumbnails.
    /// </summary>
    public async Task<bool> DeleteCapturedImageAsync(Guid imageId)
    {
        try
        {
            var response = await _httpClient.DeleteAsync($"api/scheduler/captured-images/{imageId}");
            if (response.IsSuccessStatusCode)
            {
                _thumbnailCache.TryRemove(imageId, out _);
                _microThumbnailCache.TryRemove(imageId, out _);
                // The deleted image's target is not known here, so every target-level entry is
                // cleared.
                _targetImagesCache.Clear();
                _targetMicroThumbnailsCache.Clear();
            }

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting captured image {ImageId}", imageId);
            return false;
        }
    }

    /// <summary>
    /// Links a capture to an astro image. The response is the updated capture, and its caches are
    /// refreshed as after an update.
    /// </summary>
    public async Task<CapturedImageDto?> AssignAstroImageAsync(Guid capturedImageId, Guid astroImageId)
    {
        try
        {
            var response = await _httpClient.PostAsync($"api/scheduler/captured-images/{capturedImageId}/assign/{astroImageId}", null);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<CapturedImageDto>();
                if (result is not null)
                {
                    CacheThumbnail(result.Id, result.ThumbnailBase64);
                    CacheMicroThumbnail(result.Id, result.MicroThumbnailBase64);
                    InvalidateTargetCaches(result.ScheduledTargetId);
                }

                return result;
            }
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error assigning AstroImage {AstroImageId} to CapturedImage {CapturedImageId}", astroImageId, capturedImageId);
            return null;
        }
    }

    /// <summary>
    /// Returns every capture of a target through the 30 s list cache, keyed by target id and the
    /// thumbnail flag.
    /// </summary>
    public async Task<List<CapturedImageDto>?> GetByTargetAsync(Guid targetId, bool includeThumbnails = false)
    {
        // The bool interpolates as True or False, for example
        // "target:{id}:includeThumbnails:False". InvalidateTargetCaches matches on the
        // "target:{id}:" part.
        var cacheKey = $"target:{targetId}:includeThumbnails:{includeThumbnails}";

        if (_targetImagesCache.TryGetValue(cacheKey, out var cached) &&
            cached.Expires > DateTimeOffset.UtcNow)
        {
            // Cached DTOs are cloned on the way out, so callers that edit the returned items do
            // not change the cached copies.
            return cached.Images
                .Select(CloneImage)
                .ToList();
        }

        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<CapturedImageDto>>(
                $"api/scheduler/captured-images/target/{targetId}/all?includeThumbnails={includeThumbnails.ToString().ToLower()}");

            if (includeThumbnails)
            {
                CacheThumbnails(result);
            }
            else if (result is not null)
            {
                foreach (var item in result)
                {
                    if (_thumbnailCache.TryGetValue(item.Id, out var cachedThumb) && cachedThumb.Expires > DateTimeOffset.UtcNow)
                    {
                        item.ThumbnailBase64 = cachedThumb.Base64;
                    }

                    if (_microThumbnailCache.TryGetValue(item.Id, out var cachedMicro) && cachedMicro.Expires > DateTimeOffset.UtcNow)
                    {
                        item.MicroThumbnailBase64 = cachedMicro.Base64;
                    }
                }
            }

            // A null response is not cached, so the next call tries the server again.
            if (result is not null)
            {
                CleanupTargetImagesCacheIfNeeded();
                // The stored entries are clones, separate from the list returned to the caller.
                // With includeThumbnails false, the clones already include any thumbnails patched
                // in above.
                _targetImagesCache[cacheKey] = (
                    result.Select(CloneImage).ToList(),
                    DateTimeOffset.UtcNow.Add(TargetImagesCacheTtl));
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all captured images for target {TargetId}", targetId);
            return null;
        }
    }

    /// <summary>
    /// Fetches the whole library without any list cache. It reads or fills only the per-image
    /// thumbnail caches, as GetCapturedImagesAsync does.
    /// </summary>
    public async Task<List<CapturedImageDto>?> GetLibraryCapturedImagesAsync(bool includeThumbnails = false)
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<CapturedImageDto>>(
                $"api/scheduler/captured-images/library?includeThumbnails={includeThumbnails.ToString().ToLowerInvariant()}");

            if (includeThumbnails)
            {
                CacheThumbnails(result);
            }
            else if (result is not null)
            {
                foreach (var item in result)
                {
                    if (_thumbnailCache.TryGetValue(item.Id, out var cachedThumb) && cachedThumb.Expires > DateTimeOffset.UtcNow)
                    {
                        item.ThumbnailBase64 = cachedThumb.Base64;
                    }

                    if (_microThumbnailCache.TryGetValue(item.Id, out var cachedMicro) && cachedMicro.Expires > DateTimeOffset.UtcNow)
                    {
                        item.MicroThumbnailBase64 = cachedMicro.Base64;
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting full captured image library");
            return null;
        }
    }

    /// <summary>
    /// Returns true only for a success status. Network errors are logged and reported as false.
    /// </summary>
    public async Task<bool> AssignToGoalAsync(Guid capturedImageId, Guid imagingGoalId)
    {
        try
        {
            var response = await _httpClient.PostAsync($"api/scheduler/captured-images/{capturedImageId}/assign-goal/{imagingGoalId}", null);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error assigning CapturedImage {CapturedImageId} to goal {GoalId}", capturedImageId, imagingGoalId);
            return false;
        }
    }

    /// <summary>
    /// Assigns each capture to the goal in turn; the count is of the captures the backend took.
    /// A goal id that is not a Guid assigns nothing.
    /// </summary>
    public async Task<int> AssignImagesToGoalAsync(string imagingGoalId, Guid[] capturedImageIds)
    {
        if (!Guid.TryParse(imagingGoalId, out var goalId))
        {
            return 0;
        }

        var assigned = 0;
        // Requests run one at a time in array order. A failed id counts as not assigned and the
        // loop continues, so 3 ids with the second rejected return 2.
        foreach (var capturedImageId in capturedImageIds)
        {
            if (await AssignToGoalAsync(capturedImageId, goalId))
            {
                assigned++;
            }
        }

        return assigned;
    }

    /// <summary>
    /// Saves the user's accept/reject decision (and a grade band when given) for one capture and
    /// returns the capture as the backend now holds it. A failed request throws.
    /// </summary>
    public async Task<CapturedImageDto> ApplyManualImageGradeOverrideAsync(Guid capturedImageId, bool accepted, string? gradeBand)
    {
        // The anonymous body is serialised with the web JSON defaults of System.Net.Http.Json, so
        // the properties go out as isAccepted and gradeBand. A null gradeBand is sent as null.
        var response = await _httpClient.PutAsJsonAsync(
            $"api/scheduler/captured-images/{capturedImageId}/manual-override",
            new { IsAccepted = accepted, GradeBand = gradeBand });
        // Nothing in this method catches, so a non-success status surfaces as
        // HttpRequestException, and network or JSON errors propagate as thrown.
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<CapturedImageDto>()
            ?? throw new InvalidOperationException($"No capture came back for {capturedImageId}.");
        // Only the target-level caches are dropped. The per-image thumbnail caches keep their
        // entries.
        InvalidateTargetCaches(result.ScheduledTargetId);
        return result;
    }

    /// <summary>
    /// Asks the backend to copy the thumbnails of licensed captures onto their target licences;
    /// the count is of the captures it updated (0 when the request fails).
    /// </summary>
    public async Task<int> BackfillLicenseThumbnailsAsync()
    {
        try
        {
            var response = await _httpClient.PostAsync("api/scheduler/captured-images/backfill-license-thumbnails", null);
            if (!response.IsSuccessStatusCode)
            {
                return 0;
            }

            // The body is read as plain text, then trimmed and parsed, so "42\n" gives 42. An
            // empty or non-numeric body gives 0, the same as a failed request.
            var body = await response.Content.ReadAsStringAsync();
            return int.TryParse(body.Trim(), out var count) ? count : 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error backfilling licence thumbnails");
            return 0;
        }
    }

    /// <summary>
    /// Returns the thumbnail from the 7-day cache when it is present and unexpired. Otherwise it
    /// fetches the thumbnail as a JSON string and caches it.
    /// </summary>
    public async Task<string?> GetThumbnailAsync(Guid imageId)
    {
        if (_thumbnailCache.TryGetValue(imageId, out var cached) &&
            cached.Expires > DateTimeOffset.UtcNow)
        {
            return cached.Base64;
        }

        try
        {
            var thumbnail = await _httpClient.GetFromJsonAsync<string>($"api/scheduler/captured-images/{imageId}/thumbnail");
            // A null or blank thumbnail is not cached, so an image without one is requested again
            // on every call.
            CacheThumbnail(imageId, thumbnail);
            return thumbnail;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting thumbnail for image {ImageId}", imageId);
            return null;
        }
    }

    /// <summary>
    /// Sends new thumbnails for one capture and caches the versions the backend returns, which
    /// replace older entries and re-date their expiry.
    /// </summary>
    public async Task<CapturedImageDto?> UpdateThumbnailsAsync(Guid imageId, CapturedImageThumbnailUpdateDto request)
    {
        try
        {
            var response = await _httpClient.PutAsJsonAsync($"api/scheduler/captured-images/{imageId}/thumbnails", request);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<CapturedImageDto>();
            if (result is not null)
            {
                CacheThumbnail(result.Id, result.ThumbnailBase64);
                CacheMicroThumbnail(result.Id, result.MicroThumbnailBase64);
                InvalidateTargetCaches(result.ScheduledTargetId);
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating thumbnails for captured image {ImageId}", imageId);
            return null;
        }
    }

    /// <summary>
    /// When the regrade request is rejected, the reason reaches the caller as an exception rather
    /// than as null.
    /// </summary>
    public async Task<RegradeCapturedImagesResultDto?> RegradeCapturedImagesAsync(RegradeCapturedImagesRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/scheduler/captured-images/regrade", request);
            if (!response.IsSuccessStatusCode)
            {
                // The trimmed response body becomes the exception message. An empty body falls
                // back to the status, for example "Image grading request failed with HTTP 400 (Bad
                // Request)."
                var detail = await response.Content.ReadAsStringAsync();
                var message = string.IsNullOrWhiteSpace(detail)
                    ? $"Image grading request failed with HTTP {(int)response.StatusCode} ({response.ReasonPhrase})."
                    : detail.Trim();
                _logger.LogWarning("Image grading request failed with HTTP {StatusCode}: {Message}", (int)response.StatusCode, message);
                throw new InvalidOperationException(message);
            }

            var result = await response.Content.ReadFromJsonAsync<RegradeCapturedImagesResultDto>();
            // Runs only after a successful response. request.TargetId decides whether one target
            // or every target cache is dropped.
            InvalidateTargetCaches(request.TargetId);
            return result;
        }
        catch (InvalidOperationException)
        {
            // Rethrows the message built above, and any other InvalidOperationException from the
            // HTTP call, unchanged. Without this, the general handler below would turn it into
            // null.
            throw;
        }
        catch (Exception ex)
        {
            // Network and JSON failures still end here and return null.
            _logger.LogError(ex, "Error regrading captured images");
            return null;
        }
    }

    public async Task<bool> RecalculateGoalProgressAsync(Guid targetId)
    {
        try
        {
            // The Guid text passes through UrlEncoder unchanged, since hex digits and hyphens are
            // not escaped.
            var response = await _httpClient.PostAsync($"api/scheduler/captured-images/recalculate-goal-progress?targetId={UrlEncoder.Default.Encode(targetId.ToString())}", null);
            if (response.IsSuccessStatusCode)
            {
                // The target's cached lists are dropped only on success, so captures read
                // afterwards are refetched rather than served from the 30 s cache.
                InvalidateTargetCaches(targetId);
            }

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recalculating goal progress for target {TargetId}", targetId);
            return false;
        }
    }

    /// <summary>
    /// Asks the backend to recompute one capture's metrics and returns the updated capture.
    /// </summary>
    public async Task<CapturedImageDto?> RecalculateMetricsAsync(Guid capturedImageId, RecalculateCapturedImageMetricsRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync($"api/scheduler/captured-images/{capturedImageId}/recalculate-metrics", request);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<CapturedImageDto>();
            // A body of JSON null gives a null result, and passing null here clears every target
            // cache instead of one.
            InvalidateTargetCaches(result?.ScheduledTargetId);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error recalculating metrics for captured image {CapturedImageId}", capturedImageId);
            return null;
        }
    }

    public async Task<CapturedImageCalibrationVariantInfoDto?> GetCalibrationVariantInfoAsync(Guid capturedImageId)
    {
        try
        {
            return await _httpClient.GetFromJsonAsync<CapturedImageCalibrationVariantInfoDto>(
                $"api/scheduler/captured-images/{capturedImageId}/calibration-variant");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting calibration variant info for captured image {CapturedImageId}", capturedImageId);
            return null;
        }
    }

    public async Task<List<CapturedImageCalibrationVariantInfoDto>?> GetCalibrationVariantInfosAsync(IEnumerable<Guid> capturedImageIds)
    {
        try
        {
            // Empty Guids are dropped and duplicates collapsed before posting, so [a, Guid.Empty,
            // a] sends [a]. If nothing is left, an empty list comes back without a request.
            var ids = capturedImageIds
                .Where(id => id != Guid.Empty)
                .Distinct()
                .ToList();
            if (ids.Count == 0)
            {
                return new List<CapturedImageCalibrationVariantInfoDto>();
            }

            var response = await _httpClient.PostAsJsonAsync("api/scheduler/captured-images/calibration-variants", ids);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return await response.Content.ReadFromJsonAsync<List<CapturedImageCalibrationVariantInfoDto>>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting calibration variant info for captured images");
            return null;
        }
    }

    /// <summary>
    /// Applies a local calibration to one capture and returns its calibration variant info.
    /// </summary>
    public async Task<CapturedImageCalibrationVariantInfoDto?> ApplyLocalCalibrationAsync(Guid capturedImageId, ApplyLocalCapturedImageCalibrationRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(
                $"api/scheduler/captured-images/{capturedImageId}/apply-local-calibration",
                request);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // The response is not a capture, so there are no new thumbnails to store. Every target
            // list is cleared and this image's thumbnails are dropped, which makes
            // GetThumbnailAsync refetch them. This runs before the body is read, so an error while
            // reading still leaves the caches cleared and returns null.
            _targetImagesCache.Clear();
            _targetMicroThumbnailsCache.Clear();
            _thumbnailCache.TryRemove(capturedImageId, out _);
            _microThumbnailCache.TryRemove(capturedImageId, out _);
            return await response.Content.ReadFromJsonAsync<CapturedImageCalibrationVariantInfoDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying local calibration for captured image {CapturedImageId}", capturedImageId);
            return null;
        }
    }

    /// <summary>
    /// Stores both thumbnail sizes for each image. A null list is ignored.
    /// </summary>
    private static void CacheThumbnails(List<CapturedImageDto>? images)
    {
        if (images is null)
        {
            return;
        }

        foreach (var image in images)
        {
            CacheThumbnail(image.Id, image.ThumbnailBase64);
            CacheMicroThumbnail(image.Id, image.MicroThumbnailBase64);
        }
    }

    /// <summary>
    /// Null or blank strings are never cached, so a missing value from the server leaves any
    /// earlier entry in place.
    /// </summary>
    private static void CacheThumbnail(Guid imageId, string? thumbnailBase64)
    {
        if (string.IsNullOrWhiteSpace(thumbnailBase64))
        {
            return;
        }

        // Trimming runs before the write, so the entry just written survives. Writing an existing
        // id overwrites it and pushes its expiry out a further 7 days.
        CleanupThumbnailCacheIfNeeded();
        _thumbnailCache[imageId] = (thumbnailBase64, DateTimeOffset.UtcNow.Add(ThumbnailCacheTtl));
    }

    private static void CacheMicroThumbnail(Guid imageId, string? microThumbnailBase64)
    {
        if (string.IsNullOrWhiteSpace(microThumbnailBase64))
        {
            return;
        }

        CleanupMicroThumbnailCacheIfNeeded();
        _microThumbnailCache[imageId] = (microThumbnailBase64, DateTimeOffset.UtcNow.Add(MicroThumbnailCacheTtl));
    }

    /// <summary>
    /// Uses the same two-pass trim as the per-target micro-thumbnail cache: expired entries first,
    /// then the earliest-expiring entries above the 5000 cap.
    /// </summary>
    private static void CleanupMicroThumbnailCacheIfNeeded()
    {
        var now = DateTimeOffset.UtcNow;

        foreach (var kvp in _microThumbnailCache)
        {
            if (kvp.Value.Expires <= now)
            {
                _microThumbnailCache.TryRemove(kvp.Key, out _);
            }
        }

        if (_microThumbnailCache.Count <= MicroThumbnailCacheMaxEntries)
        {
            return;
        }

        var toRemoveCount = _microThumbnailCache.Count - MicroThumbnailCacheMaxEntries;
        foreach (var id in _microThumbnailCache
                     .OrderBy(kvp => kvp.Value.Expires)
                     .Take(toRemoveCount)
                     .Select(kvp => kvp.Key)
                     .ToList())
        {
            _microThumbnailCache.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Two-pass trim for the per-target list cache, run just before GetByTargetAsync writes a new
    /// entry.
    /// </summary>
    private static void CleanupTargetImagesCacheIfNeeded()
    {
        var now = DateTimeOffset.UtcNow;

        foreach (var kvp in _targetImagesCache)
        {
            if (kvp.Value.Expires <= now)
            {
                _targetImagesCache.TryRemove(kvp.Key, out _);
            }
        }

        if (_targetImagesCache.Count <= TargetImagesCacheMaxEntries)
        {
            return;
        }

        var toRemoveCount = _targetImagesCache.Count - TargetImagesCacheMaxEntries;
        foreach (var key in _targetImagesCache
                     .OrderBy(kvp => kvp.Value.Expires)
                     .Take(toRemoveCount)
                     .Select(kvp => kvp.Key)
                     .ToList())
        {
            _targetImagesCache.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// Copies each property listed here into a new DTO. A property added to CapturedImageDto but
    /// left out of this list would come back with its default value in results served from the
    /// GetByTargetAsync cache.
    /// </summary>
    private static CapturedImageDto CloneImage(CapturedImageDto source)
    {
        return new CapturedImageDto
        {
            Id = source.Id,
            SourceSystem = source.SourceSystem,
            ClientLicenseId = source.ClientLicenseId,
            ScheduledTargetId = source.ScheduledTargetId,
            ImagingGoalId = source.ImagingGoalId,
            PanelImagingGoalId = source.PanelImagingGoalId,
            SessionId = source.SessionId,
            PanelNumber = source.PanelNumber,
            FileName = source.FileName,
            AstroImageId = source.AstroImageId,
            IsCloudAvailable = source.IsCloudAvailable,
            FilePath = source.FilePath,
            Filter = source.Filter,
            FilterName = source.FilterName,
            ExposureTimeSeconds = source.ExposureTimeSeconds,
            Gain = source.Gain,
            Offset = source.Offset,
            Binning = source.Binning,
            CameraTemperature = source.CameraTemperature,
            CapturedAt = source.CapturedAt,
            FwhmArcsec = source.FwhmArcsec,
            HfdPixels = source.HfdPixels,
            StarCount = source.StarCount,
            BackgroundMean = source.BackgroundMean,
            BackgroundNoise = source.BackgroundNoise,
            Snr = source.Snr,
            Eccentricity = source.Eccentricity,
            GuidingRmsArcsec = source.GuidingRmsArcsec,
            AltitudeDegrees = source.AltitudeDegrees,
            AzimuthDegrees = source.AzimuthDegrees,
            Airmass = source.Airmass,
            MoonDistanceDegrees = source.MoonDistanceDegrees,
            MoonIlluminationPercent = source.MoonIlluminationPercent,
            IsAccepted = source.IsAccepted,
            GradeScore = source.GradeScore,
            GradeBand = source.GradeBand,
            IsGradeManuallyOverridden = source.IsGradeManuallyOverridden,
            GradeSource = source.GradeSource,
            GradingCriteriaSetId = source.GradingCriteriaSetId,
            GradedAt = source.GradedAt,
            RejectionReason = source.RejectionReason,
            Notes = source.Notes,
            ThumbnailBase64 = source.ThumbnailBase64,
            MicroThumbnailBase64 = source.MicroThumbnailBase64,
            TargetName = source.TargetName,
            RightAscension = source.RightAscension,
            Declination = source.Declination,
            FocuserPosition = source.FocuserPosition,
            CameraName = source.CameraName,
            TelescopeName = source.TelescopeName,
            FocalLength = source.FocalLength,
            PixelScale = source.PixelScale,
            ImageWidth = source.ImageWidth,
            ImageHeight = source.ImageHeight,
            BitDepth = source.BitDepth,
            MedianAdu = source.MedianAdu,
            GuidingRmsRa = source.GuidingRmsRa,
            GuidingRmsDec = source.GuidingRmsDec,
            WeatherTemperature = source.WeatherTemperature,
            WeatherHumidity = source.WeatherHumidity,
            WeatherDewPoint = source.WeatherDewPoint,
            WeatherPressure = source.WeatherPressure,
            WeatherCloudCover = source.WeatherCloudCover,
            WeatherWindSpeed = source.WeatherWindSpeed,
            WeatherSkyQuality = source.WeatherSkyQuality,
            CreatedAt = source.CreatedAt,
            UpdatedAt = source.UpdatedAt
        };
    }

    /// <summary>
    /// Two-pass trim for the 7-day thumbnail cache. Every write uses the same TTL, so eviction
    /// beyond the cap removes the least recently written ids first.
    /// </summary>
    private static void CleanupThumbnailCacheIfNeeded()
    {
        var now = DateTimeOffset.UtcNow;

        foreach (var kvp in _thumbnailCache)
        {
            if (kvp.Value.Expires <= now)
            {
                _thumbnailCache.TryRemove(kvp.Key, out _);
            }
        }

        if (_thumbnailCache.Count <= ThumbnailCacheMaxEntries)
        {
            return;
        }

        var toRemoveCount = _thumbnailCache.Count - ThumbnailCacheMaxEntries;
        foreach (var id in _thumbnailCache
                     .OrderBy(kvp => kvp.Value.Expires)
                     .Take(toRemoveCount)
                     .Select(kvp => kvp.Key)
                     .ToList())
        {
            _thumbnailCache.TryRemove(id, out _);
        }
    }
}
