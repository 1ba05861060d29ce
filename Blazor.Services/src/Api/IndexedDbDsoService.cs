/*
 * Keeps an offline catalog of deep-sky objects in browser IndexedDB through JavaScript interop. On
 * iOS it also keeps the catalog in a gzip file store under local app data. The catalog is loaded
 * on demand into one in-memory list. A token and catalog-key search index is built from that list
 * on the first search and dropped whenever the list is replaced. Search takes candidates from the
 * index, then filters them with MatchesNativeFastFilters and orders them with the comparer from
 * CreateNativeFastComparer. JavaScript calls go through the UI thread dispatcher unless the caller
 * is inside a UseInteractiveJsContext scope, and timings go to a bounded diagnostics queue.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Interfaces;
using Microsoft.JSInterop;
using Shared.Model.Offline;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;
using Microsoft.Extensions.Logging;
using IImagingPossibilitiesService = Shared.Services.Astronomy.IImagingPossibilitiesService;

namespace Blazor.Services.Api;

/// <summary>
/// WASM implementation of IDSO data service using IndexedDB
/// </summary>
public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    private readonly IJSRuntime _jsRuntime;
    private readonly SessionData _sessionData;
    private readonly IAstronomyService _astronomyService;
    private readonly IImagingPossibilitiesService _imagingPossibilitiesService;
    private readonly IMoonAvoidanceProfileApiService _moonAvoidanceProfileApiService;
    private readonly IUserKeyStorageApiService _userKeyStorageApiService;
    private readonly IUiThreadDispatcher _uiThreadDispatcher;
    private readonly ILogger<IndexedDbDsoService> _logger;
    /// <summary>
    /// The value flows with the current async call chain, so a scope opened by one caller does not
    /// change how concurrent callers reach JavaScript.
    /// </summary>
    private readonly AsyncLocal<bool> _useInteractiveJsContext = new();
    private readonly object _seasonalCacheBuildSync = new();
    private readonly ConcurrentDictionary<string, SeasonalExactObservabilityEntry> _seasonalExactMinutesCache = new();
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>> _seasonalExactLookupCache = new();
    private readonly ConcurrentDictionary<string, bool> _seasonalBackendSyncAttempted = new();
    private readonly ConcurrentDictionary<string, bool> _seasonalExactBackendSyncAttempted = new();
    /// <summary>
    /// RecordPerformance trims this queue to 160 entries, and GetPerformanceDiagnostics returns at
    /// most the newest 80 of them.
    /// </summary>
    private readonly ConcurrentQueue<DsoPerformanceDiagnosticEntry> _performanceDiagnostics = new();
    /// <summary>
    /// Null means the catalog has not been loaded yet. An empty list means it was loaded or stored
    /// with no objects.
    /// </summary>
    private List<OfflineDeepSkyObject>? _cachedData;
    /// <summary>
    /// Derived from _cachedData. Every write to _cachedData resets it, so a stale index is never
    /// searched against new data.
    /// </summary>
    private NativeDsoSearchIndex? _searchIndex;
    private bool _isInitialized;
    /// <summary>
    /// These two flags are set only by the iOS dual-store path. They record whether the IndexedDB
    /// copy was written in full alongside the native file.
    /// </summary>
    private bool _indexedDbStoreCompletenessChecked;
    private bool _hasCompleteIndexedDbStore;
    private DateTime _lastMoonAvoidanceProfileLookupUtc = DateTime.MinValue;
    private readonly TimeSpan _cacheExpiry = TimeSpan.FromMinutes(30);
    private CancellationTokenSource? _currentSearchCancellation;
    private CancellationTokenSource? _seasonalCacheBuildCancellation;
    private Task? _seasonalCacheBuildTask;
    private string? _seasonalCacheBuildSignature;
    private int _seasonalCacheBuildCoverageDays;
    private bool _seasonalCacheBuildUsesExactCustomHorizon;
    private bool _seasonalCacheBuildIncludesMoonPhase;
    private bool _seasonalCacheBuildIncludesMoonDistance;
    private SeasonalObservabilityCacheEnvelope? _seasonalCacheEnvelopeCache;
    private Dictionary<string, MoonAvoidanceProfileDto>? _moonAvoidanceProfilesByFilterNameCache;
    private CachedSearchResult? _latestSearchCache;
    private DeepSkyObjectSearchFilterDto? _lastSearchFilter;

    private readonly bool _isBlazorWasm;
    /// <summary>
    /// InitializeAsync and StoreDsoDataAsync branch on this, so the native file store is used only
    /// on iOS.
    /// </summary>
    internal static bool UseNativeDsoFileStore => OperatingSystem.IsIOS();
    private static string NativeDsoStoreDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "AstroManager",
        "OfflineDso");
    private static string NativeDsoDataFilePath => Path.Combine(NativeDsoStoreDirectory, "dso-data.json.gz");
    private static string NativeDsoManifestFilePath => Path.Combine(NativeDsoStoreDirectory, "dso-manifest.json");
    private const string SeasonalObservabilityCacheMetadataKeyPrefix = "seasonalObservability:";
    private const string SeasonalExactObservabilityCacheMetadataKeyPrefix = "seasonalObservabilityExact:";
    private const int SeasonalObservabilityMaxQueryDays = 365;
    private const int SeasonalObservabilityDefaultCoverageDays = 395;
    private const int SeasonalObservabilityMaxCoverageDays = 730;
    /// <summary>
    /// Equals the byte length of a Guid.
    /// </summary>
    private const int SeasonalObservabilityEntryGuidBytes = 16;
    // Bump when the exact next-observable twilight formula changes. Older relative-delta envelopes must rebuild.
    private const string SeasonalNextObservableSignatureVersion = "seasonal-nextobs-step2-v1";
    // Bump when the flattened per-object seasonal strap cache changes; RA must be degrees there, not hours.
    private const string SeasonalObservabilityComputationVersion = "seasonal-flat-ra-degrees-v2";
    /// <summary>
    /// Sidereal time runs faster than solar time by this ratio, about 3 minutes 56 seconds per day.
    /// </summary>
    private const double SiderealHoursPerSolarHour = 1.00273790935;
    private const bool EnableSeasonalNextObservableDebugLogging = true;
    private const int SeasonalNextObservableDebugSuspiciousDayOffset = 7;
    private const int SeasonalNextObservableDebugMaxEntries = 12;
    private const int SeasonalNextObservableDebugSampleDays = 21;

    public IndexedDbDsoService(
        IJSRuntime jsRuntime,
        SessionData sessionData,
        IAstronomyService astronomyService,
        IImagingPossibilitiesService imagingPossibilitiesService,
        IMoonAvoidanceProfileApiService moonAvoidanceProfileApiService,
        IUserKeyStorageApiService userKeyStorageApiService,
        IUiThreadDispatcher uiThreadDispatcher,
        ILogger<IndexedDbDsoService> logger)
    {
        _jsRuntime = jsRuntime;
        _sessionData = sessionData;
        _astronomyService = astronomyService;
        _imagingPossibilitiesService = imagingPossibilitiesService;
        _moonAvoidanceProfileApiService = moonAvoidanceProfileApiService;
        _userKeyStorageApiService = userKeyStorageApiService;
        _uiThreadDispatcher = uiThreadDispatcher;
        _logger = logger;
        _isBlazorWasm = OperatingSystem.IsBrowser();
    }

    /// <summary>
    /// Null is stored as an empty list, so the cache stays marked as loaded and
    /// GetAllDsoObjectsAsync will not reload it.
    /// </summary>
    private void SetCachedDsoData(List<OfflineDeepSkyObject>? data)
    {
        _cachedData = data ?? new List<OfflineDeepSkyObject>();
        _searchIndex = null;
    }

    /// <summary>
    /// Both fields go back to null, so the next read reloads the data through LoadCacheAsync and
    /// the index is rebuilt after that.
    /// </summary>
    private void ClearCachedDsoData()
    {
        _cachedData = null;
        _searchIndex = null;
    }

    public IReadOnlyList<DsoPerformanceDiagnosticEntry> GetPerformanceDiagnostics()
    {
        // Sorts a snapshot newest first, so callers get a copy they can enumerate while new
        // entries keep arriving.
        return _performanceDiagnostics
            .OrderByDescending(entry => entry.TimestampUtc)
            .Take(80)
            .ToList();
    }

    public void ClearPerformanceDiagnostics()
    {
        // Dequeues until the queue reports empty. Entries enqueued concurrently during the drain
        // may be removed or may remain.
        while (_performanceDiagnostics.TryDequeue(out _))
        {
        }
    }

    private void RecordPerformance(string operation, Stopwatch stopwatch, string details = "")
    {
        // Stops the stopwatch here, so callers pass it still running and the elapsed time includes
        // everything up to this call.
        stopwatch.Stop();
        _performanceDiagnostics.Enqueue(new DsoPerformanceDiagnosticEntry
        {
            TimestampUtc = DateTime.UtcNow,
            Operation = operation,
            ElapsedMilliseconds = stopwatch.ElapsedMilliseconds,
            Details = details
        });

        // Drops the oldest entries while more than 160 remain. For example, 161 entries lose
        // exactly one.
        while (_performanceDiagnostics.Count > 160 && _performanceDiagnostics.TryDequeue(out _))
        {
        }
    }

    /// <summary>
    /// Builds the index once and reuses it until SetCachedDsoData or ClearCachedDsoData resets it.
    /// Each posting list holds positions into Entries, added in increasing order of i. That keeps
    /// every list ascending, which IntersectSortedIndexes requires.
    /// </summary>
    private NativeDsoSearchIndex GetOrBuildSearchIndex()
    {
        if (_searchIndex != null)
        {
            return _searchIndex;
        }

        var stopwatch = Stopwatch.StartNew();
        // If nothing is loaded, an empty index is built and cached. GetAllDsoSearchIndexAsync
        // loads the data first to avoid this.
        var data = _cachedData ?? new List<OfflineDeepSkyObject>();
        var entries = new List<OfflineDeepSkyObjectSearchEntry>(data.Count);
        var tokenIndex = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        var catalogIndex = new Dictionary<string, List<int>>(StringComparer.Ordinal);

        for (int i = 0; i < data.Count; i++)
        {
            var entry = CreateSearchEntry(data[i]);
            entries.Add(entry);

            AddIndexValue(catalogIndex, entry.CompactIdentifierKey, i);
            foreach (var adjacentKey in entry.GetCompactAdjacentTermKeys())
            {
                AddIndexValue(catalogIndex, adjacentKey, i);
            }

            // Tokens are already unique per entry, so token posting lists hold no duplicate
            // positions and need no Distinct, unlike the catalog lists.
            foreach (var token in entry.Tokens)
            {
                AddIndexValue(tokenIndex, token, i);
            }
        }

        _searchIndex = new NativeDsoSearchIndex
        {
            Entries = entries,
            ExactTokenIndex = tokenIndex.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.ToArray(),
                StringComparer.Ordinal),
            CompactCatalogIndex = catalogIndex.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.Distinct().ToArray(),
                StringComparer.Ordinal)
        };

        RecordPerformance(
            "DSO search index build",
            stopwatch,
            $"entries={entries.Count:N0}, tokens={_searchIndex.ExactTokenIndex.Count:N0}, catalogs={_searchIndex.CompactCatalogIndex.Count:N0}");
        return _searchIndex;
    }

    private static OfflineDeepSkyObjectSearchEntry CreateSearchEntry(OfflineDeepSkyObject dso)
    {
        // Both texts are lowercased with the invariant culture, so the ordinal lookups in the
        // index match lowercased query components.
        var identifierLower = dso.Identifier.ToLowerInvariant();
        var searchVectorLower = dso.CombinedSearchVector?.ToLowerInvariant() ?? string.Empty;

        return new OfflineDeepSkyObjectSearchEntry
        {
            DeepSkyObject = dso,
            IdentifierLower = identifierLower,
            SearchVectorLower = searchVectorLower,
            SearchableText = string.IsNullOrEmpty(searchVectorLower)
                ? identifierLower
                : identifierLower + " " + searchVectorLower,
            CompactIdentifierKey = BuildCompactKey(identifierLower),
            Tokens = ExtractSearchTokens(identifierLower, searchVectorLower)
        };
    }

    private static void AddIndexValue(Dictionary<string, List<int>> index, string key, int value)
    {
        // Null, empty and whitespace-only keys are never indexed. An object whose compact
        // identifier key is blank is therefore found only through its tokens.
        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        if (!index.TryGetValue(key, out var values))
        {
            values = new List<int>();
            index[key] = values;
        }

        values.Add(value);
    }

    private static string[] ExtractSearchTokens(string identifierLower, string searchVectorLower)
    {
        // The set merges tokens from the identifier and the search vector, so a word present in
        // both is kept once.
        var tokens = new HashSet<string>(StringComparer.Ordinal);
        AddTokens(identifierLower, tokens);
        AddTokens(searchVectorLower, tokens);
        return tokens.ToArray();
    }

    private static void AddTokens(string text, HashSet<string> tokens)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var span = text.AsSpan();
        int tokenStart = -1;
        // The loop runs one step past the end and treats that position as a separator, so a token
        // that reaches the end of the text is still emitted. For example, if a space is a
        // separator, "m 31" yields "m" and "31".
        for (int i = 0; i <= span.Length; i++)
        {
            bool isSeparator = i == span.Length || IsSearchTokenSeparator(span[i]);
            if (!isSeparator)
            {
                if (tokenStart < 0)
                {
                    tokenStart = i;
                }
            }
            else if (tokenStart >= 0)
            {
                tokens.Add(span.Slice(tokenStart, i - tokenStart).ToString());
                tokenStart = -1;
            }
        }
    }

    public IDisposable UseInteractiveJsContext()
    {
        // Saves the earlier value so that disposing the scope restores it rather than clearing it.
        // Nested scopes then unwind correctly.
        var previousValue = _useInteractiveJsContext.Value;
        _useInteractiveJsContext.Value = true;
        return new InteractiveJsContextScope(() => _useInteractiveJsContext.Value = previousValue);
    }

    private Task<T> InvokeJsAsync<T>(string identifier, params object[] args)
    {
        // Outside an interactive scope, the call is marshalled through the UI thread dispatcher
        // before reaching the JS runtime.
        if (!_useInteractiveJsContext.Value)
        {
            return _uiThreadDispatcher.RunAsync(() => _jsRuntime.InvokeAsync<T>(identifier, args).AsTask());
        }

        return _jsRuntime.InvokeAsync<T>(identifier, args).AsTask();
    }

    private Task InvokeJsVoidAsync(string identifier, params object[] args)
    {
        if (!_useInteractiveJsContext.Value)
        {
            return _uiThreadDispatcher.RunAsync(() => _jsRuntime.InvokeVoidAsync(identifier, args).AsTask());
        }

        return _jsRuntime.InvokeVoidAsync(identifier, args).AsTask();
    }

    public async Task<bool> InitializeAsync()
    {
        try
        {
            // On iOS, readiness depends only on a manifest with at least one entry and an existing
            // data file. IndexedDB is not consulted here.
            if (UseNativeDsoFileStore)
            {
                var manifest = await ReadNativeDsoStoreManifestAsync();
                if (!(manifest?.Count > 0 && File.Exists(NativeDsoDataFilePath)))
                {
                    Console.WriteLine("Native iOS DSO store is empty - initialization required");
                    return false;
                }

                _isInitialized = true;
                return true;
            }

            // Returns false without throwing when the web view cannot run JavaScript yet, so the
            // caller can retry later.
            if (!await IsJavaScriptAvailable())
            {
                Console.WriteLine("WebView context not available yet - deferring IndexedDB initialization");
                return false;
            }

            await InvokeJsVoidAsync("initializeDsoIndexedDb");

            // An empty IndexedDB store counts as not initialized. The loading text is set so the
            // UI shows that a first data load is required.
            if (await GetCountAsync() <= 0)
            {
                Console.WriteLine("Offline database is empty - initialization required");
                await InvokeJsVoidAsync("setLoadingText", "Initializing Database");
                return false;
            }

            _isInitialized = true;
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed to initialize IndexedDB DSO service: " + ex.Message);
            return false;
        }
    }

    public async Task<bool> StoreDsoDataAsync(List<OfflineDeepSkyObject> dsoObjects)
    {
        if (UseNativeDsoFileStore)
        {
            var dualStoreStopwatch = Stopwatch.StartNew();
            var nativeStored = await StoreDsoDataNativeAsync(dsoObjects);
            // The IndexedDB copy on iOS does not update the memory cache. The success result is
            // stored as the completeness flag.
            var indexedDbStored = await StoreDsoDataInIndexedDbAsync(dsoObjects, false);
            _indexedDbStoreCompletenessChecked = true;
            _hasCompleteIndexedDbStore = indexedDbStored;
            RecordPerformance(
                "DSO iOS dual store",
                dualStoreStopwatch,
                $"native={nativeStored} indexedDb={indexedDbStored} count={dsoObjects.Count:N0}");
            // Reports success when at least one of the two stores was written.
            return nativeStored || indexedDbStored;
        }

        return await StoreDsoDataInIndexedDbAsync(dsoObjects, true);
    }

    /// <summary>
    /// Uses the begin, append, complete protocol of the JavaScript store, in that order. Chunks
    /// hold 50 objects on iOS and 250 elsewhere. For example, 1,030 objects at 250 give offsets 0,
    /// 250, 500, 750 and 1000, so five appends with a last chunk of 30.
    /// </summary>
    private async Task<bool> StoreDsoDataInIndexedDbAsync(List<OfflineDeepSkyObject> dsoObjects, bool updateMemoryCache)
    {
        try
        {
            var chunkSize = OperatingSystem.IsIOS() ? 50 : 250;
            await InvokeJsVoidAsync("beginDsoObjectsStore", dsoObjects.Count);

            for (int offset = 0; offset < dsoObjects.Count; offset += chunkSize)
            {
                var chunkJson = JsonSerializer.Serialize(dsoObjects.Skip(offset).Take(chunkSize).ToList());
                await InvokeJsAsync<int>("appendDsoObjectsChunk", chunkJson, offset, dsoObjects.Count);
                if (OperatingSystem.IsIOS())
                {
                    // Waits briefly between chunks on iOS before sending the next one.
                    await Task.Delay(8);
                }
            }

            var storedCount = await InvokeJsAsync<int>("completeDsoObjectsStore", dsoObjects.Count);
            // The write is accepted only if the count reported after completion equals the input
            // count exactly.
            if (storedCount != dsoObjects.Count)
            {
                Console.WriteLine($"Failed to store DSO data completely: expected {dsoObjects.Count}, stored {storedCount}");
                return false;
            }

            if (updateMemoryCache)
            {
                // Caches a copy of the list, so later changes to the caller's list do not alter
                // the cache.
                SetCachedDsoData(new List<OfflineDeepSkyObject>(dsoObjects));
            }

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed to store DSO data: " + ex.Message);
            try
            {
                // Asks JavaScript to drop the partial write. A failure while aborting is ignored
                // so that the original failure is still reported as false.
                await InvokeJsVoidAsync("abortDsoObjectsStore");
            }
            catch
            {
            }

            return false;
        }
    }

    public async Task WarmupAsync()
    {
        var stopwatch = Stopwatch.StartNew();
        // Loads no data and only records a diagnostic entry.
        await Task.CompletedTask;
        RecordPerformance("DSO warmup skipped", stopwatch, "Eager native warmup is disabled on mobile to avoid UI stalls and memory pressure.");
    }

    public async Task<List<OfflineDeepSkyObject>> GetAllDsoObjectsAsync()
    {
        if (_cachedData != null)
        {
            // Returns the cached list itself, not a copy, so every caller shares the same
            // instance.
            return _cachedData;
        }

        await LoadCacheAsync();
        return _cachedData ?? new List<OfflineDeepSkyObject>();
    }

    private async Task<NativeDsoSearchIndex> GetAllDsoSearchIndexAsync()
    {
        if (_cachedData == null)
        {
            await LoadCacheAsync();
        }

        return GetOrBuildSearchIndex();
    }

    private static IEnumerable<OfflineDeepSkyObjectSearchEntry> GetSearchCandidateEntries(
        NativeDsoSearchIndex searchIndex,
        List<string> searchComponents,
        bool deepSearch,
        string normalizedCatalogSearchKey)
    {
        // A hit on the compact catalog key takes precedence over token matching and returns those
        // entries directly.
        if (!string.IsNullOrEmpty(normalizedCatalogSearchKey)
            && searchIndex.CompactCatalogIndex.TryGetValue(normalizedCatalogSearchKey, out var catalogMatches)
            && catalogMatches.Length != 0)
        {
            return catalogMatches.Select(index => searchIndex.Entries[index]);
        }

        // With no search components, every entry is a candidate and filtering is left entirely to
        // the caller.
        if (searchComponents.Count == 0)
        {
            return searchIndex.Entries;
        }

        // Exact mode needs every component to be an indexed token. The sorted posting lists are
        // intersected, and the first component with no match ends the search empty.
        if (!deepSearch)
        {
            int[]? matches = null;
            foreach (var component in searchComponents)
            {
                if (!searchIndex.ExactTokenIndex.TryGetValue(component, out var componentMatches) || componentMatches.Length == 0)
                {
                    return Array.Empty<OfflineDeepSkyObjectSearchEntry>();
                }

                matches = matches == null ? componentMatches : IntersectSortedIndexes(matches, componentMatches);
                if (matches.Length == 0)
                {
                    return Array.Empty<OfflineDeepSkyObjectSearchEntry>();
                }
            }

            return (matches ?? Array.Empty<int>()).Select(index => searchIndex.Entries[index]);
        }

        // Deep mode with one term gathers every entry that has any token containing the term, as a
        // set so that each entry appears once.
        if (searchComponents.Count == 1)
        {
            var term = searchComponents[0];
            var partialMatches = new HashSet<int>();
            foreach (var pair in searchIndex.ExactTokenIndex)
            {
                if (pair.Key.StartsWith(term, StringComparison.Ordinal) || pair.Key.Contains(term, StringComparison.Ordinal))
                {
                    foreach (var index in pair.Value)
                    {
                        partialMatches.Add(index);
                    }
                }
            }

            if (partialMatches.Count > 0)
            {
                return partialMatches.Select(index => searchIndex.Entries[index]);
            }
        }

        // Deep search with several terms, or one term matching nothing, falls back to all entries
        // for later filtering.
        return searchIndex.Entries;
    }

    /// <summary>
    /// Merges two ascending arrays in a single pass. For example, [1, 4, 7] and [4, 5, 7] give [4,
    /// 7]. Inputs that are not ascending give wrong results.
    /// </summary>
    private static int[] IntersectSortedIndexes(int[] left, int[] right)
    {
        var result = new List<int>(Math.Min(left.Length, right.Length));
        int leftIndex = 0;
        int rightIndex = 0;
        while (leftIndex < left.Length && rightIndex < right.Length)
        {
            if (left[leftIndex] == right[rightIndex])
            {
                result.Add(left[leftIndex]);
                leftIndex++;
                rightIndex++;
            }
            else if (left[leftIndex] < right[rightIndex])
            {
                leftIndex++;
            }
            else
            {
                rightIndex++;
            }
        }

        return result.ToArray();
    }

    private static bool CanUseNativeFastSearch(DeepSkyObjectSearchFilterDto filterDto, bool hasAnyObservabilityFilter)
    {
        return false;
    }

    internal static bool MatchesNativeFastFilters(
        OfflineDeepSkyObject dso,
        DeepSkyObjectSearchFilterDto filterDto,
        HashSet<string>? catalogs,
        HashSet<string>? objectTypes,
        HashSet<string>? constellations)
    {
        // Each filter that is set can reject the object. A catalog matches through the search
        // vector or through an identifier prefix, ignoring case.
        if (catalogs != null && !catalogs.Any(catalog =>
                HasExactCatalogMatch(dso.CombinedSearchVector, catalog)
                || dso.Identifier.StartsWith(catalog, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        if (objectTypes != null && (string.IsNullOrWhiteSpace(dso.BaseType) || !objectTypes.Contains(dso.BaseType)))
        {
            return false;
        }

        if (constellations != null && (string.IsNullOrWhiteSpace(dso.Constellation) || !constellations.Contains(dso.Constellation)))
        {
            return false;
        }

        // The filter range is in hours and object RA is in degrees, so bounds are multiplied by
        // 15. When min is greater than max, the range wraps past 0h. For example, 22 to 2 hours
        // becomes 330 to 30 degrees and accepts RA at or above 330 or at or below 30.
        if (filterDto.RaRange[0] > 0d || filterDto.RaRange[1] < 24d)
        {
            var raMinDegrees = filterDto.RaRange[0] * 15d;
            var raMaxDegrees = filterDto.RaRange[1] * 15d;
            var inRaRange = filterDto.RaRange[0] > filterDto.RaRange[1]
                ? dso.RightAscension >= raMinDegrees || dso.RightAscension <= raMaxDegrees
                : dso.RightAscension >= raMinDegrees && dso.RightAscension <= raMaxDegrees;
            if (!inRaRange)
            {
                return false;
            }
        }

        // The declination filter is applied only when the range is narrower than the full -90 to
        // 90 degrees.
        if (filterDto.DecRange[0] > -90d || filterDto.DecRange[1] < 90d)
        {
            if (dso.Declination < filterDto.DecRange[0] || dso.Declination > filterDto.DecRange[1])
            {
                return false;
            }
        }

        if (!MatchesNullableRange(dso.MagnitudeV, filterDto.MinMagnitude, filterDto.MaxMagnitude, filterDto.IncludeUnknownMagnitude))
        {
            return false;
        }

        if (!MatchesNullableRange(dso.SizeMaxArcmin, filterDto.MinSize, filterDto.MaxSize, filterDto.IncludeUnknownSize))
        {
            return false;
        }

        // A missing popularity becomes -1, so such objects fail Low, Medium and High. This check
        // returns directly because it is the last filter.
        if (filterDto.PopularityFilter.HasValue)
        {
            var popularity = dso.Popularity ?? -1;
            return filterDto.PopularityFilter.Value switch
            {
                PopularityLevel.Low => popularity >= 0 && popularity < 100,
                PopularityLevel.Medium => popularity >= 100 && popularity < 400,
                PopularityLevel.High => popularity >= 400,
                _ => true
            };
        }

        return true;
    }

    private static bool MatchesNullableRange(double? value, double? min, double? max, bool includeUnknown)
    {
        // A value of zero counts as unknown, the same as null.
        var isUnknown = !value.HasValue || value.Value == 0d;

        // With includeUnknown set, an unknown value passes as soon as either bound is present.
        // Without it, an unknown value fails any bound. For example, min 5 with value 0 and
        // includeUnknown false returns false. With no bounds at all, any value passes.
        if (min.HasValue)
        {
            if (includeUnknown && isUnknown)
            {
                return true;
            }

            if (isUnknown || value!.Value < min.Value)
            {
                return false;
            }
        }

        if (max.HasValue)
        {
            if (includeUnknown && isUnknown)
            {
                return true;
            }

            if (isUnknown || value!.Value > max.Value)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The ordering is exact-match rank descending when prioritized, then the chosen sort field,
    /// then relevance descending, and finally identifier ignoring case, so equal candidates still
    /// get a stable order.
    /// </summary>
    private static Comparison<OfflineDeepSkyObjectQueryWrapper> CreateNativeFastComparer(DeepSkyObjectSearchFilterDto filterDto, bool prioritizeExactMatches)
    {
        var sortAscending = filterDto.SortAscending;
        return (left, right) =>
        {
            if (prioritizeExactMatches)
            {
                var exactComparison = right.ExactMatchRank.CompareTo(left.ExactMatchRank);
                if (exactComparison != 0)
                {
                    return exactComparison;
                }
            }

            var sortComparison = CompareBySortField(left, right, filterDto.SortBy, sortAscending);
            if (sortComparison != 0)
            {
                return sortComparison;
            }

            var relevanceComparison = right.RelevanceScore.CompareTo(left.RelevanceScore);
            if (relevanceComparison == 0)
            {
                return string.Compare(left.DeepSkyObject.Identifier, right.DeepSkyObject.Identifier, StringComparison.OrdinalIgnoreCase);
            }

            return relevanceComparison;
        };
    }
}
