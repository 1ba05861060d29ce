/*
 * Picks how to run a deep-sky object search and returns the first path that yields a response. A
 * cached result is reused when the filter's signature matches the latest search. Otherwise,
 * point-in-time observability filters try a Web Worker, and filters without observability try a
 * JavaScript search. Anything not answered that way runs an in-process C# search on a background
 * thread. Each call cancels and replaces the shared cancellation source, so only the newest search
 * holds a live token.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    private async Task<DeepSkyObjectSearchResponseDto> ExecuteSearchWithCachingAsync(
        DeepSkyObjectSearchFilterDto filterDto)
    {
        // Spans the whole call, including the cache lookup, and is handed to the C# search so
        // every path reports total elapsed time.
        var totalSearchStopwatch = Stopwatch.StartNew();

        var hasSeasonalObservabilityFilter = HasSeasonalObservabilityFilter(filterDto);
        var hasPointInTimeObservabilityFilter = HasPointInTimeObservabilityFilter(filterDto);
        var hasAnyObservabilityFilter = hasSeasonalObservabilityFilter || hasPointInTimeObservabilityFilter;

        // The earlier search is cancelled before its source is disposed and replaced. The captured
        // token is passed only to the C# search.
        _currentSearchCancellation?.Cancel();
        _currentSearchCancellation?.Dispose();
        _currentSearchCancellation = new CancellationTokenSource();
        var cancellationToken = _currentSearchCancellation.Token;

        // Generate search signature to identify this specific search
        var searchSignature = GenerateSearchSignature(filterDto);

        // Sorting by duration needs ObservableMinutes, so the cache is bypassed when the cached
        // results are non-empty but none has a value above zero. An empty cached result list
        // leaves this false.
        var cachedResultsLackObservableMinutes =
            filterDto.SortBy == SortField.ObservabilityDuration &&
            _latestSearchCache?.Results?.Any() == true &&
            !_latestSearchCache.Results.Any(r => r.ObservableMinutes > 0);

        if (_latestSearchCache != null &&
            _latestSearchCache.SearchSignature == searchSignature &&
            !cachedResultsLackObservableMinutes)
        {
            // A matching signature is not enough on its own. If the load reports nothing found,
            // control falls through to a fresh search.
            var (found, cachedResponse) = await TryLoadFromCacheAsync(searchSignature, filterDto);
            if (found)
            {
                Console.WriteLine($"Loading search results from cache: {searchSignature}");
                RecordPerformance(
                    "DSO search cache",
                    totalSearchStopwatch,
                    $"results={cachedResponse.Results.Count:N0} total={cachedResponse.TotalCount:N0}");
                return cachedResponse;
            }
        }

        if (cachedResultsLackObservableMinutes)
        {
            Console.WriteLine("ObservabilityDuration sort requested but cached results lack ObservableMinutes - performing fresh search");
        }

        Console.WriteLine($"Performing fresh search (not using cache): {searchSignature}");

        // Nearby searches never use the JavaScript or worker paths. The worker additionally
        // requires Blazor WASM.
        var canUseJavaScriptSearch =
            (_isBlazorWasm || OperatingSystem.IsAndroid() || await HasCompleteIndexedDbDsoStoreAsync()) &&
            filterDto.SearchNearby?.IsActive != true;
        var canUseObservabilityWorker = _isBlazorWasm && filterDto.SearchNearby?.IsActive != true;

        if (hasPointInTimeObservabilityFilter && canUseObservabilityWorker)
        {
            // canUseObservabilityWorker implies _isBlazorWasm, so this message always names Blazor
            // WASM.
            Console.WriteLine($"Using Web Worker observability search for {(_isBlazorWasm ? "Blazor WASM" : "MAUI Android")}");
            try
            {
                var workerResponse = await SearchWithObservabilityWorkerAsync(filterDto, searchSignature);
                // A null response means the worker could not answer. That case and a thrown
                // exception both reach the fallback message below and the C# search.
                if (workerResponse != null)
                {
                    RecordPerformance(
                        "DSO search worker",
                        totalSearchStopwatch,
                        $"results={workerResponse.Results.Count:N0} total={workerResponse.TotalCount:N0}");
                    return workerResponse;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Web Worker observability search failed, falling back to C# search: {ex.Message}");
            }

            Console.WriteLine("Web Worker observability search unavailable, falling back to C# search");
        }
        else if (canUseJavaScriptSearch && !hasAnyObservabilityFilter)
        {
            Console.WriteLine($"Using fast JavaScript-based search for {GetPlatformSearchLabel()}");
            try
            {
                var javaScriptResponse = await SearchWithJavaScriptAsync(filterDto, searchSignature);
                RecordPerformance(
                    "DSO search javascript",
                    totalSearchStopwatch,
                    $"results={javaScriptResponse.Results.Count:N0} total={javaScriptResponse.TotalCount:N0}");
                return javaScriptResponse;
            }
            catch (Exception ex)
            {
                // Unlike the worker path, this path treats only an exception as failure, after
                // which the C# search runs.
                Console.WriteLine($"JavaScript worker search failed, falling back to C# search: {ex.Message}");
            }
        }

        // Runs off the calling thread so that the in-process search does not block the caller.
        return await Task.Run(() => SearchDsoCoreAsync(
            filterDto,
            searchSignature,
            totalSearchStopwatch,
            hasSeasonalObservabilityFilter,
            hasPointInTimeObservabilityFilter,
            hasAnyObservabilityFilter,
            cancellationToken));
    }
}
