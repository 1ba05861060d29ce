/*
 * Filters search results down to objects within a radius of a sky position, can thin out crowded
 * groups, and provides the store operations of the DSO service: count, lookup by id, clearing,
 * version metadata and loading the in-memory cache. Each store operation branches on
 * UseNativeDsoFileStore. One path reads and writes a gzip-compressed JSON data file plus a
 * manifest on the device file system; the other calls JavaScript interop functions backed by
 * IndexedDB. Shared state is _cachedData, set through SetCachedDsoData and dropped by
 * ClearCachedDsoData, plus the two completeness flags, which ClearDataAsync resets so the iOS
 * IndexedDB check runs again. Most failures are logged and turned into empty, zero, null or false
 * results instead of being rethrown.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.Offline;
using Shared.Services.Astronomy.Interfaces;

namespace Blazor.Services.Api;

/// <summary>
/// Service for accessing deep sky object data stored in IndexedDB (browser-based storage).
/// Supports searching across all object types with advanced filtering capabilities.
/// </summary>
public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <summary>
    /// Efficient comparison for sorting by specified field
    /// </summary>
    private static int CompareBySortField(
        OfflineDeepSkyObjectQueryWrapper left,
        OfflineDeepSkyObjectQueryWrapper right,
        SortField sortBy,
        bool ascending)
    {
        // Text fields compare ordinally and ignore case. A missing ObservableMinutes counts as 0.
        // Any unlisted SortField falls back to RelevanceScore.
        var comparison = sortBy switch
        {
            SortField.RightAscension => left.DeepSkyObject.RightAscension.CompareTo(right.DeepSkyObject.RightAscension),
            SortField.Declination => left.DeepSkyObject.Declination.CompareTo(right.DeepSkyObject.Declination),
            SortField.ObjectType => string.Compare(
                left.DeepSkyObject.BaseType,
                right.DeepSkyObject.BaseType,
                StringComparison.OrdinalIgnoreCase),
            SortField.Identifier => string.Compare(
                left.DeepSkyObject.Identifier,
                right.DeepSkyObject.Identifier,
                StringComparison.OrdinalIgnoreCase),
            SortField.Size => NullableCompare(
                left.DeepSkyObject.SizeMaxArcmin,
                right.DeepSkyObject.SizeMaxArcmin,
                ascending),
            SortField.Magnitude => NullableCompare(
                left.DeepSkyObject.MagnitudeV,
                right.DeepSkyObject.MagnitudeV,
                ascending),
            SortField.ObservableMinutes => (left.ObservableMinutes ?? 0).CompareTo(right.ObservableMinutes ?? 0),
            _ => left.RelevanceScore.CompareTo(right.RelevanceScore)
        };

        // Descending order is produced by negating the ascending result. This is why
        // NullableCompare also receives the direction: it must pre-compensate so that nulls
        // survive the negation.
        return ascending ? comparison : -comparison;
    }

    /// <summary>
    /// Compare nullable doubles, treating null as either minimum or maximum based on sort direction
    /// </summary>
    private static int NullableCompare(double? left, double? right, bool ascending)
    {
        // A null value becomes MaxValue when ascending and MinValue when descending. When
        // descending, MinValue compares lower, and the caller then negates the result. Either way
        // a null magnitude or size sorts after every real value. For example, comparing null with
        // 5.0 while descending gives -1, which becomes +1 after negation.
        var leftVal = left ?? (ascending ? double.MaxValue : double.MinValue);
        var rightVal = right ?? (ascending ? double.MaxValue : double.MinValue);
        // Two nulls in the same call map to the same extreme, so they compare as equal.
        return leftVal.CompareTo(rightVal);
    }

    /// <summary>
    /// Store the last search filter for use in nearby search distance filtering
    /// </summary>
    private void RememberLastSearchFilter(DeepSkyObjectSearchFilterDto filterDto)
    {
        // Takes a snapshot of the filter. The list properties are copied with ToList, so later
        // edits to the caller's lists do not change the stored filter. SeasonalObservabilityDays
        // is stored from GetSeasonalObservabilityDays() instead of being copied from a property.
        _lastSearchFilter = new DeepSkyObjectSearchFilterDto
        {
            SearchTerm = filterDto.SearchTerm,
            Catalogs = filterDto.Catalogs?.ToList(),
            ObjectTypes = filterDto.ObjectTypes?.ToList(),
            Constellations = filterDto.Constellations?.ToList(),
            MinMagnitude = filterDto.MinMagnitude,
            MaxMagnitude = filterDto.MaxMagnitude,
            MinSize = filterDto.MinSize,
            MaxSize = filterDto.MaxSize,
            RequiredObservabilityFilters = filterDto.RequiredObservabilityFilters?.ToList(),
            MinObservabilityDurationMinutes = filterDto.MinObservabilityDurationMinutes,
            SeasonalObservabilityPeriod = filterDto.SeasonalObservabilityPeriod,
            SeasonalObservabilityDays = filterDto.GetSeasonalObservabilityDays(),
            MinSeasonalObservabilityHours = filterDto.MinSeasonalObservabilityHours,
            SeasonalObservabilityStartDate = filterDto.SeasonalObservabilityStartDate,
            SeasonalObservabilityEndDate = filterDto.SeasonalObservabilityEndDate,
            SortBy = filterDto.SortBy,
            SortAscending = filterDto.SortAscending,
            Page = filterDto.Page,
            PageSize = filterDto.PageSize
        };
    }
    /// <summary>
    /// Apply nearby search distance filtering to database search results
    /// </summary>
    private Task<List<OfflineDeepSkyObjectQueryWrapper>> ApplyNearbyDistanceFilteringAsync(
        List<OfflineDeepSkyObjectQueryWrapper> results,
        SearchNearbyDto searchNearby,
        DeepSkyObjectSearchFilterDto filterDto,
        CancellationToken cancellationToken)
    {
        // Any exception inside returns the unfiltered input list unchanged. This includes the
        // OperationCanceledException thrown by ThrowIfCancellationRequested.
        try
        {
            // Each tuple holds the result, its angular distance from the center in degrees, and
            // its index in the input list. The index is later used to restore input order.
            var resultsWithDistance = new List<(OfflineDeepSkyObjectQueryWrapper, double, int)>();

            // Calculate distances
            var centerRaDegrees = searchNearby.CenterRA * 15.0;
            // The center RA is multiplied by 15, which converts hours to degrees. Each object's
            // RightAscension is passed in unchanged, so it is treated as already being in degrees.
            for (var i = 0; i < results.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var result = results[i];
                var distance = CalculateAngularDistanceDegrees(
                    centerRaDegrees, searchNearby.CenterDec,
                    result.DeepSkyObject.RightAscension, result.DeepSkyObject.Declination);

                // The radius test is inclusive. An object exactly SearchRadiusDegrees away is
                // kept.
                if (distance <= searchNearby.SearchRadiusDegrees)
                {
                    resultsWithDistance.Add((result, distance, i));
                }
            }

            // Sort by distance
            var sortedResults = resultsWithDistance.OrderBy(x => x.Item2).ToList();

            // Apply clustering if enabled
            if (filterDto.EnableClustering && sortedResults.Count > filterDto.MaxDSOsPerCluster)
            {
                // usedIndices holds positions in sortedResults, not positions in the input list.
                var reducedResults = new List<(OfflineDeepSkyObjectQueryWrapper, double, int)>();
                var usedIndices = new HashSet<int>();

                for (var i = 0; i < sortedResults.Count; i++)
                {
                    // Skipping used positions means an object that has already been placed in a
                    // cluster never becomes an anchor itself.
                    if (usedIndices.Contains(i)) continue;

                    var anchorObj = sortedResults[i];
                    // Cluster tuples carry the result, its distance, its position in sortedResults
                    // and its input index.
                    var clusterMembers = new List<(OfflineDeepSkyObjectQueryWrapper, double, int, int)> // Added originalIndex as 4th element
                    {
                        (anchorObj.Item1, anchorObj.Item2, i, anchorObj.Item3)
                    };

                    for (var j = i + 1; j < sortedResults.Count; j++)
                    {
                        if (usedIndices.Contains(j)) continue;

                        var candidateObj = sortedResults[j];
                        // Objects are grouped by how much their distance from the center differs
                        // from the anchor's distance, not by their separation from each other on
                        // the sky. Two objects on opposite sides of the center at equal distance
                        // land in the same cluster.
                        var distance = Math.Abs(candidateObj.Item2 - anchorObj.Item2);

                        if (distance <= filterDto.ClusteringDistanceDegrees)
                        {
                            clusterMembers.Add((candidateObj.Item1, candidateObj.Item2, j, candidateObj.Item3));
                        }
                        else
                        {
                            // sortedResults is ordered by ascending distance, so any candidate
                            // that fails the threshold is farther out than the anchor, and so is
                            // every later candidate. That makes stopping here correct. Example:
                            // with distances 1.0, 1.2, 1.4 and a threshold of 0.3, anchor 1.0
                            // takes 1.2, then stops at 1.4 because the difference is 0.4.
                            if (candidateObj.Item2 - anchorObj.Item2 > filterDto.ClusteringDistanceDegrees)
                                break;
                        }
                    }

                    // Sort cluster by Popularity descending, then Distance ascending, keep max MaxDSOsPerCluster
                    foreach (var clusterObj in clusterMembers)
                    {
                        // Every member is marked used, including those that Take drops below.
                        // Members that are not selected leave the result entirely instead of
                        // seeding a new cluster.
                        var idx = clusterObj.Item3;
                        usedIndices.Add(idx);
                    }
                    // Within a cluster, the order is higher Popularity first, with a missing value
                    // counted as 0. Ties go to the nearer object, then to the higher
                    // RelevanceScore. At most MaxDSOsPerCluster objects are kept, and the
                    // sorted-position index is swapped back to the input index.
                    var selected = clusterMembers
                        .OrderByDescending(c => c.Item1.DeepSkyObject.Popularity ?? 0)
                        .ThenBy(c => c.Item2)
                        .ThenByDescending(c => c.Item1.RelevanceScore)
                        .Take(filterDto.MaxDSOsPerCluster)
                        .Select(c => (c.Item1, c.Item2, c.Item4))
                        .ToList();

                    // Clusters are appended in anchor order. The final order is set by
                    // OrderNearbyResults, not by this list.
                    reducedResults.AddRange(selected);
                }

                // This logs the before and after counts to the console on every clustered search.
                Console.WriteLine($"Clustering reduced {sortedResults.Count} DSOs to {reducedResults.Count} DSOs");

                // Re-sort reduced results by distance, using original order for ties
                return Task.FromResult(OrderNearbyResults(reducedResults, searchNearby.SortByDistanceAscending));
            }

            // Sort final results by distance or original order
            return Task.FromResult(OrderNearbyResults(sortedResults, searchNearby.SortByDistanceAscending));
        }
        catch (Exception)
        {
            return Task.FromResult(results);
        }
    }

    /// <summary>
    /// When sorting by distance, ties are broken by input index, so equal distances keep the
    /// database order. Otherwise the results keep their original input order. There is no
    /// descending-distance option.
    /// </summary>
    private static List<OfflineDeepSkyObjectQueryWrapper> OrderNearbyResults(
        List<(OfflineDeepSkyObjectQueryWrapper, double, int)> resultsWithDistance,
        bool sortByDistanceAscending)
    {
        var orderedResults = sortByDistanceAscending
            ? resultsWithDistance.OrderBy(x => x.Item2).ThenBy(x => x.Item3)
            : resultsWithDistance.OrderBy(x => x.Item3);

        return orderedResults.Select(x => x.Item1).ToList();
    }

    /// <summary>
    /// Calculate angular distance between two points in degrees using spherical coordinates
    /// </summary>
    /// <param name="ra1Degrees">Right ascension 1 in degrees (0-360)</param>
    /// <param name="dec1Degrees">Declination 1 in degrees (-90 to +90)</param>
    /// <param name="ra2Degrees">Right ascension 2 in degrees (0-360)</param>
    /// <param name="dec2Degrees">Declination 2 in degrees (-90 to +90)</param>
    /// <returns>Angular distance in degrees</returns>
    private static double CalculateAngularDistanceDegrees(double ra1Degrees, double dec1Degrees, double ra2Degrees, double dec2Degrees)
    {
        var ra1Rad = DegreesToRadians(ra1Degrees);
        var dec1Rad = DegreesToRadians(dec1Degrees);
        var ra2Rad = DegreesToRadians(ra2Degrees);
        var dec2Rad = DegreesToRadians(dec2Degrees);

        // Calculate using spherical law of cosines
        var cos_angular_distance = Math.Sin(dec1Rad) * Math.Sin(dec2Rad) +
                                  Math.Cos(dec1Rad) * Math.Cos(dec2Rad) * Math.Cos(ra1Rad - ra2Rad);

        // The cosine is clamped to [-1, 1] because floating-point rounding can push it just
        // outside that range, which would make Acos return NaN. Example: RA 0 and RA 90 on the
        // equator give cos = 0 + 1·1·cos 90° = 0, so the distance is 90°.
        var angular_distance_rad = Math.Acos(Math.Clamp(cos_angular_distance, -1.0, 1.0));

        return RadiansToDegrees(angular_distance_rad);
    }

    /// <summary>
    /// Convert degrees to radians
    /// </summary>
    /// <param name="degrees">Value in degrees</param>
    /// <returns>Value in radians</returns>
    private static double DegreesToRadians(double degrees)
    {
        return degrees * Math.PI / 180.0;
    }

    /// <summary>
    /// Convert radians to degrees
    /// </summary>
    /// <param name="radians">Value in radians</param>
    /// <returns>Value in degrees</returns>
    private static double RadiansToDegrees(double radians)
    {
        return radians * 180.0 / Math.PI;
    }

    /// <summary>
    /// Load chart data using database-enhanced batch method for better performance
    /// </summary>
    private async Task<Dictionary<Guid, BatchChartDataResponseDto>> LoadChartDataForSearchResults(
        List<DeepSkyObjectDto> dsoEntities,
        BatchChartDataRequestDto chartDataRequest,
        CancellationToken cancellationToken = default)
    {
        // On any failure the method returns an empty dictionary, so callers find no chart entry
        // for any id.
        try
        {
            // Extract IDs and coordinates from entities
            var dsoIds = dsoEntities.Select(d => d.Id).ToList();
            // The id, RA and declination lists are built from the same sequence, so index n in
            // each list describes the same object.
            var rightAscensions = dsoEntities.Select(d => d.RightAscension).ToList();
            var declinations = dsoEntities.Select(d => d.Declination).ToList();

            // Use astronomy service directly with entity-sourced coordinates
            return await _astronomyService.GetBatchChartDataForMultipleDsosAsync(
                dsoIds, rightAscensions, declinations, chartDataRequest.Observatory,
                chartDataRequest.StartTime, chartDataRequest.EndTime, chartDataRequest.TimeStep);
        }
        catch (Exception)
        {
            return new Dictionary<Guid, BatchChartDataResponseDto>();
        }
    }

    /// <summary>
    /// Get a specific DSO by ID
    /// </summary>
    /// <param name="id">DSO ID</param>
    /// <returns>The DSO or null if not found</returns>
    public async Task<OfflineDeepSkyObject?> GetByIdAsync(Guid id)
    {
        // Loads the full object set through GetAllDsoObjectsAsync and scans it in order. Returns
        // null when no object has the id.
        var all = await GetAllDsoObjectsAsync();
        return all.FirstOrDefault(d => d.Id == id);
    }

    /// <summary>
    /// Clear all DSO data from IndexedDB
    /// </summary>
    /// <returns>True if successful</returns>
    public async Task<bool> ClearDataAsync()
    {
        // The native branch deletes both the data file and the manifest before clearing the cache.
        // If the second delete throws, the cache and the flags are left as they were, and the
        // method returns false.
        if (UseNativeDsoFileStore)
        {
            try
            {
                if (File.Exists(NativeDsoDataFilePath))
                {
                    File.Delete(NativeDsoDataFilePath);
                }

                if (File.Exists(NativeDsoManifestFilePath))
                {
                    File.Delete(NativeDsoManifestFilePath);
                }

                ClearCachedDsoData();
                // Resetting the completeness flags forces HasCompleteIndexedDbDsoStoreAsync to
                // query the store again instead of returning the cached answer.
                _indexedDbStoreCompletenessChecked = false;
                _hasCompleteIndexedDbStore = false;
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to clear native DSO data: {ex.Message}");
                return false;
            }
        }

        try
        {
            await _jsRuntime.InvokeVoidAsync("clearDsoObjects");
            ClearCachedDsoData();
            _indexedDbStoreCompletenessChecked = false;
            _hasCompleteIndexedDbStore = false;
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to clear DSO data: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Get count of DSO objects in IndexedDB
    /// </summary>
    /// <returns>Count of objects</returns>
    public async Task<int> GetCountAsync()
    {
        if (UseNativeDsoFileStore)
        {
            try
            {
                // A loaded cache is counted directly. Otherwise the manifest's stored Count is
                // used, and a missing manifest counts as 0.
                if (_cachedData != null)
                    return _cachedData.Count;

                var manifest = await ReadNativeDsoStoreManifestAsync();
                return manifest?.Count ?? 0;
            }
            catch
            {
                return 0;
            }
        }

        try
        {
            return await InvokeJsAsync<int>("getDsoObjectCount");
        }
        catch
        {
            try
            {
                // This is the fallback when getDsoObjectCount fails. The result 1 only means that
                // some objects exist, not how many there are.
                return await InvokeJsAsync<bool>("hasDsoObjects") ? 1 : 0;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Check if JavaScript is available (prevents inspector errors in Blazor mode)
    /// </summary>
    private async Task<bool> IsJavaScriptAvailable()
    {
        try
        {
            // Test JavaScript availability with a simple eval
            await InvokeJsAsync<bool>("eval", "true");
            return true;
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("WebView"))
        {
            // JavaScript disabled in Blazor mode - this is expected and normal
            return false;
        }
        catch
        {
            // JavaScript not available for other reasons
            return false;
        }
    }

    private static string GetPlatformSearchLabel()
    {
        // iOS is checked before Android, and any other platform is labelled as WebAssembly.
        if (OperatingSystem.IsIOS())
        {
            return "MAUI iOS";
        }

        if (OperatingSystem.IsAndroid())
        {
            return "MAUI Android";
        }

        return "Blazor WASM";
    }

    private async Task<bool> HasCompleteIndexedDbDsoStoreAsync()
    {
        // On platforms other than iOS this returns false at once, without setting the cached
        // flags.
        if (!OperatingSystem.IsIOS())
            return false;

        // After the first check the answer is cached for the service's lifetime, including
        // negative answers from errors. Only ClearDataAsync resets it.
        if (_indexedDbStoreCompletenessChecked)
            return _hasCompleteIndexedDbStore;

        var perfWatch = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            if (!await IsJavaScriptAvailable())
            {
                RecordPerformance("DSO iOS IndexedDB check", perfWatch, "available=false reason=js-unavailable");
                _indexedDbStoreCompletenessChecked = true;
                _hasCompleteIndexedDbStore = false;
                return false;
            }

            // The IndexedDB store is initialized before its count is read.
            await InvokeJsVoidAsync("initializeDsoIndexedDb");
            var indexedDbCount = await InvokeJsAsync<int>("getDsoObjectCount");
            var manifestCount = (await ReadNativeDsoStoreManifestAsync())?.Count ?? 0;
            // The store counts as complete only when the manifest reports objects and IndexedDB
            // holds exactly that many. For example, a manifest of 12,000 with an IndexedDB count
            // of 11,998 gives false.
            var available = manifestCount > 0 && indexedDbCount == manifestCount;

            RecordPerformance(
                "DSO iOS IndexedDB check",
                perfWatch,
                $"available={available} indexedDb={indexedDbCount:N0} expected={manifestCount:N0}");

            _indexedDbStoreCompletenessChecked = true;
            _hasCompleteIndexedDbStore = available;
            return available;
        }
        catch (Exception ex)
        {
            RecordPerformance("DSO iOS IndexedDB check", perfWatch, "available=false error=" + ex.Message);
            _indexedDbStoreCompletenessChecked = true;
            _hasCompleteIndexedDbStore = false;
            return false;
        }
    }

    private async Task LoadCacheAsync()
    {
        var perfWatch = System.Diagnostics.Stopwatch.StartNew();
        if (UseNativeDsoFileStore)
        {
            try
            {
                // A missing data file is treated as an empty store rather than an error.
                if (!File.Exists(NativeDsoDataFilePath))
                {
                    SetCachedDsoData(new List<OfflineDeepSkyObject>());
                    return;
                }

                // The data file is gzip-compressed JSON. It is decompressed and deserialized as a
                // stream, so the whole JSON text is never held as one string.
                await using var fileStream = File.OpenRead(NativeDsoDataFilePath);
                await using var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress);
                var cachedData = await System.Text.Json.JsonSerializer.DeserializeAsync<List<OfflineDeepSkyObject>>(gzipStream, DsoFileJsonOptions);

                SetCachedDsoData(cachedData ?? new List<OfflineDeepSkyObject>());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to load native DSO cache: {ex.Message}");
                SetCachedDsoData(new List<OfflineDeepSkyObject>());
            }

            RecordPerformance("DSO native cache load", perfWatch, $"objects={_cachedData?.Count ?? 0:N0}");
            return;
        }

        try
        {
            var cachedDataJson = await InvokeJsAsync<string>("getDsoObjects");
            // If JavaScript returns a null or empty string, SetCachedDsoData is not called and the
            // current cache is left as it was.
            if (!string.IsNullOrEmpty(cachedDataJson))
            {
                SetCachedDsoData(System.Text.Json.JsonSerializer.Deserialize<List<OfflineDeepSkyObject>>(cachedDataJson, DsoFileJsonOptions));
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to load cache: {ex.Message}");
            SetCachedDsoData(new List<OfflineDeepSkyObject>());
        }

        RecordPerformance("DSO indexeddb cache load", perfWatch, $"objects={_cachedData?.Count ?? 0:N0}");
    }

    private DeepSkyObjectDto ConvertToDto(OfflineDeepSkyObject dso)
    {
        // Only identity, position, brightness, size, constellation and popularity are copied. A
        // null BaseType becomes an empty string inside a new SimbadObjectTypeDto.
        return new DeepSkyObjectDto
        {
            Id = dso.Id,
            Identifier = dso.Identifier,
            RightAscension = dso.RightAscension,
            Declination = dso.Declination,
            MagnitudeV = dso.MagnitudeV,
            SizeMaxArcmin = dso.SizeMaxArcmin,
            SizeMinArcmin = dso.SizeMinArcmin,
            Constellation = dso.Constellation,
            Popularity = dso.Popularity,
            SimbadObjectType = new SimbadObjectTypeDto
            {
                BaseType = dso.BaseType ?? ""
            }
        };
    }

    /// <summary>
    /// Get the database version stored in IndexedDB metadata
    /// </summary>
    /// <returns>The database version or null if not set</returns>
    public async Task<string?> GetDatabaseVersionAsync()
    {
        if (UseNativeDsoFileStore)
        {
            try
            {
                var manifest = await ReadNativeDsoStoreManifestAsync();
                // Returns null both when no manifest exists and when the manifest has no version.
                return manifest?.DatabaseVersion;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to get native DSO database version: {ex.Message}");
                return null;
            }
        }

        try
        {
            return await InvokeJsAsync<string>("getDsoVersion");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to get DSO database version: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Store the database version in IndexedDB metadata
    /// </summary>
    /// <param name="version">The database version to store</param>
    /// <returns>True if successful</returns>
    public async Task<bool> SetDatabaseVersionAsync(string version)
    {
        if (UseNativeDsoFileStore)
        {
            try
            {
                // If no manifest exists yet, a new one is created.
                var manifest = await ReadNativeDsoStoreManifestAsync() ?? new NativeDsoStoreManifest();
                manifest.DatabaseVersion = version;
                // Count is taken from the loaded cache when there is one. Otherwise the manifest
                // keeps its previous Count.
                manifest.Count = _cachedData?.Count ?? manifest.Count;
                manifest.StoredUtc = DateTime.UtcNow;
                await WriteNativeDsoStoreManifestAsync(manifest);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to set native DSO database version: {ex.Message}");
                return false;
            }
        }

        try
        {
            // In the IndexedDB path the version is passed to JavaScript as-is, with no count or
            // timestamp stored alongside it.
            await InvokeJsVoidAsync("setDsoVersion", version);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to set DSO database version: {ex.Message}");
            return false;
        }
    }
}
