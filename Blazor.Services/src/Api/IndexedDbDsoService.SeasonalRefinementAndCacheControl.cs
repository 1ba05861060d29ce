/*
 * Filters seasonal deep-sky candidates against a custom horizon and manages the seasonal
 * observability cache. Refinement computes exact observable minutes night by night, using a
 * per-night flat estimate as an upper bound so it can stop as soon as the threshold is out of
 * reach. Results pass through two layers: a persisted lookup loaded once per refinement, and an
 * in-memory cache keyed by signature, anchor date, day count and object id. Only entries that
 * reach the threshold are stored in either layer. Status updates go to session data only while no
 * full cache build owns the same observatory signature, so refinement never overwrites build
 * progress. The public members queue a build, read cache metadata, delete local and backend cache
 * data, return cached imaging days for one object and range, and cancel work.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Threading;
using Blazor.Model.SessionData;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.Offline;
using Shared.Services.Astronomy;

namespace Blazor.Services.Api
{
    public partial class IndexedDbDsoService : IIndexedDbDsoService
    {
        /// <summary>
        /// Keeps only candidates whose exact minutes reach thresholdMinutes and returns new
        /// wrappers that copy name, rank and score and add the exact minutes and next observable
        /// date. Candidates with no entry in flatDailyLookup are dropped but still counted for
        /// progress. The results are collected in a ConcurrentBag, so the returned order is not
        /// tied to the input order. A parallelism of 1 takes the sequential branch; a higher value
        /// takes the semaphore branch. Both branches end the same way.
        /// </summary>
        private async Task<List<OfflineDeepSkyObjectQueryWrapper>> RefineSeasonalObservabilityForCustomHorizonAsync(
            List<OfflineDeepSkyObjectQueryWrapper> flatFilteredCandidates,
            Dictionary<Guid, ushort[]> flatDailyLookup,
            List<SeasonalNightWindow> exactNightWindows,
            ObservatoryDto observatory,
            string observatorySignature,
            DateTime anchorDate,
            int requestedDays,
            int thresholdMinutes,
            CancellationToken cancellationToken)
        {
            // Empty input returns at once, before any status update or storage read.
            if (!flatFilteredCandidates.Any())
            {
                return new List<OfflineDeepSkyObjectQueryWrapper>();
            }

            try
            {
                var exactResults = new ConcurrentBag<OfflineDeepSkyObjectQueryWrapper>();
                // Loaded once and shared by every candidate. New qualifying results are added to
                // this same dictionary, so it is the object written back at the end.
                var persistedExactLookup = await GetSeasonalExactMinutesLookupAsync(observatorySignature, anchorDate, requestedDays);
                // Holds only entries computed during this run. Whether it is empty decides if a
                // write-back is needed.
                var newlyCalculatedExactEntries = new ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>();
                var exactRefinementParallelism = GetSeasonalExactRefinementParallelism();
                var totalCandidates = flatFilteredCandidates.Count;
                var processedCandidates = 0;
                // Posts 0 of total before any work, so progress appears at once even when the
                // first candidate is slow.
                UpdateSeasonalExactRefinementStatus(observatorySignature, anchorDate, requestedDays, processedCandidates, totalCandidates,
                    "Refining seasonal results for custom horizon...");

                if (exactRefinementParallelism <= 1)
                {
                    foreach (var candidate in flatFilteredCandidates)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // An object that has no flat daily array cannot be bounded, so it is
                        // skipped and gets no result.
                        if (flatDailyLookup.TryGetValue(candidate.DeepSkyObject.Id, out var flatDailyMinutes))
                        {
                            var exactEntry = await GetOrCalculatePersistedExactSeasonalMinutesAsync(
                                candidate.DeepSkyObject,
                                observatory,
                                observatorySignature,
                                anchorDate,
                                requestedDays,
                                exactNightWindows,
                                flatDailyMinutes,
                                thresholdMinutes,
                                persistedExactLookup,
                                newlyCalculatedExactEntries,
                                cancellationToken);

                            // The comparison is inclusive: with a threshold of 120, a total of
                            // exactly 120 is kept.
                            if (exactEntry.TotalMinutes >= thresholdMinutes)
                            {
                                exactResults.Add(new OfflineDeepSkyObjectQueryWrapper
                                {
                                    DeepSkyObject = candidate.DeepSkyObject,
                                    Name = candidate.Name,
                                    ExactMatchRank = candidate.ExactMatchRank,
                                    RelevanceScore = candidate.RelevanceScore,
                                    ObservableMinutes = exactEntry.TotalMinutes,
                                    NextObservableDate = GetNextObservableDate(anchorDate, exactEntry.NextObservableDayOffset),
                                });
                            }
                        }

                        processedCandidates++;
                        // Throttles status traffic to the first, every eighth and the last
                        // candidate. With 20 candidates, updates are posted at 1, 8, 16 and 20.
                        if (processedCandidates == 1 || processedCandidates % 8 == 0 || processedCandidates == totalCandidates)
                        {
                            UpdateSeasonalExactRefinementStatus(observatorySignature, anchorDate, requestedDays,
                                processedCandidates, totalCandidates,
                                "Refining seasonal results for custom horizon...");
                        }
                    }

                    if (!newlyCalculatedExactEntries.IsEmpty)
                    {
                        // Writes the whole merged lookup, old and new entries together, not just
                        // the new ones.
                        await PersistSeasonalExactMinutesLookupAsync(observatorySignature, anchorDate, requestedDays, persistedExactLookup, cancellationToken);
                    }

                    // The ready status is posted only when no build for this signature is
                    // reporting. Coverage ends requestedDays - 1 days after the anchor, so 30 days
                    // starting on day 1 ends on day 30.
                    if (!IsSeasonalCacheBuildActiveForSignature(observatorySignature))
                    {
                        _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
                        {
                            IsBuilding = false,
                            IsReady = true,
                            ProgressPercent = 100,
                            Message = "Custom-horizon cache ready.",
                            ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                            ObservatorySignature = observatorySignature,
                            ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                            CoverageStartDate = anchorDate,
                            CoverageEndDate = anchorDate.AddDays(requestedDays - 1),
                            UpdatedAtUtc = DateTime.UtcNow,
                        });
                    }

                    return exactResults.ToList();
                }

                // Limits how many candidates are calculated at once. The using declaration
                // disposes the semaphore only when the method exits, which is after WhenAll.
                using var semaphore = new SemaphoreSlim(exactRefinementParallelism);
                var tasks = flatFilteredCandidates.Select(async candidate =>
                {
                    // The wait sits outside the try, so Release in the finally runs only after a
                    // slot was actually acquired. A cancellation while waiting throws without
                    // releasing.
                    await semaphore.WaitAsync(cancellationToken);
                    try
                    {
                        if (!flatDailyLookup.TryGetValue(candidate.DeepSkyObject.Id, out var flatDailyMinutes))
                        {
                            // Returning inside the try still runs the finally, so a skipped
                            // candidate counts toward progress and frees its slot.
                            return;
                        }

                        var exactEntry = await GetOrCalculatePersistedExactSeasonalMinutesAsync(
                            candidate.DeepSkyObject,
                            observatory,
                            observatorySignature,
                            anchorDate,
                            requestedDays,
                            exactNightWindows,
                            flatDailyMinutes,
                            thresholdMinutes,
                            persistedExactLookup,
                            newlyCalculatedExactEntries,
                            cancellationToken);

                        if (exactEntry.TotalMinutes >= thresholdMinutes)
                        {
                            exactResults.Add(new OfflineDeepSkyObjectQueryWrapper
                            {
                                DeepSkyObject = candidate.DeepSkyObject,
                                Name = candidate.Name,
                                ExactMatchRank = candidate.ExactMatchRank,
                                RelevanceScore = candidate.RelevanceScore,
                                ObservableMinutes = exactEntry.TotalMinutes,
                                NextObservableDate = GetNextObservableDate(anchorDate, exactEntry.NextObservableDayOffset),
                            });
                        }
                    }
                    finally
                    {
                        // Tasks finish concurrently, so the count is incremented atomically. The
                        // returned value is used instead of rereading the shared variable, so each
                        // count from 1 to total is seen exactly once.
                        var completed = Interlocked.Increment(ref processedCandidates);
                        if (completed == 1 || completed % 8 == 0 || completed == totalCandidates)
                        {
                            UpdateSeasonalExactRefinementStatus(observatorySignature, anchorDate, requestedDays,
                                completed, totalCandidates,
                                "Refining seasonal results for custom horizon...");
                        }

                        semaphore.Release();
                    }
                });

                // If any task throws, this await throws, and the write-back and ready status below
                // are skipped. Control passes to the matching catch.
                await Task.WhenAll(tasks);

                if (!newlyCalculatedExactEntries.IsEmpty)
                {
                    await PersistSeasonalExactMinutesLookupAsync(observatorySignature, anchorDate, requestedDays, persistedExactLookup, cancellationToken);
                }

                if (!IsSeasonalCacheBuildActiveForSignature(observatorySignature))
                {
                    _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
                    {
                        IsBuilding = false,
                        IsReady = true,
                        ProgressPercent = 100,
                        Message = "Custom-horizon cache ready.",
                        ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                        ObservatorySignature = observatorySignature,
                        ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                        CoverageStartDate = anchorDate,
                        CoverageEndDate = anchorDate.AddDays(requestedDays - 1),
                        UpdatedAtUtc = DateTime.UtcNow,
                    });
                }

                return exactResults.ToList();
            }
            catch (OperationCanceledException)
            {
                // Records the cancellation only when no build for this signature owns the status,
                // then rethrows so the caller still sees the cancellation.
                if (!IsSeasonalCacheBuildActiveForSignature(observatorySignature))
                {
                    _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
                    {
                        IsBuilding = false,
                        IsReady = false,
                        WasCancelled = true,
                        ProgressPercent = 0,
                        Message = "Custom-horizon seasonal refinement cancelled.",
                        ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                        ObservatorySignature = observatorySignature,
                        ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                        CoverageStartDate = anchorDate,
                        CoverageEndDate = anchorDate.AddDays(requestedDays - 1),
                        UpdatedAtUtc = DateTime.UtcNow,
                    });
                }

                throw;
            }
            catch (Exception ex)
            {
                // Records ex.Message as the error for other failures, under the same ownership
                // check, and rethrows.
                if (!IsSeasonalCacheBuildActiveForSignature(observatorySignature))
                {
                    _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
                    {
                        IsBuilding = false,
                        IsReady = false,
                        ProgressPercent = 0,
                        Message = "Custom-horizon seasonal refinement failed.",
                        ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                        ObservatorySignature = observatorySignature,
                        ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                        CoverageStartDate = anchorDate,
                        CoverageEndDate = anchorDate.AddDays(requestedDays - 1),
                        ErrorMessage = ex.Message,
                        UpdatedAtUtc = DateTime.UtcNow,
                    });
                }

                throw;
            }
        }

        /// <summary>
        /// Posts an in-progress refinement status unless a cache build for this signature is
        /// active. In that case the build's own progress is left untouched.
        /// </summary>
        private void UpdateSeasonalExactRefinementStatus(
            string observatorySignature,
            DateTime anchorDate,
            int requestedDays,
            int processedCandidates,
            int totalCandidates,
            string message)
        {
            if (IsSeasonalCacheBuildActiveForSignature(observatorySignature))
            {
                return;
            }

            // A total of zero yields 0 and avoids a division by zero. Otherwise the percent is
            // rounded and clamped to 99: for example, 1 of 3 gives 33, and 40 of 40 gives 99. Only
            // the final ready status shows 100.
            var progressPercent = totalCandidates <= 0
                ? 0
                : Math.Clamp((int)Math.Round(processedCandidates / (double)totalCandidates * 100), 0, 99);
            // Start time and estimated completion come from the build timing helper for this
            // signature, based on the current percent.
            var (buildStartedAtUtc, estimatedCompletionUtc) = GetSeasonalBuildTiming(observatorySignature, progressPercent);

            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = true,
                IsReady = false,
                ProgressPercent = progressPercent,
                BuildStartedAtUtc = buildStartedAtUtc,
                EstimatedCompletionUtc = estimatedCompletionUtc,
                Message = $"{message} ({processedCandidates:N0}/{Math.Max(totalCandidates, 1):N0})",
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature),
                CoverageStartDate = anchorDate,
                CoverageEndDate = anchorDate.AddDays(requestedDays - 1),
                UpdatedAtUtc = DateTime.UtcNow,
            });
        }

        /// <summary>
        /// Persisted entries that reach the threshold win over any calculation and are also copied
        /// into the in-memory cache. Fresh results that reach the threshold go into both the
        /// persisted lookup and the new-entries set, which tells the caller that a write-back is needed.
        /// </summary>
        private async Task<SeasonalExactObservabilityEntry> GetOrCalculatePersistedExactSeasonalMinutesAsync(
            OfflineDeepSkyObject dso,
            ObservatoryDto observatory,
            string observatorySignature,
            DateTime anchorDate,
            int requestedDays,
            List<SeasonalNightWindow> exactNightWindows,
            ushort[] flatDailyMinutes,
            int thresholdMinutes,
            ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry> persistedExactLookup,
            ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry> newlyCalculatedExactMinutes,
            CancellationToken cancellationToken)
        {
            // A persisted entry below the current threshold is ignored and recalculated. Stored
            // totals are always complete sums over all nights, because the calculation only stops
            // early when the threshold has become unreachable.
            if (persistedExactLookup.TryGetValue(dso.Id, out var persistedExactMinutes) && persistedExactMinutes.TotalMinutes >= thresholdMinutes)
            {
                // Copies the persisted hit into the in-memory cache, so later calls in this
                // session return from memory.
                _seasonalExactMinutesCache[BuildSeasonalExactMinutesCacheKey(observatorySignature, anchorDate, requestedDays, dso.Id)] = persistedExactMinutes;
                return persistedExactMinutes;
            }

            var calculatedExactMinutes = await GetOrCalculateExactSeasonalMinutesAsync(
                dso,
                observatory,
                observatorySignature,
                anchorDate,
                requestedDays,
                exactNightWindows,
                flatDailyMinutes,
                thresholdMinutes,
                cancellationToken);

            // Results below the threshold are not stored in either layer, so they are calculated
            // again on the next query.
            if (calculatedExactMinutes.TotalMinutes >= thresholdMinutes)
            {
                persistedExactLookup[dso.Id] = calculatedExactMinutes;
                newlyCalculatedExactMinutes[dso.Id] = calculatedExactMinutes;
            }
            return calculatedExactMinutes;
        }

        /// <summary>
        /// In-memory layer: reuses a cached entry that meets the current threshold, and otherwise
        /// runs the night-by-night calculation.
        /// </summary>
        private async Task<SeasonalExactObservabilityEntry> GetOrCalculateExactSeasonalMinutesAsync(
            OfflineDeepSkyObject dso,
            ObservatoryDto observatory,
            string observatorySignature,
            DateTime anchorDate,
            int requestedDays,
            List<SeasonalNightWindow> exactNightWindows,
            ushort[] flatDailyMinutes,
            int thresholdMinutes,
            CancellationToken cancellationToken)
        {
            var cacheKey = BuildSeasonalExactMinutesCacheKey(observatorySignature, anchorDate, requestedDays, dso.Id);
            // Uses the same threshold rule as the persisted layer: a cached total below the
            // current threshold does not count as a hit.
            if (_seasonalExactMinutesCache.TryGetValue(cacheKey, out var cachedExactMinutes) && cachedExactMinutes.TotalMinutes >= thresholdMinutes)
            {
                return cachedExactMinutes;
            }

            var calculatedExactMinutes = await CalculateExactSeasonalObservableMinutesAsync(
                dso,
                observatory,
                exactNightWindows,
                flatDailyMinutes,
                thresholdMinutes,
                cancellationToken);

            if (calculatedExactMinutes.TotalMinutes >= thresholdMinutes)
            {
                _seasonalExactMinutesCache[cacheKey] = calculatedExactMinutes;
            }
            return calculatedExactMinutes;
        }

        /// <summary>
        /// Walks the nights in order, treating flatDailyMinutes[i] as an upper bound on night i.
        /// Night indexes are used directly on the flat array, so that array must be at least as
        /// long as exactNightWindows. NextObservableDayOffset stays -1 when no night has any
        /// minutes.
        /// </summary>
        private async Task<SeasonalExactObservabilityEntry> CalculateExactSeasonalObservableMinutesAsync(
            OfflineDeepSkyObject dso,
            ObservatoryDto observatory,
            List<SeasonalNightWindow> exactNightWindows,
            ushort[] flatDailyMinutes,
            int thresholdMinutes,
            CancellationToken cancellationToken)
        {
            var exactTotalMinutes = 0;
            var nextObservableDayOffset = -1;
            // Starts as the sum of all flat bounds. After each night's subtraction, it covers only
            // the nights that come later.
            var remainingFlatUpperBoundMinutes = flatDailyMinutes.Sum(minutes => (int)minutes);

            for (var nightIndex = 0; nightIndex < exactNightWindows.Count; nightIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var flatUpperBoundMinutes = flatDailyMinutes[nightIndex];
                remainingFlatUpperBoundMinutes -= flatUpperBoundMinutes;

                // A night whose flat bound is zero counts as nothing, and the exact service is not
                // called for it.
                if (flatUpperBoundMinutes <= 0)
                {
                    // Stops once even the best case cannot reach the threshold. Example: threshold
                    // 120, exact total so far 30, and remaining bound 60 gives 90, which is below
                    // 120, so the method returns 30.
                    if (exactTotalMinutes + remainingFlatUpperBoundMinutes < thresholdMinutes)
                    {
                        return new SeasonalExactObservabilityEntry
                        {
                            TotalMinutes = exactTotalMinutes,
                            NextObservableDayOffset = nextObservableDayOffset,
                        };
                    }

                    continue;
                }

                var nightWindow = exactNightWindows[nightIndex];
                // Exact minutes for this night's window, stepped by SeasonalObservabilityTimeStep
                // at the object's right ascension and declination for this observatory.
                var observableMinutes = await _imagingPossibilitiesService.CalculateObservableMinutes(
                    nightWindow.StartUtc,
                    nightWindow.EndUtc,
                    SeasonalObservabilityTimeStep,
                    null,
                    null,
                    dso.RightAscension,
                    dso.Declination,
                    observatory,
                    cancellationToken);

                // Records the first night with any observable minutes as an offset from the anchor
                // date.
                if (nextObservableDayOffset < 0 && observableMinutes > 0)
                {
                    nextObservableDayOffset = nightIndex;
                }

                exactTotalMinutes += observableMinutes;

                // Rechecks the bound after adding this night's minutes. Returning here always
                // gives a total below the threshold, so the callers do not store it.
                if (exactTotalMinutes + remainingFlatUpperBoundMinutes < thresholdMinutes)
                {
                    return new SeasonalExactObservabilityEntry
                    {
                        TotalMinutes = exactTotalMinutes,
                        NextObservableDayOffset = nextObservableDayOffset,
                    };
                }
            }

            // Reached only when every night was walked, so the total is the full exact sum.
            return new SeasonalExactObservabilityEntry
            {
                TotalMinutes = exactTotalMinutes,
                NextObservableDayOffset = nextObservableDayOffset,
            };
        }

        /// <summary>
        /// Joins signature, anchor date as yyyy-MM-dd, day count and object id with "|". The delete
        /// method relies on the signature followed by "|" as the key prefix.
        /// </summary>
        private static string BuildSeasonalExactMinutesCacheKey(string observatorySignature, DateTime anchorDate, int requestedDays, Guid dsoId)
        {
            return $"{observatorySignature}|{anchorDate:yyyy-MM-dd}|{requestedDays}|{dsoId}";
        }

        /// <summary>
        /// In Blazor WebAssembly this returns 1, which sends refinement down the sequential branch.
        /// Otherwise it uses the processor count capped at 6: 4 cores give 4, and 16 cores give 6.
        /// </summary>
        private int GetSeasonalExactRefinementParallelism()
        {
            if (_isBlazorWasm)
            {
                return 1;
            }

            return Math.Min(Environment.ProcessorCount, 6);
        }

        /// <summary>
        /// Same rule as refinement, but capped at 8 instead of 6.
        /// </summary>
        private int GetSeasonalCacheBuildParallelism()
        {
            if (_isBlazorWasm)
            {
                return 1;
            }

            return Math.Min(Environment.ProcessorCount, 8);
        }

        /// <summary>
        /// Normalizes the day count, builds the signature from an empty search filter, takes the
        /// anchor date from the observatory, and defaults the build options. It then hands off to
        /// StartSeasonalObservabilityCacheBuild, which is called without await.
        /// </summary>
        public async Task QueueSeasonalObservabilityCacheBuildAsync(
            ObservatoryDto observatory,
            int coverageDays,
            SeasonalObservabilityBuildOptions? buildOptions = null,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(observatory);

            var normalizedCoverageDays = NormalizeSeasonalCoverageDays(coverageDays);
            var filterDto = new DeepSkyObjectSearchFilterDto();
            var observatorySignature = await BuildSeasonalObservabilitySignatureAsync(filterDto, observatory);
            var anchorDate = GetSeasonalAnchorDate(observatory);
            var effectiveBuildOptions = buildOptions ?? new SeasonalObservabilityBuildOptions();

            // The token is checked only here, after the signature is built. It is not passed on to
            // the build.
            cancellationToken.ThrowIfCancellationRequested();
            StartSeasonalObservabilityCacheBuild(
                filterDto,
                observatory,
                observatorySignature,
                anchorDate,
                normalizedCoverageDays,
                observatory.HasCustomHorizon(),
                effectiveBuildOptions.IncludeMoonPhase,
                effectiveBuildOptions.IncludeMoonDistance);
        }

        /// <summary>
        /// Returns null when no cache envelope exists for this observatory's signature. Coverage
        /// dates are parsed through TryParseSeasonalDate, so either date may be null.
        /// </summary>
        public async Task<SeasonalObservabilityCacheInfo?> GetSeasonalObservabilityCacheInfoAsync(
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(observatory);
            cancellationToken.ThrowIfCancellationRequested();

            // An empty filter gives the same signature that builds use, so this reads the
            // observatory-wide cache.
            var observatorySignature = await BuildSeasonalObservabilitySignatureAsync(new DeepSkyObjectSearchFilterDto(), observatory);
            var cacheEnvelope = await GetSeasonalObservabilityCacheAsync(observatorySignature);
            if (cacheEnvelope == null)
            {
                return null;
            }

            return new SeasonalObservabilityCacheInfo
            {
                ObservatorySignature = observatorySignature,
                CoverageStartDate = TryParseSeasonalDate(cacheEnvelope.CoverageStartDate),
                CoverageEndDate = TryParseSeasonalDate(cacheEnvelope.CoverageEndDate),
                GeneratedAtUtc = cacheEnvelope.GeneratedAtUtc,
                DayCount = cacheEnvelope.DayCount,
                EntryCount = cacheEnvelope.EntryCount,
                UsesCustomHorizon = cacheEnvelope.UsesCustomHorizon,
                UsesPreciseSteppedEvaluation = cacheEnvelope.UsesPreciseSteppedEvaluation,
                IncludesMoonPhase = cacheEnvelope.IncludesMoonPhase,
                IncludesMoonDistance = cacheEnvelope.IncludesMoonDistance,
            };
        }

        /// <summary>
        /// Cancels a running build for this signature first. It then removes local metadata,
        /// in-memory entries, sync flags and backend entries, clears the search caches, and posts a
        /// deleted status.
        /// </summary>
        public async Task DeleteSeasonalObservabilityCacheAsync(
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(observatory);
            cancellationToken.ThrowIfCancellationRequested();

            var observatorySignature = await BuildSeasonalObservabilitySignatureAsync(new DeepSkyObjectSearchFilterDto(), observatory);
            var metadataKey = BuildSeasonalObservabilityMetadataKey(observatorySignature);
            // The trailing ":" keeps one signature from matching another that merely starts with
            // the same characters.
            var exactMetadataPrefix = $"{SeasonalExactObservabilityCacheMetadataKeyPrefix}{observatorySignature}:";
            var backendKey = BuildSeasonalObservabilityBackendStorageKey(observatorySignature);
            // Backend storage keys carry "__cache__:" in front of the same exact-metadata prefix.
            var exactBackendPrefix = $"__cache__:{SeasonalExactObservabilityCacheMetadataKeyPrefix}{observatorySignature}:";

            if (IsSeasonalCacheBuildActiveForSignature(observatorySignature))
            {
                CancelSeasonalObservabilityCacheBuild();
            }

            await InvokeJsVoidAsync("removeDsoMetadataValue", metadataKey);
            await InvokeJsVoidAsync("removeDsoMetadataValuesByPrefix", exactMetadataPrefix);

            if (_seasonalCacheEnvelopeCache != null && string.Equals(_seasonalCacheEnvelopeCache.ObservatorySignature, observatorySignature, StringComparison.Ordinal))
            {
                _seasonalCacheEnvelopeCache = null;
            }

            // The matching keys are copied into a list first, so entries can be removed while
            // looping.
            foreach (var key in _seasonalExactMinutesCache.Keys.Where(key => key.StartsWith($"{observatorySignature}|", StringComparison.Ordinal)).ToList())
            {
                _seasonalExactMinutesCache.TryRemove(key, out _);
            }

            foreach (var key in _seasonalExactLookupCache.Keys.Where(key => key.StartsWith(exactMetadataPrefix, StringComparison.Ordinal)).ToList())
            {
                _seasonalExactLookupCache.TryRemove(key, out _);
            }

            // Mark backend sync as attempted so stale cache entries are never re-downloaded.
            _seasonalBackendSyncAttempted[backendKey] = true;
            // Flags the exact-result backend keys already tracked, so those entries are not
            // downloaded again either.
            foreach (var key in _seasonalExactBackendSyncAttempted.Keys.Where(key => key.StartsWith(exactBackendPrefix, StringComparison.Ordinal)).ToList())
            {
                _seasonalExactBackendSyncAttempted[key] = true;
            }

            // Delete cache entries on the backend so they are not re-downloaded on next load.
            var allEntries = await TryGetAllUserKeyStorageEntriesAsync();
            // Matches the envelope key exactly, and the exact-result keys by prefix.
            foreach (var entry in allEntries.Where(entry =>
                string.Equals(entry.Key, backendKey, StringComparison.Ordinal) ||
                entry.Key.StartsWith(exactBackendPrefix, StringComparison.Ordinal)).ToList())
            {
                // A cancellation here leaves the earlier backend deletions in place.
                cancellationToken.ThrowIfCancellationRequested();
                await TryDeleteUserKeyStorageEntryAsync(entry.Id);
                // Also flags backend keys that had not been tracked in memory before.
                _seasonalExactBackendSyncAttempted[entry.Key] = true;
            }

            // Drops the cached search and the last filter, so the next search does not reuse
            // results built on the deleted cache.
            _latestSearchCache = null;
            _lastSearchFilter = null;
            // Posted without an ownership check, with both coverage dates cleared.
            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = false,
                IsReady = false,
                WasCancelled = false,
                ProgressPercent = 0,
                Message = "Seasonal cache deleted.",
                ObservatoryId = observatory.Id,
                ObservatorySignature = observatorySignature,
                ObservatoryName = observatory.Name,
                CoverageStartDate = null,
                CoverageEndDate = null,
                UpdatedAtUtc = DateTime.UtcNow,
            });
        }

        /// <summary>
        /// Returns cached per-day imaging data for one object, clipped to the cache's coverage. It
        /// returns an empty dictionary whenever no usable envelope or no overlapping days exist.
        /// </summary>
        public async Task<IReadOnlyDictionary<DateTime, SeasonalCachedImagingDay>> GetCachedImagingDayLookupAsync(
            DeepSkyObjectDto dso,
            ObservatoryDto observatory,
            DateTime startDate,
            DateTime endDate,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(dso);
            ArgumentNullException.ThrowIfNull(observatory);
            cancellationToken.ThrowIfCancellationRequested();

            // A reversed range returns empty before any storage access.
            if (endDate.Date < startDate.Date)
            {
                return new Dictionary<DateTime, SeasonalCachedImagingDay>();
            }

            var observatorySignature = await BuildSeasonalObservabilitySignatureAsync(new DeepSkyObjectSearchFilterDto(), observatory);
            var cacheEnvelope = await GetSeasonalObservabilityCacheAsync(observatorySignature);

            DateTime? coverageStart = cacheEnvelope == null
                ? null
                : TryParseSeasonalDate(cacheEnvelope.CoverageStartDate);
            DateTime? coverageEnd = cacheEnvelope == null
                ? null
                : TryParseSeasonalDate(cacheEnvelope.CoverageEndDate);

            // Downloads only when there is no local envelope, or when the requested range lies
            // entirely outside the local coverage. Example: coverage on days 1 to 30 and a request
            // for days 40 to 50 triggers a download. Partial overlap, or coverage dates that
            // cannot be parsed, does not.
            var needsNightlyCacheBackendDownload = cacheEnvelope == null
                || (coverageStart.HasValue
                    && coverageEnd.HasValue
                    && (endDate.Date < coverageStart.Value.Date
                        || startDate.Date > coverageEnd.Value.Date));

            if (needsNightlyCacheBackendDownload)
            {
                var downloadedCacheEnvelope = await TryDownloadSeasonalObservabilityCacheFromBackendAsync(observatorySignature);
                // A failed download keeps the local envelope, if there is one.
                if (downloadedCacheEnvelope != null)
                {
                    cacheEnvelope = downloadedCacheEnvelope;
                    coverageStart = TryParseSeasonalDate(cacheEnvelope.CoverageStartDate);
                    coverageEnd = TryParseSeasonalDate(cacheEnvelope.CoverageEndDate);
                }
            }

            if (cacheEnvelope == null)
            {
                return new Dictionary<DateTime, SeasonalCachedImagingDay>();
            }

            // An observatory with a custom horizon rejects an envelope built without one. The
            // opposite case is accepted.
            if (observatory.HasCustomHorizon() && !cacheEnvelope.UsesCustomHorizon)
            {
                return new Dictionary<DateTime, SeasonalCachedImagingDay>();
            }

            if (!coverageStart.HasValue || !coverageEnd.HasValue)
            {
                return new Dictionary<DateTime, SeasonalCachedImagingDay>();
            }

            // Clips the request to the coverage: coverage on days 10 to 40 and a request for days
            // 5 to 20 gives days 10 to 20.
            var effectiveStartDate = startDate.Date < coverageStart.Value.Date ? coverageStart.Value.Date : startDate.Date;
            var effectiveEndDate = endDate.Date > coverageEnd.Value.Date ? coverageEnd.Value.Date : endDate.Date;
            if (effectiveEndDate < effectiveStartDate)
            {
                return new Dictionary<DateTime, SeasonalCachedImagingDay>();
            }

            return BuildCachedImagingDayLookup(cacheEnvelope, dso.Id, effectiveStartDate, effectiveEndDate);
        }

        /// <summary>
        /// The build token is cancelled under the build lock. The current search token is cancelled
        /// outside it. Both are skipped when null.
        /// </summary>
        public void CancelSeasonalObservabilityCacheBuild()
        {
            lock (_seasonalCacheBuildSync)
            {
                _seasonalCacheBuildCancellation?.Cancel();
            }

            _currentSearchCancellation?.Cancel();
        }
    }
}
