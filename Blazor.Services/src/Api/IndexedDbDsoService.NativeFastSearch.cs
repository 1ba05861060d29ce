/*
 * Runs a deep-sky-object search in memory over locally stored data and returns one page of
 * results. With a search term, it parses the term into cleaned components, an optional catalog key
 * and a deep-search flag, then takes candidate entries from a prebuilt search index. Without a
 * term, it scans every stored object. Each candidate must pass the skip list, the attribute
 * filters and the term match, and is then given an exact-match rank and a relevance score. The
 * full match list is sorted, paged, given opposition dates and optional chart data, and cached
 * under the search signature, and each stage is timed through RecordPerformance.
 */
using System.Diagnostics;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    private async Task<DeepSkyObjectSearchResponseDto> SearchNativeFastAsync(
        DeepSkyObjectSearchFilterDto filterDto,
        string searchSignature,
        Stopwatch totalSearchStopwatch,
        CancellationToken cancellationToken)
    {
        // Native IndexedDB fast path.
        var hasSearchTerm = !string.IsNullOrWhiteSpace(filterDto.SearchTerm);
        // Deep search turns on when the term ends in "+" or "*". For example, "M31+" becomes "M31"
        // with deepSearch true.
        var deepSearch = false;
        var searchComponents = new List<string>();
        string? catalogKey = null;
        var lowerSearchTerm = string.Empty;

        if (hasSearchTerm)
        {
            var trimmedSearchTerm = filterDto.SearchTerm!;
            deepSearch = trimmedSearchTerm.EndsWith("+") || trimmedSearchTerm.EndsWith("*");
            if (deepSearch)
            {
                trimmedSearchTerm = trimmedSearchTerm[0..^1];
                // The stripped term is written back into the caller's filter, so the later logs,
                // the cache store and RememberLastSearchFilter all see it without the marker.
                filterDto.SearchTerm = trimmedSearchTerm;
            }

            var components = ParseSearchComponents(trimmedSearchTerm);
            catalogKey = TryNormalizeCatalogSearchKey(trimmedSearchTerm);
            lowerSearchTerm = trimmedSearchTerm.Trim().ToLowerInvariant();

            // A term that parses into a single component always uses deep search, whether or not
            // it carried the marker.
            if (components.Count == 1)
            {
                deepSearch = true;
            }

            // Quote, ampersand, pipe and exclamation characters are removed from each component.
            // Components left blank are dropped, so a term made only of those characters produces
            // an empty component list.
            searchComponents = components.Select(c =>
                    c.Replace("'", "")
                     .Replace("&", "")
                     .Replace("|", "")
                     .Replace("!", ""))
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .ToList();
        }

        var filterStopwatch = Stopwatch.StartNew();
        // Only one of these two lists is filled: the indexed entries when there is a term, or
        // every object when there is none. The row loop below depends on that.
        var indexedCandidateEntries = (List<OfflineDeepSkyObjectSearchEntry>?)null;
        List<OfflineDeepSkyObject>? allObjects = null;

        var stopwatch = Stopwatch.StartNew();
        if (hasSearchTerm)
        {
            var searchIndex = await GetAllDsoSearchIndexAsync();
            RecordPerformance("DSO native index ready", stopwatch,
                $"entries={searchIndex.Entries.Count:N0} tokens={searchIndex.ExactTokenIndex.Count:N0} catalogs={searchIndex.CompactCatalogIndex.Count:N0}");

            indexedCandidateEntries = GetSearchCandidateEntries(searchIndex, searchComponents, deepSearch, catalogKey).ToList();
            stopwatch = null;
        }
        else
        {
            allObjects = await GetAllDsoObjectsAsync();
        }

        RecordPerformance("DSO native candidate select", filterStopwatch,
            $"candidates={(indexedCandidateEntries?.Count ?? allObjects?.Count ?? 0):N0} " +
            $"indexed={hasSearchTerm} term='{filterDto.SearchTerm ?? string.Empty}' deep={deepSearch} catalogKey={catalogKey ?? "-"}");
        // The starting capacity is the candidate count, capped at 4096. The list still grows past
        // that if more rows match.
        var searchResultWrapper = new List<OfflineDeepSkyObjectQueryWrapper>(
            Math.Min(indexedCandidateEntries?.Count ?? allObjects?.Count ?? 0, 4096));

        // Pre-convert filter collections to HashSets once — O(n) conversion, then O(1) lookups per row.
        // Without this, *.Contains() on a List<string> is O(k) per row → O(n×k) total.
        HashSet<Guid>?  skipped       = filterDto.SkippedDsoIds  is { Count: > 0 } ? filterDto.SkippedDsoIds.ToHashSet()                          : null;
        HashSet<string>? catalogs     = filterDto.Catalogs       is { Count: > 0 } ? filterDto.Catalogs.ToHashSet(StringComparer.OrdinalIgnoreCase)       : null;
        HashSet<string>? objectTypes  = filterDto.ObjectTypes    is { Count: > 0 } ? filterDto.ObjectTypes.ToHashSet(StringComparer.OrdinalIgnoreCase)    : null;
        HashSet<string>? constellations = filterDto.Constellations is { Count: > 0 } ? filterDto.Constellations.ToHashSet(StringComparer.OrdinalIgnoreCase) : null;

        stopwatch = Stopwatch.StartNew();

        // When there is no term, the branch above has loaded allObjects, so the null-forgiving
        // access holds.
        int fastTotalRows = indexedCandidateEntries?.Count ?? allObjects!.Count;

        for (int rowIndex = 0; rowIndex < fastTotalRows; rowIndex++)
        {
            // Cancellation is checked only on rows 0, 1024, 2048 and so on, which keeps the
            // per-row cost of the loop low.
            if ((rowIndex & 1023) == 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            var entry = indexedCandidateEntries?[rowIndex];
            // On the unindexed path the entry is null, so the object is read from allObjects at
            // the same index.
            var dso = entry?.DeepSkyObject ?? allObjects![rowIndex];

            if (skipped?.Contains(dso.Id) == true) continue;
            if (!MatchesNativeFastFilters(dso, filterDto, catalogs, objectTypes, constellations)) continue;
            // Rows can only reach the term check with an index entry, because with a term every
            // row comes from the index.
            if (hasSearchTerm && (entry == null || !MatchesSearchTerms(entry, searchComponents, deepSearch, catalogKey))) continue;

            // Without a term, relevance falls back to the object's popularity, or 1 when that is
            // missing. Opposition months and observable minutes get fixed placeholder values here.
            searchResultWrapper.Add(new OfflineDeepSkyObjectQueryWrapper
            {
                DeepSkyObject = dso,
                Name = dso.Identifier,
                ExactMatchRank = hasSearchTerm ? CalculateExactMatchRank(entry!, lowerSearchTerm, catalogKey) : 0,
                RelevanceScore = hasSearchTerm ? CalculateSearchRelevanceScore(entry!, searchComponents, deepSearch, catalogKey) : (dso.Popularity ?? 1),
                TimeSinceOppositionMonths = null,
                ObservableMinutes = 0
            });
        }

        RecordPerformance("DSO native filter/rank", stopwatch,
            $"candidates={(indexedCandidateEntries?.Count ?? allObjects?.Count ?? 0):N0} matches={searchResultWrapper.Count:N0} catalogs={catalogs?.Count ?? 0} types={objectTypes?.Count ?? 0} constellations={constellations?.Count ?? 0}");

        stopwatch = Stopwatch.StartNew();
        // The comparer is built from the filter's sort settings and from whether a term was used,
        // so it orders exact matches differently on the indexed path.
        searchResultWrapper.Sort(CreateNativeFastComparer(filterDto, hasSearchTerm));

        RecordPerformance("DSO native sort", stopwatch,
            $"matches={searchResultWrapper.Count:N0} sort={filterDto.SortBy} asc={filterDto.SortAscending} exactPriority={hasSearchTerm}");

        stopwatch = Stopwatch.StartNew();

        // Page is at least 1 and page size is clamped to 1..200000. For example, page 3 with size
        // 50 skips 100 matches and takes up to 50; a page past the end comes back empty, while
        // TotalCount still counts every match.
        var fastPage = Math.Max(1, filterDto.Page);
        var fastPageSize = Math.Clamp(filterDto.PageSize, 1, 200000);
        var fastTotalCount = searchResultWrapper.Count;

        var fastPagedResults = searchResultWrapper
            .Skip(fastPageSize * (fastPage - 1))
            .Take(fastPageSize)
            .ToList();

        // Opposition dates are loaded only for the objects on this page, and the load is skipped
        // when the page is empty. An id with no entry gets null from GetValueOrDefault.
        var oppositionDates =
            fastPagedResults.Any()
                ? await LoadOppositionDatesForSearchResults(fastPagedResults.Select(result => result.DeepSkyObject).ToList())
                : new Dictionary<Guid, DateTime?>();

        var fastSearchResults = fastPagedResults
            .Select(result => new DeepSkyObjectSearchResultDto
            {
                ObservableMinutes = result.ObservableMinutes,
                TimeSinceOppositionMonths = result.TimeSinceOppositionMonths,
                OppositionDate = oppositionDates.GetValueOrDefault(result.DeepSkyObject.Id),
                ExactMatchRank = result.ExactMatchRank,
                Object = ConvertToDto(result.DeepSkyObject)
            })
            .ToList();

        RecordPerformance("DSO native page/dto", stopwatch,
            $"page={fastPage} pageSize={fastPageSize} pageResults={fastSearchResults.Count:N0} total={fastTotalCount:N0}");

        var fastResponse = new DeepSkyObjectSearchResponseDto
        {
            Results = fastSearchResults,
            TotalCount = fastTotalCount,
            Page = fastPage,
            PageSize = fastPageSize
        };

        // For example, 101 matches at page size 50 gives ceil(2.02) = 3 pages; zero matches gives
        // 0 pages.
        fastResponse.TotalPages =
            fastTotalCount > 0 ? (int)Math.Ceiling(fastTotalCount / (double)fastPageSize) : 0;

        // This path returns no aggregated metadata and marks none as server-cached. ChartData
        // stays empty unless chart data is requested below.
        fastResponse.AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>();
        fastResponse.HasServerCachedMetadata = false;
        fastResponse.ChartData = new Dictionary<Guid, BatchChartDataResponseDto>();
        fastResponse.SearchId = filterDto.SearchId;

        // Load the chart data for the objects on this page and merge it directly into the returned DTO.
        if (filterDto.ChartDataRequest is not null && filterDto.IncludeChartData)
        {
            stopwatch = Stopwatch.StartNew();

            fastResponse.ChartData = await LoadChartDataForSearchResults(
                fastSearchResults.Select(result => result.Object).ToList(),
                filterDto.ChartDataRequest);

            RecordPerformance("DSO native chart data", stopwatch,
                $"objects={fastSearchResults.Count:N0} chartEntries={fastResponse.ChartData.Count:N0}");
        }

        stopwatch = Stopwatch.StartNew();
        // The whole sorted match list is cached, not just the current page, together with the
        // chart data and the filter.
        CacheSearchResults(searchSignature, searchResultWrapper, fastResponse.ChartData, fastTotalCount, filterDto);
        RememberLastSearchFilter(filterDto);
        RecordPerformance("DSO native cache store", stopwatch,
            $"cached={searchResultWrapper.Count:N0} total={fastTotalCount:N0}");

        RecordPerformance("DSO search native fast", totalSearchStopwatch,
            $"page={fastPage} pageSize={fastPageSize} results={fastSearchResults.Count:N0} total={fastTotalCount:N0} term='{filterDto.SearchTerm ?? string.Empty}' sort={filterDto.SortBy}");

        return fastResponse;
    }
}
