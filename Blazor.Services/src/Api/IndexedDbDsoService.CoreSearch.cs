/*
 * Runs one offline deep-sky-object search and returns a single page of results. It first
 * normalizes the filter: it resolves the search ID, sets a minimum observability duration and
 * moves observation-window times onto the session's astronomical night. It returns an empty
 * response when the window or the night is shorter than that minimum. If the native fast search
 * qualifies, the work is handed to it. Otherwise it builds candidates from the search index or
 * from all objects, then filters, excludes skipped IDs and applies observability limits before
 * sorting, materializing, distance filtering and paging. It then adds opposition dates and chart
 * data, caches the full list, keeps a copy of the filter in _lastSearchFilter and records timing.
 */
using Microsoft.JSInterop;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Shared.Model.Offline;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Astro;
using System.Linq.Expressions;
using Blazor.Model;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <summary>
    /// Core DSO search returning filtered and paginated results with offline data preparation and sorting support.
    /// </summary>
    /// <param name="filterDto">The search filter containing search terms, constellation filter, pagination settings, and sorting options.</param>
    /// <param name="searchSignature">The signature of the search, used for caching the results.</param>
    /// <param name="totalSearchStopwatch">The stopwatch measuring the whole search.</param>
    /// <param name="hasSeasonalObservabilityFilter">Whether a seasonal observability filter is applied.</param>
    /// <param name="hasPointInTimeObservabilityFilter">Whether a point-in-time observability filter is applied.</param>
    /// <param name="hasAnyObservabilityFilter">Whether any observability filter is applied.</param>
    /// <param name="cancellationToken">Optional cancellation token for stopping long-running operations.</param>
    /// <returns>A paginated response containing DSO results, total count, and pagination information.</returns>
    private async Task<DeepSkyObjectSearchResponseDto> SearchDsoCoreAsync(
        DeepSkyObjectSearchFilterDto? filterDto,
        string searchSignature,
        System.Diagnostics.Stopwatch totalSearchStopwatch,
        bool hasSeasonalObservabilityFilter,
        bool hasPointInTimeObservabilityFilter,
        bool hasAnyObservabilityFilter,
        CancellationToken cancellationToken = default)
    {
        // Any exception from the steps below, cancellation included, reaches the single catch at
        // the end.
        try
        {
            // Generate search ID for event coordination
            filterDto.SearchId = !string.IsNullOrEmpty(filterDto?.SearchId) ? filterDto.SearchId : GenerateSearchId(filterDto);

            // Sorting by observability without a seasonal filter gets a minimum duration of 1
            // minute when none or a non-positive one was given, so null, 0 and -5 all become 1.
            if (!hasSeasonalObservabilityFilter && filterDto.SortBy == SortField.Observability &&
                filterDto.MinObservabilityDurationMinutes is null or <= 0)
            {
                filterDto.MinObservabilityDurationMinutes = 1;
            }

            // Point-in-time filtering moves the window onto concrete dates of the current session
            // night before the duration checks below use it.
            if (hasPointInTimeObservabilityFilter)
            {
                if (filterDto.ObservationWindow?.StartTime != null)
                {
                    var startTime = filterDto.ObservationWindow.StartTime.Value;
                    // Hours before 14:00 count as the morning after the session date. With a
                    // session date of day D, 22:30 stays on D and 02:15 moves to D+1.
                    var dateOffset = startTime.Hour < 14 ? 1 : 0;
                    var useDate = _sessionData.CurrentAstronomicalData.Date.AddDays(dateOffset);
                    // Seconds are dropped and the kind is Unspecified, so the stored value keeps
                    // only the date, hour and minute.
                    filterDto.ObservationWindow.StartTime = new DateTime(
                        useDate.Year, useDate.Month, useDate.Day,
                        startTime.Hour, startTime.Minute, 0, DateTimeKind.Unspecified);
                }

                if (filterDto.ObservationWindow?.EndTime != null)
                {
                    var endTime = filterDto.ObservationWindow.EndTime.Value;
                    // Uses the same 14:00 cut as the start time, so a window of 22:00 to 03:00
                    // becomes D 22:00 to D+1 03:00, which is 5 hours.
                    var dateOffset = endTime.Hour < 14 ? 1 : 0;
                    var useDate = _sessionData.CurrentAstronomicalData.Date.AddDays(dateOffset);
                    filterDto.ObservationWindow.EndTime = new DateTime(
                        useDate.Year, useDate.Month, useDate.Day,
                        endTime.Hour, endTime.Minute, 0, DateTimeKind.Unspecified);
                }

                TimeSpan? requestedObservabilityDuration = (filterDto?.ObservationWindow?.EndTime - filterDto?.ObservationWindow?.StartTime);
                // The start can still fall after the end, for example a start of 13:00, which
                // moves to D+1, and an end of 15:00, which stays on D. Adding a day to the end
                // gives D+1 15:00, a 2-hour window.
                if (filterDto?.ObservationWindow?.StartTime > filterDto?.ObservationWindow?.EndTime)
                {
                    requestedObservabilityDuration = (filterDto?.ObservationWindow?.EndTime?.AddDays(1) - filterDto?.ObservationWindow?.StartTime);
                }

                // Length of the session's astronomical night. It stays null when either bound is
                // missing, and then only the window length is checked.
                var astronomicalDuration = _sessionData.CurrentAstronomicalData.AstronomicalEnd - _sessionData.CurrentAstronomicalData.AstronomicalBegin;
                var requiredMinutes = filterDto.MinObservabilityDurationMinutes;

                // If either the requested window or the whole astronomical night is shorter than
                // the required minutes, no object can qualify. When requiredMinutes is null, both
                // comparisons are false and the search continues.
                if ((requestedObservabilityDuration.HasValue && requestedObservabilityDuration.Value.TotalMinutes < requiredMinutes) ||
                    (astronomicalDuration.HasValue && astronomicalDuration.Value.TotalMinutes < requiredMinutes))
                {
                    // Unlike the normal path, which reports 0 pages for no matches, this response
                    // carries TotalPages of -1 and an empty SearchId.
                    return new DeepSkyObjectSearchResponseDto()
                    {
                        Results = [],
                        TotalCount = 0,
                        Page = 1,
                        PageSize = 20,
                        TotalPages = -1,
                        AllMatchingMetadata = [],
                        HasServerCachedMetadata = false,
                        ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(),
                        SearchId = ""
                    };
                }
            }

            // When the native fast search qualifies, its response is returned as is and none of
            // the steps below run.
            if (CanUseNativeFastSearch(filterDto, hasAnyObservabilityFilter))
            {
                return await SearchNativeFastAsync(filterDto!, searchSignature, totalSearchStopwatch, cancellationToken);
            }

            // Create IQueryable using shared synthesis logic for supported filters.
            IQueryable<OfflineDeepSkyObjectQueryWrapper> queryable;

            // Create queryable from search index or all objects
            if (!string.IsNullOrWhiteSpace(filterDto?.SearchTerm))
            {
                string searchTerm = filterDto.SearchTerm;
                var deepSearch = false;
                // A trailing + or * asks for a deep search. The marker is removed and written back
                // to the filter, so "M31*" becomes "M31" for caching, the stored filter and the
                // timing log.
                if (searchTerm.EndsWith("+") || searchTerm.EndsWith("*"))
                {
                    deepSearch = true;
                    searchTerm = searchTerm[..^1];
                    filterDto.SearchTerm = searchTerm;
                }
	            
                // Parse search components
                var searchComponents = ParseSearchComponents(searchTerm);
                // The catalog form of the whole term is passed to the candidate lookup alongside
                // the split components.
                var normalizedCatalogSearchKey = TryNormalizeCatalogSearchKey(searchTerm);
                var normalizedSearchTerm = searchTerm.Trim().ToLowerInvariant();

                // if there is only one term, it must be a deep search
                if (searchComponents.Count == 1)
                {
                    // A single component always searches deeply, whatever the suffix.
                    deepSearch = true;
                }

                // Clean search components
                var cleanedComponents = searchComponents
                    .Select(c => c.Replace("'", "").Replace("&", "").Replace("|", "").Replace("!", ""))
                    .Where(c => !string.IsNullOrWhiteSpace(c))
                    .ToList();

                var searchIndex = await GetAllDsoSearchIndexAsync();
                // Candidates come from the cached search index using the cleaned components.
                // Quote, ampersand, pipe and bang characters are stripped, and components that
                // become blank are dropped.
                var searchCandidateEntries = GetSearchCandidateEntries(searchIndex, cleanedComponents, deepSearch, normalizedCatalogSearchKey);
                // Only entries marked visible in search are kept. Popularity, or 1.0 when it is
                // missing, becomes the relevance score used later by sorting.
                queryable = searchCandidateEntries
                    .Where(entry => entry.DeepSkyObject.IsVisibleInSearch)
                    .Select(entry => new OfflineDeepSkyObjectQueryWrapper
                    {
                        DeepSkyObject = entry.DeepSkyObject,
                        Name = entry.Name,
                        ExactMatchRank = 0,
                        RelevanceScore = entry.DeepSkyObject.Popularity ?? 1.0
                    })
                    .AsQueryable();
            }
            else
            {
                // With no term, every object becomes a candidate, with its Identifier as the
                // display name.
                var allObjects = await GetAllDsoObjectsAsync();
                queryable = allObjects
                    .Select(n => new OfflineDeepSkyObjectQueryWrapper
                    {
                        DeepSkyObject = n,
                        Name = n.Identifier,
                        ExactMatchRank = 0, // No exact match when no search term
                        RelevanceScore = n.Popularity ?? 1.0
                    })
                    .AsQueryable();
            }

            // Apply all standard filters using the synthesized method
            queryable = AddOfflineFilterConditions(queryable, filterDto);

            // Pagination settings
            var requestedPage = Math.Max(1, filterDto?.Page ?? 1);
            // Page size is clamped to 1 to 200000, so a missing size gives 20 and 0 gives 1. The
            // page number is at least 1.
            var pageSize = Math.Clamp(filterDto?.PageSize ?? 20, 1, 200000);

            // For progressive pagination, exclude previously processed DSOs
            var skippedDsoIds = filterDto?.SkippedDsoIds ?? new List<Guid>();
            Console.WriteLine($"Progressive pagination: Page {requestedPage}, PageSize {pageSize}, SkippedIds {skippedDsoIds.Count}");

            // Progressive pagination removes objects handled by earlier requests before any
            // observability work, so they are neither rechecked nor counted.
            if (skippedDsoIds.Any())
            {
                queryable = queryable.Where(w => !skippedDsoIds.Contains(w.DeepSkyObject.Id));
                Console.WriteLine($"Excluded {skippedDsoIds.Count} previously processed DSOs from query");
            }

            // Preparing offline data
            var preparedQuery = queryable.Select(w => new OfflineDeepSkyObjectQueryWrapper
            {
                DeepSkyObject = w.DeepSkyObject,
                Name = w.Name,
                ExactMatchRank = w.ExactMatchRank,
                RelevanceScore = w.RelevanceScore,
                ObservableMinutes = 0
            }).AsQueryable();

            // Apply seasonal observability filtering if needed (BEFORE pagination)
            if (hasSeasonalObservabilityFilter)
            {
                // Seasonal limits run before paging, so TotalCount and TotalPages reflect only
                // objects that pass them.
                preparedQuery = await ApplySeasonalObservabilityFilteringAsync(preparedQuery, filterDto, cancellationToken);
            }

            // Apply observability filtering if needed (BEFORE pagination)
            if (hasPointInTimeObservabilityFilter)
            {
                // Point-in-time observability is likewise applied to the whole candidate set
                // before sorting and paging.
                preparedQuery = await ApplyObservabilityFilteringAsync(preparedQuery, filterDto, cancellationToken);
            }

            // Apply sorting
            var sortedQuery = ApplyOfflineSorting(preparedQuery, filterDto);

            // Now materialize the prepared query
            var preparedResults = sortedQuery.ToList();
            // The count is taken from the fully sorted list, before any page is cut.
            var totalCount = preparedResults.Count;

            // Apply spatial filtering before pagination when an angular radius is specified.
            if (filterDto.SearchNearby?.IsActive == true)
            {
                // Distance filtering works on the materialized list and keeps the sorted order, so
                // TotalCount is recomputed below.
                var nearbyFilteredResults = await ApplyNearbyDistanceFilteringAsync(
                    preparedResults,
                    filterDto.SearchNearby,
                    filterDto,
                    cancellationToken);

                preparedResults = nearbyFilteredResults;
                totalCount = preparedResults.Count;
            }

            // Apply pagination
            var pagedResults = preparedResults
                .Skip(filterDto.PageSize * (requestedPage - 1))
                .Take(pageSize)
                .ToList();

            // Load opposition dates for the actual returned results
            Dictionary<Guid, DateTime?> oppositionDatesMap = [];
            // The opposition-date lookup is skipped when the page is empty, leaving an empty map.
            if (pagedResults.Any())
            {
                // Opposition dates are loaded only for objects on this page, not for every match.
                oppositionDatesMap = await LoadOppositionDatesForSearchResults(pagedResults.Select(r => r.DeepSkyObject).ToList());
            }

            // Convert results to DTOs
            var wrappedResults = pagedResults
                .Select(r => CreateSearchResultDto(r.DeepSkyObject, oppositionDatesMap))
                .ToList();

            Console.WriteLine($"Converted {wrappedResults.Count} raw results to DTOs");

            // Page reports the clamped page number and PageSize the clamped size, not the raw
            // values from the filter.
            Shared.Model.DTO.DSO.DeepSkyObjectSearchResponseDto result = new Shared.Model.DTO.DSO.DeepSkyObjectSearchResponseDto
            {
                Results = wrappedResults,
                TotalCount = totalCount,
                Page = requestedPage,
                PageSize = pageSize
            };

            // Generate chart data if requested
            var isChartDataRequested = filterDto.ChartDataRequest != null && filterDto.IncludeChartData;
            // Rounds up, so 45 matches at 20 per page give ceil(2.25) = 3 pages, and 0 matches
            // give 0 pages.
            result.TotalPages = totalCount > 0 ? (int)Math.Ceiling(totalCount / (double)pageSize) : 0;
            // This path fills no metadata for all matches and marks nothing as cached on the
            // server.
            result.AllMatchingMetadata = [];
            result.HasServerCachedMetadata = false;
            result.ChartData = new Dictionary<Guid, BatchChartDataResponseDto>();
            // The response carries the search ID resolved at the start, either the caller's or a
            // newly generated one.
            result.SearchId = filterDto.SearchId;

            // Chart data needs both a ChartDataRequest and IncludeChartData set to true. It covers
            // only the objects on this page, and the empty dictionary stays in place otherwise.
            if (isChartDataRequested)
            {
                result.ChartData = await LoadChartDataForSearchResults(
                    wrappedResults.Select(r => r.Object).ToList(),
                    filterDto.ChartDataRequest);
            }

            // Cache results for pagination
            CacheSearchResults(searchSignature, preparedResults, result.ChartData, totalCount, filterDto);

            // Store search filter
            _lastSearchFilter = new Shared.Model.DTO.DSO.DeepSkyObjectSearchFilterDto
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

            // Timing is logged under a label chosen by UseNativeDsoFileStore. By now the cache
            // holds every prepared result, not just this page, and _lastSearchFilter holds its own
            // copies of the filter's lists.
            RecordPerformance(
                UseNativeDsoFileStore ? "DSO search native" : "DSO search csharp",
                totalSearchStopwatch,
                $"page={requestedPage} pageSize={pageSize} results={wrappedResults.Count:N0} total={totalCount:N0} term='{filterDto.SearchTerm ?? string.Empty}' sort={filterDto.SortBy}");

            return result;
        }
        catch (Exception err)
        {
            // The original exception stays as the inner exception of the ApplicationException, so
            // callers can still inspect it, cancellation included.
            Console.WriteLine($"Error in offline DSO search: {err.Message}");
            throw new ApplicationException("Error searching deep sky objects offline", err);
        }
    }
}
