using System.Text.Json;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Services.Api;

/// <summary>
/// The search entry point and the search-result cache of the offline catalogue.
/// </summary>
public partial class IndexedDbDsoService
{
    /// <summary>
    /// Characters that end a search token; '_' and '-' split too, as the query's components are
    /// split on them.
    /// </summary>
    private static readonly char[] SearchTokenSeparators = { ' ', '\t', '\n', '\r', '-', '_', ',', ';', '(', ')', '/' };

    /// <summary>
    /// The native store's files are read and written with the same options.
    /// </summary>
    private static readonly JsonSerializerOptions DsoFileJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Step of the per-point evaluation of one night, the same step as the point-in-time search.
    /// </summary>
    private static readonly TimeSpan SeasonalObservabilityTimeStep = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Longest wait for a backend key-storage call before the cache goes on without it.
    /// </summary>
    private static readonly TimeSpan SeasonalBackendSyncTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Identifiers whose per-night cache calculation is logged; empty, so nothing is logged.
    /// </summary>
    private static readonly HashSet<string> SeasonalCacheCalcDebugTrackedIdentifiers = new(StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc/>
    public Task<DeepSkyObjectSearchResponseDto> SearchAsync(DeepSkyObjectSearchFilterDto filterDto)
    {
        return ExecuteSearchWithCachingAsync(filterDto);
    }

    /// <summary>
    /// WebAssembly has one thread, so the observability calculation runs one object at a time
    /// there.
    /// </summary>
    private int GetEffectiveObservabilityParallelism()
    {
        return _isBlazorWasm ? 1 : Math.Max(1, Math.Min(Environment.ProcessorCount, 8));
    }

    /// <summary>
    /// Catalogue, type, constellation, RA/Dec window, magnitude, size and popularity filters: the
    /// same rules as the fast native search.
    /// </summary>
    private IQueryable<OfflineDeepSkyObjectQueryWrapper> AddOfflineFilterConditions(
        IQueryable<OfflineDeepSkyObjectQueryWrapper> query,
        DeepSkyObjectSearchFilterDto filterDto)
    {
        HashSet<string>? catalogs = filterDto.Catalogs is { Count: > 0 } ? filterDto.Catalogs.ToHashSet(StringComparer.OrdinalIgnoreCase) : null;
        HashSet<string>? objectTypes = filterDto.ObjectTypes is { Count: > 0 } ? filterDto.ObjectTypes.ToHashSet(StringComparer.OrdinalIgnoreCase) : null;
        HashSet<string>? constellations = filterDto.Constellations is { Count: > 0 } ? filterDto.Constellations.ToHashSet(StringComparer.OrdinalIgnoreCase) : null;

        return query
            .AsEnumerable()
            .Where(wrapper => MatchesNativeFastFilters(wrapper.DeepSkyObject, filterDto, catalogs, objectTypes, constellations))
            .AsQueryable();
    }

    private DeepSkyObjectSearchResultDto CreateSearchResultDto(
        OfflineDeepSkyObject dso,
        Dictionary<Guid, DateTime?> oppositionDates)
    {
        var dto = ConvertToDto(dso);
        return new DeepSkyObjectSearchResultDto
        {
            Object = dto,
            MatchingName = dso.Identifier,
            MatchPriority = dso.Popularity ?? 0,
            OppositionDate = oppositionDates.GetValueOrDefault(dso.Id)
        };
    }

    /// <summary>
    /// Keeps the whole ranked list of the latest search; the list is the caller's and is not
    /// copied.
    /// </summary>
    private void CacheSearchResults(
        string searchSignature,
        List<OfflineDeepSkyObjectQueryWrapper> results,
        Dictionary<Guid, BatchChartDataResponseDto>? chartData,
        int totalCount,
        DeepSkyObjectSearchFilterDto filterDto)
    {
        _latestSearchCache = new CachedSearchResult
        {
            SearchSignature = searchSignature,
            Results = results,
            ChartData = chartData != null ? new Dictionary<Guid, BatchChartDataResponseDto>(chartData) : new(),
            TotalCount = totalCount,
            CachedAtUtc = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Serves the requested page of the latest search when its signature matches and it is younger
    /// than the cache expiry. Chart data already loaded is reused; the rest of the page's is
    /// loaded and added to the cache.
    /// </summary>
    private async Task<(bool Found, DeepSkyObjectSearchResponseDto Response)> TryLoadFromCacheAsync(
        string searchSignature,
        DeepSkyObjectSearchFilterDto filterDto)
    {
        var cache = _latestSearchCache;
        if (cache == null ||
            !string.Equals(cache.SearchSignature, searchSignature, StringComparison.Ordinal) ||
            DateTime.UtcNow - cache.CachedAtUtc > _cacheExpiry)
        {
            return (false, null!);
        }

        var page = Math.Max(1, filterDto.Page);
        var pageSize = Math.Clamp(filterDto.PageSize, 1, 200000);
        var pagedResults = cache.Results
            .Skip(pageSize * (page - 1))
            .Take(pageSize)
            .ToList();

        var oppositionDates = pagedResults.Any()
            ? await LoadOppositionDatesForSearchResults(pagedResults.Select(result => result.DeepSkyObject).ToList())
            : new Dictionary<Guid, DateTime?>();

        var results = pagedResults
            .Select(result => new DeepSkyObjectSearchResultDto
            {
                Object = ConvertToDto(result.DeepSkyObject),
                MatchingName = result.Name ?? result.DeepSkyObject.Identifier,
                MatchPriority = result.DeepSkyObject.Popularity ?? 0,
                ObservableMinutes = result.ObservableMinutes,
                TimeSinceOppositionMonths = result.TimeSinceOppositionMonths,
                OppositionDate = oppositionDates.GetValueOrDefault(result.DeepSkyObject.Id),
                ExactMatchRank = result.ExactMatchRank
            })
            .ToList();

        var chartData = new Dictionary<Guid, BatchChartDataResponseDto>();
        if (filterDto.ChartDataRequest != null && filterDto.IncludeChartData && results.Any())
        {
            var missing = new List<DeepSkyObjectDto>();
            foreach (var result in results)
            {
                if (cache.ChartData.TryGetValue(result.Object.Id, out var cachedChart))
                {
                    chartData[result.Object.Id] = cachedChart;
                }
                else
                {
                    missing.Add(result.Object);
                }
            }

            if (missing.Any())
            {
                foreach (var (id, chart) in await LoadChartDataForSearchResults(missing, filterDto.ChartDataRequest))
                {
                    chartData[id] = chart;
                    cache.ChartData[id] = chart;
                }
            }
        }

        return (true, new DeepSkyObjectSearchResponseDto
        {
            Results = results,
            TotalCount = cache.TotalCount,
            Page = page,
            PageSize = pageSize,
            TotalPages = cache.TotalCount > 0 ? (int)Math.Ceiling(cache.TotalCount / (double)pageSize) : 0,
            AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>(),
            HasServerCachedMetadata = false,
            ChartData = chartData,
            SearchId = filterDto.SearchId ?? GenerateSearchId(filterDto)
        });
    }
}
