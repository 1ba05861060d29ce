/*
 * Wraps the target-list HTTP API for the Blazor client and adds short-lived in-memory caches on
 * top of it. The list of target lists and the flat list of all items are cached for ten seconds,
 * each behind its own semaphore, so concurrent callers share one request. Any successful create,
 * update, delete, default or reorder call clears both caches so the next read refetches. Image
 * lookups are kept in two bounded dictionaries keyed by AstroBin id or item id, each with its own
 * expiry. All caches are static, so every instance of the service in the process sees the same
 * data.
 */
using Blazor.Services.Api.Targets.Interfaces;
using Shared.Model.DTO.ATarget;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;

namespace Blazor.Services.Api.Targets
{
    public class TargetListApiService : ITargetListApiService
    {
        private readonly HttpClient _httpClient;
        private const string BaseUrl = "api/targetlist";
        /// <summary>
        /// Each value keeps the base64 payload, its content type and an absolute expiry time. Reads
        /// compare that expiry against the current UTC time rather than removing stale entries
        /// eagerly.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string Data, string ContentType, DateTimeOffset ExpiresAt)> _astroBinImageCache = new();
        private static readonly ConcurrentDictionary<Guid, (string Data, string ContentType, DateTimeOffset ExpiresAt)> _hipsImageCache = new();
        private static readonly TimeSpan AstroBinImageCacheTtl = TimeSpan.FromDays(7);
        private static readonly TimeSpan HipsImageCacheTtl = TimeSpan.FromHours(12);
        /// <summary>
        /// Soft caps: the cleanup methods trim down to these counts before an insert, so a cache
        /// can briefly hold one entry over the cap.
        /// </summary>
        private const int AstroBinImageCacheMaxEntries = 2000;
        private const int HipsImageCacheMaxEntries = 2000;
        /// <summary>
        /// Shared by both list caches; a read within ten seconds of the last fetch skips the
        /// network.
        /// </summary>
        private static readonly TimeSpan TargetListCacheTtl = TimeSpan.FromSeconds(10);
        private static readonly SemaphoreSlim _targetListsLock = new(1, 1);
        private static readonly SemaphoreSlim _targetListItemsLock = new(1, 1);
        private static List<TargetListDto>? _targetListsCache;
        /// <summary>
        /// MinValue marks the cache as stale even if the list field were non-null.
        /// </summary>
        private static DateTimeOffset _targetListsCacheExpiresAt = DateTimeOffset.MinValue;
        private static List<TargetListItemDto>? _targetListItemsCache;
        private static DateTimeOffset _targetListItemsCacheExpiresAt = DateTimeOffset.MinValue;

        public TargetListApiService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IEnumerable<TargetListDto>> GetUserTargetListsAsync()
        {
            // Fast path without the lock; returning ToList() gives each caller its own list, so
            // callers cannot add to or remove from the cached one.
            if (_targetListsCache is not null && _targetListsCacheExpiresAt > DateTimeOffset.UtcNow)
                return _targetListsCache.ToList();

            await _targetListsLock.WaitAsync();
            try
            {
                // Checked again after acquiring the lock because a caller that waited may find the
                // cache already refilled by the one ahead of it.
                if (_targetListsCache is not null && _targetListsCacheExpiresAt > DateTimeOffset.UtcNow)
                    return _targetListsCache.ToList();

                var response = await _httpClient.GetAsync(BaseUrl);
                response.EnsureSuccessStatusCode();
                // A null JSON body becomes an empty list, and that empty list is cached like any
                // other result.
                var lists = (await response.Content.ReadFromJsonAsync<IEnumerable<TargetListDto>>())?.ToList() ?? [];

                _targetListsCache = lists;
                _targetListsCacheExpiresAt = DateTimeOffset.UtcNow.Add(TargetListCacheTtl);

                return lists.ToList();
            }
            finally
            {
                // Released in finally so a failed request or a thrown EnsureSuccessStatusCode does
                // not leave later callers blocked.
                _targetListsLock.Release();
            }
        }

        /// <summary>
        /// Not cached; a 404 is reported as null, while other error codes throw.
        /// </summary>
        public async Task<TargetListDto?> GetTargetListByIdAsync(Guid targetListId, bool includeItems = false)
        {
            var url = $"{BaseUrl}/{targetListId}";
            if (includeItems)
                url += "?includeItems=true";

            var response = await _httpClient.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<TargetListDto>();
        }

        public async Task<TargetListDto> CreateTargetListAsync(TargetListDto targetListDto)
        {
            var response = await _httpClient.PostAsJsonAsync(BaseUrl, targetListDto);
            response.EnsureSuccessStatusCode();
            
            var createdList = await response.Content.ReadFromJsonAsync<TargetListDto>();
            // Invalidation runs only after a success status, so a failed request leaves the caches
            // untouched; it also runs before the null check, so an empty response body still
            // clears them.
            InvalidateTargetListCaches();

            return createdList ?? throw new InvalidOperationException("Failed to create target list");
        }

        public async Task<TargetListDto> UpdateTargetListAsync(TargetListDto targetListDto)
        {
            var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{targetListDto.Id}", targetListDto);
            response.EnsureSuccessStatusCode();
            
            var updatedList = await response.Content.ReadFromJsonAsync<TargetListDto>();
            InvalidateTargetListCaches();

            return updatedList ?? throw new InvalidOperationException("Failed to update target list");
        }

        public async Task<bool> DeleteTargetListAsync(Guid targetListId)
        {
            var response = await _httpClient.DeleteAsync($"{BaseUrl}/{targetListId}");
            // A missing list returns false without clearing the caches; other errors throw before
            // the invalidation.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return false;

            response.EnsureSuccessStatusCode();
            InvalidateTargetListCaches();

            return true;
        }

        public async Task<TargetListDto> GetOrCreateDefaultTargetListAsync()
        {
            // Posts with no body; the server returns the default list, and the caches are cleared
            // because the call may have created it.
            var response = await _httpClient.PostAsync($"api/targetlist/default", null);
            response.EnsureSuccessStatusCode();
            
            var defaultList = await response.Content.ReadFromJsonAsync<TargetListDto>();
            InvalidateTargetListCaches();

            return defaultList ?? throw new InvalidOperationException("Failed to get or create default target list");
        }

        /// <summary>
        /// The order of the ids in the list is sent as-is in the PUT body.
        /// </summary>
        public async Task<bool> ReorderTargetListsAsync(List<Guid> targetListIds)
        {
            var response = await _httpClient.PutAsJsonAsync("api/targetlist/reorder", targetListIds);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return false;

            response.EnsureSuccessStatusCode();
            InvalidateTargetListCaches();

            return true;
        }

        /// <summary>
        /// Same double-checked pattern as GetUserTargetListsAsync, with its own lock and cache, so
        /// a slow list fetch does not block an items fetch.
        /// </summary>
        public async Task<IEnumerable<TargetListItemDto>> GetAllTargetListItemsAsync()
        {
            if (_targetListItemsCache is not null && _targetListItemsCacheExpiresAt > DateTimeOffset.UtcNow)
                return _targetListItemsCache.ToList();

            await _targetListItemsLock.WaitAsync();
            try
            {
                if (_targetListItemsCache is not null && _targetListItemsCacheExpiresAt > DateTimeOffset.UtcNow)
                    return _targetListItemsCache.ToList();

                var response = await _httpClient.GetAsync("api/targetlist/items/all");
                response.EnsureSuccessStatusCode();
                var items = (await response.Content.ReadFromJsonAsync<IEnumerable<TargetListItemDto>>())?.ToList() ?? [];

                _targetListItemsCache = items;
                _targetListItemsCacheExpiresAt = DateTimeOffset.UtcNow.Add(TargetListCacheTtl);

                return items.ToList();
            }
            finally
            {
                _targetListItemsLock.Release();
            }
        }

        /// <summary>
        /// Clears both caches together because every mutation here can change both the lists and
        /// their items.
        /// </summary>
        private static void InvalidateTargetListCaches()
        {
            _targetListsCache = null;
            _targetListItemsCache = null;
            _targetListsCacheExpiresAt = DateTimeOffset.MinValue;
            _targetListItemsCacheExpiresAt = DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Returns the base64 image and content type for an AstroBin id, serving from the cache
        /// until seven days after it was stored.
        /// </summary>
        public async Task<(string ImageData, string ContentType)?> GetAstroBinCachedImageAsync(string astroBinImageId)
        {
            if (string.IsNullOrEmpty(astroBinImageId))
                return null;

            if (_astroBinImageCache.TryGetValue(astroBinImageId, out var cachedValue) && cachedValue.ExpiresAt > DateTimeOffset.UtcNow)
                return (cachedValue.Data, cachedValue.ContentType);

            // The id is escaped because it is placed into the URL path as one segment.
            var response = await _httpClient.GetAsync($"api/targetlist/astrobin-image/{Uri.EscapeDataString(astroBinImageId)}");
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 drops any expired entry still held for this id, so the stale image is not
                // kept.
                _astroBinImageCache.TryRemove(astroBinImageId, out _);
                return null;
            }

            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadFromJsonAsync<AstroBinCachedImageResponse>();

            // A null body returns null and leaves the cache unchanged.
            if (result == null)
                return null;

            // Cleanup runs before the insert. Example: with 2000 live entries nothing is evicted
            // and the cache reaches 2001; the next miss evicts one.
            CleanupAstroBinCacheIfNeeded();
            _astroBinImageCache[astroBinImageId] = (result.ImageDataBase64, result.ContentType, DateTimeOffset.UtcNow.Add(AstroBinImageCacheTtl));

            return (result.ImageDataBase64, result.ContentType);
        }

        /// <summary>
        /// Same flow as the AstroBin lookup but keyed by target list item id and cached for twelve
        /// hours.
        /// </summary>
        public async Task<(string ImageData, string ContentType)?> GetHipsImageAsync(Guid targetListItemId)
        {
            // Guid.Empty is rejected without a request.
            if (targetListItemId == Guid.Empty)
                return null;

            if (_hipsImageCache.TryGetValue(targetListItemId, out var cachedValue) && cachedValue.ExpiresAt > DateTimeOffset.UtcNow)
                return (cachedValue.Data, cachedValue.ContentType);

            var response = await _httpClient.GetAsync($"{BaseUrl}/hips-image/{targetListItemId}");
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _hipsImageCache.TryRemove(targetListItemId, out _);
                return null;
            }

            response.EnsureSuccessStatusCode();
            // The HiPS endpoint returns the same shape as the AstroBin one, so the same response
            // type is reused.
            var result = await response.Content.ReadFromJsonAsync<AstroBinCachedImageResponse>();
            if (result == null)
                return null;

            CleanupHipsCacheIfNeeded();
            _hipsImageCache[targetListItemId] = (result.ImageDataBase64, result.ContentType, DateTimeOffset.UtcNow.Add(HipsImageCacheTtl));

            return (result.ImageDataBase64, result.ContentType);
        }

        /// <summary>
        /// Two passes: first drop expired entries, then, if still over the cap, evict those that
        /// expire soonest.
        /// </summary>
        private static void CleanupHipsCacheIfNeeded()
        {
            var now = DateTimeOffset.UtcNow;

            // ConcurrentDictionary allows removal while it is being enumerated, so no copy of the
            // keys is needed here.
            foreach (var entry in _hipsImageCache)
            {
                if (entry.Value.ExpiresAt <= now)
                    _hipsImageCache.TryRemove(entry.Key, out _);
            }

            if (_hipsImageCache.Count <= HipsImageCacheMaxEntries)
                return;

            // Because every entry gets the same TTL, the earliest expiry is also the oldest
            // insert. Example: 2003 live entries gives toRemove 3, and the three oldest are
            // evicted.
            var toRemove = _hipsImageCache.Count - HipsImageCacheMaxEntries;
            var keysToEvict = _hipsImageCache
                .OrderBy(kvp => kvp.Value.ExpiresAt)
                .Take(toRemove)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var key in keysToEvict)
                _hipsImageCache.TryRemove(key, out _);
        }

        /// <summary>
        /// Same two-pass trim as CleanupHipsCacheIfNeeded, applied to the AstroBin cache and its
        /// cap.
        /// </summary>
        private static void CleanupAstroBinCacheIfNeeded()
        {
            var now = DateTimeOffset.UtcNow;

            foreach (var entry in _astroBinImageCache)
            {
                if (entry.Value.ExpiresAt <= now)
                    _astroBinImageCache.TryRemove(entry.Key, out _);
            }

            if (_astroBinImageCache.Count <= AstroBinImageCacheMaxEntries)
                return;

            var toRemove = _astroBinImageCache.Count - AstroBinImageCacheMaxEntries;
            var keysToEvict = _astroBinImageCache
                .OrderBy(kvp => kvp.Value.ExpiresAt)
                .Take(toRemove)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var key in keysToEvict)
                _astroBinImageCache.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// JSON shape read from both image endpoints; the null! initialisers leave the properties to be
    /// set during deserialization.
    /// </summary>
    internal class AstroBinCachedImageResponse
    {
        public string ImageDataBase64 { get; set; } = null!;
        public string ContentType { get; set; } = null!;
    }
}
