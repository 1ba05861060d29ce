/*
 * Builds and stores, in the background, a per-day observability cache of the offline deep-sky
 * catalog for one observatory, and reports its progress through session data.
 * StartSeasonalObservabilityCacheBuild either keeps a running build that already covers the
 * request or cancels it and launches a new one, sharing the build's signature, coverage and option
 * flags through fields guarded by _seasonalCacheBuildSync. The background method loads the
 * catalog, publishes start, finish, cancel or failure status, and hands the work to
 * BuildSeasonalObservabilityCacheAsync. That method resumes from the last completed day and
 * persists a partial envelope after each day, so a cancelled run keeps the days it finished. The
 * remaining helpers derive storage keys, the queried date range, next observable dates, diagnostic
 * logs and flat-horizon visible minutes.
 */
using System.Text.Json;
using Blazor.Model.SessionData;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.Offline;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <summary>
    /// Returns at once without awaiting the build. The resulting task is kept in
    /// _seasonalCacheBuildTask so that later calls can decide whether to reuse it.
    /// </summary>
    private void StartSeasonalObservabilityCacheBuild(
        DeepSkyObjectSearchFilterDto filterDto,
        ObservatoryDto observatory,
        string observatorySignature,
        DateTime anchorDate,
        int coverageDays,
        bool buildExactCustomHorizon = false,
        bool includeMoonPhase = false,
        bool includeMoonDistance = false)
    {
        // Exact custom-horizon evaluation is used only when the caller asks for it and the
        // observatory actually has a custom horizon.
        var usesExactCustomHorizon = buildExactCustomHorizon && observatory.HasCustomHorizon();
        var usesMoonDistance = includeMoonDistance;
        // Moon distance forces moon phase on, so a request for distance alone still builds phase
        // data.
        var usesMoonPhase = includeMoonPhase || usesMoonDistance;

        lock (_seasonalCacheBuildSync)
        {
            // The running build is reused only if it is unfinished, has the same signature under
            // ordinal comparison, covers at least as many days, and already includes every
            // requested option. Example: a 90-day build with moon phase is running; a 30-day
            // request without moon data returns here, but a 120-day request or one that adds moon
            // distance restarts the build.
            if (_seasonalCacheBuildTask is { IsCompleted: false } &&
                string.Equals(_seasonalCacheBuildSignature, observatorySignature, StringComparison.Ordinal) &&
                _seasonalCacheBuildCoverageDays >= coverageDays &&
                (!usesExactCustomHorizon || _seasonalCacheBuildUsesExactCustomHorizon) &&
                (!usesMoonPhase || _seasonalCacheBuildIncludesMoonPhase) &&
                (!usesMoonDistance || _seasonalCacheBuildIncludesMoonDistance))
            {
                return;
            }

            // The old build is cancelled through its token but is not awaited. It ends through its
            // OperationCanceledException handler while the new build starts.
            _seasonalCacheBuildCancellation?.Cancel();
            _seasonalCacheBuildCancellation?.Dispose();
            _seasonalCacheBuildCancellation = new CancellationTokenSource();
            // These fields describe the build now starting and are what the reuse check above
            // compares against on later calls.
            _seasonalCacheBuildSignature = observatorySignature;
            _seasonalCacheBuildCoverageDays = coverageDays;
            _seasonalCacheBuildUsesExactCustomHorizon = usesExactCustomHorizon;
            _seasonalCacheBuildIncludesMoonPhase = usesMoonPhase;
            _seasonalCacheBuildIncludesMoonDistance = usesMoonDistance;
            // The token is read while the lock is still held, so it belongs to the source that was
            // just created.
            var buildToken = _seasonalCacheBuildCancellation.Token;
            // Under WebAssembly the build method is called directly instead of through Task.Run.
            // It then relies on the per-day Task.Yield further down to give up control between
            // days.
            if (_isBlazorWasm)
            {
                // The build receives the result of DeepCopy rather than the caller's filter
                // instance.
                _seasonalCacheBuildTask = BuildSeasonalObservabilityCacheInBackgroundAsync(
                    filterDto.DeepCopy()!,
                    observatory,
                    observatorySignature,
                    anchorDate,
                    coverageDays,
                    usesExactCustomHorizon,
                    usesMoonPhase,
                    usesMoonDistance,
                    buildToken);
                return;
            }

            // Because the token is also passed to Task.Run, a cancellation that arrives before the
            // delegate starts means the build never runs.
            _seasonalCacheBuildTask = Task.Run(() => BuildSeasonalObservabilityCacheInBackgroundAsync(
                filterDto.DeepCopy()!,
                observatory,
                observatorySignature,
                anchorDate,
                coverageDays,
                usesExactCustomHorizon,
                usesMoonPhase,
                usesMoonDistance,
                buildToken), buildToken);
        }
    }

    /// <summary>
    /// Every exception is turned into a status update and none is rethrown, so the stored task
    /// never faults. Cancellation gets its own status that reflects whatever partial envelope was
    /// persisted.
    /// </summary>
    private async Task BuildSeasonalObservabilityCacheInBackgroundAsync(
        DeepSkyObjectSearchFilterDto filterDto,
        ObservatoryDto observatory,
        string observatorySignature,
        DateTime anchorDate,
        int coverageDays,
        bool usesExactCustomHorizon,
        bool includeMoonPhase,
        bool includeMoonDistance,
        CancellationToken cancellationToken)
    {
        try
        {
            var allObjects = await GetAllDsoObjectsAsync();
            // With an empty catalog the method publishes a not-ready status and persists nothing.
            if (!allObjects.Any())
            {
                _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
                {
                    IsBuilding = false,
                    IsReady = false,
                    ProgressPercent = 0,
                    Message = "No offline DSO catalog available for seasonal cache.",
                    ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                    ObservatorySignature = observatorySignature,
                    ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                    UpdatedAtUtc = DateTime.UtcNow
                });
                return;
            }

            // Timing is requested with zero completed days, because no day has been processed yet
            // when the starting status is published.
            var (initialStartedAtUtc, initialEstimatedCompletionUtc) = GetSeasonalBuildTiming(observatorySignature, 0);

            // The starting status comes from the requested parameters. For example, anchor March 1
            // with 90 coverage days gives a coverage end of May 29.
            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = true,
                IsReady = false,
                ProgressPercent = 0,
                Message = BuildSeasonalCacheStatusMessage(usesExactCustomHorizon, observatory.HasCustomHorizon(), includeMoonPhase, includeMoonDistance, null, coverageDays),
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                CoverageStartDate = anchorDate,
                CoverageEndDate = anchorDate.AddDays(coverageDays - 1),
                UsesCustomHorizon = usesExactCustomHorizon,
                UsesPreciseSteppedEvaluation = usesExactCustomHorizon || includeMoonDistance,
                IncludesMoonPhase = includeMoonPhase,
                IncludesMoonDistance = includeMoonDistance,
                BuildStartedAtUtc = initialStartedAtUtc,
                EstimatedCompletionUtc = initialEstimatedCompletionUtc,
                UpdatedAtUtc = DateTime.UtcNow
            });

            // This call may resume from days persisted earlier, so it can finish quickly when most
            // of the coverage already exists.
            var rebuiltEnvelope = await BuildSeasonalObservabilityCacheAsync(
                allObjects,
                filterDto,
                observatory,
                anchorDate,
                observatorySignature,
                coverageDays,
                usesExactCustomHorizon,
                includeMoonPhase,
                includeMoonDistance,
                cancellationToken);

            // The final envelope is persisted with true, unlike the per-day partial saves, which
            // pass false.
            await PersistSeasonalObservabilityEnvelopeAsync(observatorySignature, rebuiltEnvelope, true);

            // The ready status takes its flags and dates from the built envelope, not from the
            // requested options, so it describes what was actually stored.
            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = false,
                IsReady = true,
                ProgressPercent = 100,
                Message = BuildSeasonalCacheReadyMessage(rebuiltEnvelope.UsesCustomHorizon, rebuiltEnvelope.IncludesMoonPhase, rebuiltEnvelope.IncludesMoonDistance),
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                CoverageStartDate = TryParseSeasonalDate(rebuiltEnvelope.CoverageStartDate),
                CoverageEndDate = TryParseSeasonalDate(rebuiltEnvelope.CoverageEndDate),
                UsesCustomHorizon = rebuiltEnvelope.UsesCustomHorizon,
                UsesPreciseSteppedEvaluation = rebuiltEnvelope.UsesPreciseSteppedEvaluation,
                IncludesMoonPhase = rebuiltEnvelope.IncludesMoonPhase,
                IncludesMoonDistance = rebuiltEnvelope.IncludesMoonDistance,
                UpdatedAtUtc = DateTime.UtcNow
            });
        }
        catch (OperationCanceledException)
        {
            // After cancellation the stored envelope is read back, which holds the last per-day
            // partial save, if there was one.
            var existingEnvelope = await GetSeasonalObservabilityCacheAsync(observatorySignature);
            var completedCoverageEndDate = TryParseSeasonalDate(existingEnvelope?.CoverageEndDate);
            var completedCoverageStartDate = TryParseSeasonalDate(existingEnvelope?.CoverageStartDate);
            // Progress is the span from the anchor to the stored end date, inclusive, divided by
            // the requested coverage and capped at 99. Example: anchor March 1, stored end March
            // 30, coverage 90 gives 30/90, which is 33 percent.
            var progressPercent = completedCoverageStartDate.HasValue && completedCoverageEndDate.HasValue && coverageDays > 0
                ? Math.Clamp((int)Math.Round(((completedCoverageEndDate.Value.Date - anchorDate.Date).Days + 1d) / coverageDays * 100d), 0, 99)
                : 0;

            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = false,
                IsReady = existingEnvelope is { DayCount: > 0 },
                WasCancelled = true,
                ProgressPercent = progressPercent,
                Message = existingEnvelope is { DayCount: > 0 }
                    ? "Seasonal cache build cancelled. Partial coverage was kept."
                    : "Seasonal cache build cancelled.",
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                CoverageStartDate = completedCoverageStartDate,
                CoverageEndDate = completedCoverageEndDate,
                UsesCustomHorizon = existingEnvelope?.UsesCustomHorizon ?? usesExactCustomHorizon,
                UsesPreciseSteppedEvaluation = existingEnvelope?.UsesPreciseSteppedEvaluation ?? (usesExactCustomHorizon || includeMoonDistance),
                IncludesMoonPhase = existingEnvelope?.IncludesMoonPhase ?? includeMoonPhase,
                IncludesMoonDistance = existingEnvelope?.IncludesMoonDistance ?? includeMoonDistance,
                UpdatedAtUtc = DateTime.UtcNow
            });
        }
        catch (Exception ex)
        {
            // Any other failure resets progress and readiness and exposes only the exception
            // message.
            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = false,
                IsReady = false,
                ProgressPercent = 0,
                Message = "Seasonal cache build failed.",
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                ErrorMessage = ex.Message,
                UpdatedAtUtc = DateTime.UtcNow
            });
        }
    }

    /// <summary>
    /// Computes the envelope day by day, resuming at the CompletedDays reported by
    /// InitializeSeasonalBuildStateAsync. After every day it persists the envelope and publishes
    /// progress.
    /// </summary>
    private async Task<SeasonalObservabilityCacheEnvelope> BuildSeasonalObservabilityCacheAsync(
        List<OfflineDeepSkyObject> allObjects,
        DeepSkyObjectSearchFilterDto filterDto,
        ObservatoryDto observatory,
        DateTime anchorDate,
        string observatorySignature,
        int coverageDays,
        bool usesExactCustomHorizon,
        bool includeMoonPhase,
        bool includeMoonDistance,
        CancellationToken cancellationToken)
    {
        var usesCustomHorizon = observatory.HasCustomHorizon();
        // A minimum altitude set on the filter's observation window takes precedence over the
        // observatory's effective minimum.
        var minAltitude = GetSeasonalMinimumAltitude(filterDto, observatory);
        var buildState = await InitializeSeasonalBuildStateAsync(
            allObjects,
            observatorySignature,
            anchorDate,
            coverageDays,
            usesExactCustomHorizon,
            includeMoonPhase,
            includeMoonDistance,
            cancellationToken);
        var startingCompletedDays = buildState.CompletedDays;
        // This counts only the days left for this run, so the time estimate covers the resumed
        // portion and not the days built earlier.
        var totalDaysToProcessThisRun = Math.Max(0, buildState.TargetDayCount - startingCompletedDays);
        // When the stored state already reaches the target, the envelope is returned without any
        // computation.
        if (buildState.CompletedDays >= buildState.TargetDayCount)
        {
            return BuildSeasonalObservabilityEnvelope(allObjects, observatorySignature, buildState);
        }

        // The start diagnostics are logged only for stepped evaluation, at warning level.
        if (buildState.RequiresExactSteppedEvaluation)
        {
            _logger.LogWarning(
                "[Seasonal Cache Calc Debug] Start Observatory={Observatory} CoverageStart={CoverageStart} CompletedDays={CompletedDays} TargetDays={TargetDays} UsesCustomHorizon={UsesCustomHorizon}",
                observatory.Name,
                buildState.CoverageStartDate.ToString("yyyy-MM-dd"),
                buildState.CompletedDays,
                buildState.TargetDayCount,
                buildState.UsesCustomHorizon);
        }

        // dayIndex doubles as the offset from CoverageStartDate and as the slot index in the
        // per-day arrays of the build state.
        for (var dayIndex = buildState.CompletedDays; dayIndex < buildState.TargetDayCount; dayIndex++)
        {
            // Cancellation is checked once per day and is also passed into the per-day
            // calculations.
            cancellationToken.ThrowIfCancellationRequested();
            var dayUtc = buildState.CoverageStartDate.AddDays(dayIndex);
            var nightWindow = await BuildSeasonalNightWindowAsync(observatory, dayUtc, cancellationToken);
            // The moon illumination array exists only when the build state carries it; otherwise
            // that step is skipped.
            if (buildState.MoonIlluminationByDay is not null)
            {
                buildState.MoonIlluminationByDay[dayIndex] = EncodeMoonIllumination(nightWindow.MoonIlluminationFraction);
            }
            // Stepped evaluation computes per-object night windows; the flat branch uses the
            // analytic hour-angle calculation.
            if (buildState.RequiresExactSteppedEvaluation)
            {
                await CalculateSeasonalNightWindowsForObjectsAsync(
                    nightWindow,
                    dayIndex,
                    allObjects,
                    observatory,
                    minAltitude,
                    buildState.IncludesMoonDistance,
                    buildState,
                    cancellationToken);
            }
            else
            {
                PopulateSeasonalFlatDayMetrics(
                    allObjects,
                    observatory,
                    nightWindow,
                    minAltitude,
                    buildState,
                    dayIndex,
                    cancellationToken);
            }
            // CompletedDays advances only after the day's metrics are filled in. A cancellation
            // during a day therefore loses that day, and the next run resumes at that day.
            buildState.CompletedDays = dayIndex + 1;

            // Each day is saved with false, so an interrupted run leaves a usable partial cache
            // behind.
            var partialEnvelope = BuildSeasonalObservabilityEnvelope(allObjects, observatorySignature, buildState);
            await PersistSeasonalObservabilityEnvelopeAsync(observatorySignature, partialEnvelope, false);

            // Progress is capped at 99 so that 100 is reported only by the caller after the final
            // save. Example: 45 of 90 days gives 50.
            var progressPercent = Math.Clamp((int)Math.Round(buildState.CompletedDays / (double)buildState.TargetDayCount * 100d), 0, 99);
            var completedDaysSinceResume = Math.Max(0, buildState.CompletedDays - startingCompletedDays);
            var (currentRunStartedAtUtc, currentRunEstimatedCompletionUtc) = GetSeasonalBuildTimingForCurrentRun(
                observatorySignature,
                completedDaysSinceResume,
                totalDaysToProcessThisRun);
            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = true,
                IsReady = true,
                ProgressPercent = progressPercent,
                BuildStartedAtUtc = currentRunStartedAtUtc,
                EstimatedCompletionUtc = currentRunEstimatedCompletionUtc,
                Message = BuildSeasonalCacheStatusMessage(
                    buildState.UsesCustomHorizon,
                    usesCustomHorizon,
                    buildState.IncludesMoonPhase,
                    buildState.IncludesMoonDistance,
                    buildState.CompletedDays,
                    buildState.TargetDayCount,
                    TryParseSeasonalDate(partialEnvelope.CoverageEndDate)),
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                CoverageStartDate = TryParseSeasonalDate(partialEnvelope.CoverageStartDate),
                CoverageEndDate = TryParseSeasonalDate(partialEnvelope.CoverageEndDate),
                UsesCustomHorizon = buildState.UsesCustomHorizon,
                UsesPreciseSteppedEvaluation = buildState.RequiresExactSteppedEvaluation,
                IncludesMoonPhase = buildState.IncludesMoonPhase,
                IncludesMoonDistance = buildState.IncludesMoonDistance,
                UpdatedAtUtc = DateTime.UtcNow
            });

            // Under WebAssembly the loop yields after each day so that other queued work can run
            // between days.
            if (_isBlazorWasm)
            {
                await Task.Yield();
            }
        }

        return BuildSeasonalObservabilityEnvelope(allObjects, observatorySignature, buildState);
    }

    private static string BuildSeasonalObservabilityMetadataKey(string observatorySignature)
    {
        // The metadata key is the fixed prefix followed directly by the signature, so one key
        // exists per observatory signature.
        return SeasonalObservabilityCacheMetadataKeyPrefix + observatorySignature;
    }

    private static string BuildSeasonalObservabilityBackendStorageKey(string observatorySignature)
    {
        // The backend storage key wraps the metadata key with a "__cache__:" prefix.
        return $"__cache__:{BuildSeasonalObservabilityMetadataKey(observatorySignature)}";
    }

    private static int NormalizeSeasonalCoverageDays(int? coverageDays)
    {
        // A null value takes the default, and the result is clamped into 1 through the maximum.
        // For example, 0 becomes 1.
        return Math.Clamp(coverageDays ?? SeasonalObservabilityDefaultCoverageDays, 1, SeasonalObservabilityMaxCoverageDays);
    }

    /// <summary>
    /// Returns the start and end dates in observatory-local days, the inclusive day count, and the
    /// end's offset from today.
    /// </summary>
    private static (DateTime StartDate, DateTime EndDate, int DayCount, int EndDayOffset) GetSeasonalObservabilityRange(
        DeepSkyObjectSearchFilterDto filterDto,
        ObservatoryDto observatory)
    {
        // "Today" is the observatory's local date, not the UTC date.
        var today = observatory.ConvertUtcToObservatoryTime(DateTime.UtcNow).Date;
        // An explicit range is used only when both the start and the end are set. Otherwise the
        // range runs from today over the filter's day count, or 90 days when that count is null,
        // and always at least 1 day.
        var hasExplicitRange = filterDto.SeasonalObservabilityStartDate.HasValue &&
                               filterDto.SeasonalObservabilityEndDate.HasValue;
        var startDate = hasExplicitRange
            ? filterDto.SeasonalObservabilityStartDate!.Value.Date
            : today;
        var endDate = hasExplicitRange
            ? filterDto.SeasonalObservabilityEndDate!.Value.Date
            : today.AddDays(Math.Max(1, filterDto.GetSeasonalObservabilityDays() ?? 90) - 1);

        // A start in the past is moved forward to today.
        if (startDate < today)
        {
            startDate = today;
        }

        if (endDate < startDate)
        {
            endDate = startDate;
        }

        // The end may lie no more than the maximum query days from today, counted inclusively from
        // today.
        var maxDatasetEnd = today.AddDays(SeasonalObservabilityMaxQueryDays - 1);
        if (endDate > maxDatasetEnd)
        {
            endDate = maxDatasetEnd;
        }

        // Example: today is March 1, with no explicit range and 30 days. The end is March 30, the
        // count is 30 and the end offset is 29.
        var dayCount = Math.Clamp((endDate - startDate).Days + 1, 1, SeasonalObservabilityMaxQueryDays);
        // The offset is measured from today, not from the start date.
        var endDayOffset = Math.Clamp((endDate - today).Days, 0, SeasonalObservabilityMaxQueryDays - 1);
        return (startDate, endDate, dayCount, endDayOffset);
    }

    /// <summary>
    /// Returns the anchor date plus the index of the first day with minutes above zero. It returns
    /// null when the list is null or every entry is zero; since the values are ushort, "&lt;= 0"
    /// only matches zero.
    /// </summary>
    private static DateTime? FindNextObservableDate(DateTime anchorDate, IReadOnlyList<ushort>? dailyMinutes)
    {
        if (dailyMinutes is null)
        {
            return null;
        }

        for (var dayOffset = 0; dayOffset < dailyMinutes.Count; dayOffset++)
        {
            if (dailyMinutes[dayOffset] <= 0)
            {
                continue;
            }

            return anchorDate.Date.AddDays(dayOffset);
        }

        return null;
    }

    /// <summary>
    /// Logs candidates that look inconsistent: those with positive minutes but no next date, or a
    /// next date 7 or more days after the range start. Candidates without a date sort last, and the
    /// list is truncated to the debug maximum.
    /// </summary>
    private void LogSeasonalNextObservableDiagnostics(
        ObservatoryDto observatory,
        SeasonalObservabilityCacheEnvelope cacheEnvelope,
        DateTime rangeStartDate,
        IReadOnlyList<OfflineDeepSkyObjectQueryWrapper> filteredCandidates,
        IReadOnlyDictionary<Guid, ushort[]>? seasonalDailyLookup)
    {
        if (filteredCandidates.Count == 0)
        {
            return;
        }

        var suspiciousEntries = filteredCandidates
            .Where(candidate =>
                !candidate.NextObservableDate.HasValue &&
                candidate.ObservableMinutes.GetValueOrDefault() > 0 ||
                candidate.NextObservableDate.HasValue &&
                (candidate.NextObservableDate.Value.Date - rangeStartDate.Date).Days >= 7)
            .OrderBy(candidate => candidate.NextObservableDate ?? DateTime.MaxValue)
            .Take(SeasonalNextObservableDebugMaxEntries)
            .ToList();

        if (!suspiciousEntries.Any())
        {
            return;
        }

        _logger.LogInformation(
            "[Seasonal NextObs Debug] Observatory={Observatory} HasCustomHorizon={HasCustomHorizon} CacheUsesCustomHorizon={CacheUsesCustomHorizon} CacheUsesPrecise={CacheUsesPrecise} Coverage={CoverageStart}->{CoverageEnd} RangeStart={RangeStart} SuspiciousCount={SuspiciousCount}/{FilteredCount}",
            observatory.Name,
            observatory.HasCustomHorizon(),
            cacheEnvelope.UsesCustomHorizon,
            cacheEnvelope.UsesPreciseSteppedEvaluation,
            cacheEnvelope.CoverageStartDate,
            cacheEnvelope.CoverageEndDate,
            rangeStartDate.ToString("yyyy-MM-dd"),
            suspiciousEntries.Count,
            filteredCandidates.Count);

        foreach (var candidate in suspiciousEntries)
        {
            // When the object has no entry in the lookup, dailyMinutes stays null, so the log
            // shows index -1, "none" and an empty sample.
            seasonalDailyLookup!.TryGetValue(candidate.DeepSkyObject.Id, out var dailyMinutes);
            var firstNonZeroIndex = FindFirstNonZeroIndex(dailyMinutes);
            // The first non-zero date is computed from rangeStartDate, which matches the logged
            // sample only if the daily array starts at that date.
            var firstNonZeroDate = firstNonZeroIndex < 0 ? "none" : rangeStartDate.Date.AddDays(firstNonZeroIndex).ToString("yyyy-MM-dd");
            var sample = dailyMinutes?.Take(SeasonalNextObservableDebugSampleDays).Select(minutes => minutes.ToString()).ToArray() ?? Array.Empty<string>();

            _logger.LogInformation(
                "[Seasonal NextObs Debug] DSO={Identifier} Name={Name} Next={NextDate} TotalMinutes={TotalMinutes} FirstNonZeroIndex={FirstNonZeroIndex} FirstNonZeroDate={FirstNonZeroDate} Sample=[{Sample}]",
                candidate.DeepSkyObject.Identifier,
                candidate.Name,
                candidate.NextObservableDate?.ToString("yyyy-MM-dd") ?? "null",
                candidate.ObservableMinutes.GetValueOrDefault(),
                firstNonZeroIndex,
                firstNonZeroDate,
                string.Join(",", sample));
        }
    }

    /// <summary>
    /// Works like FindNextObservableDate but returns the index itself, or -1 when the list is null
    /// or all zero.
    /// </summary>
    private static int FindFirstNonZeroIndex(IReadOnlyList<ushort>? dailyMinutes)
    {
        if (dailyMinutes is null)
        {
            return -1;
        }

        for (var index = 0; index < dailyMinutes.Count; index++)
        {
            if (dailyMinutes[index] > 0)
            {
                return index;
            }
        }

        return -1;
    }

    private static DateTime? GetNextObservableDate(DateTime anchorDate, int nextObservableDayOffset)
    {
        // A negative offset marks an object with no observable day in the range.
        if (nextObservableDayOffset < 0)
        {
            return null;
        }

        return anchorDate.Date.AddDays(nextObservableDayOffset);
    }

    private DateTime GetSeasonalAnchorDate(ObservatoryDto observatory)
    {
        // The anchor is the observatory-local date, so every day offset counts from the
        // observatory's own midnight.
        var today = observatory.ConvertUtcToObservatoryTime(DateTime.UtcNow).Date;
        return today;
    }

    private static double GetSeasonalMinimumAltitude(DeepSkyObjectSearchFilterDto filterDto, ObservatoryDto observatory)
    {
        return filterDto.ObservationWindow?.MinAltitudeOverride ?? observatory.GetEffectiveMinimumAltitude();
    }

    /// <summary>
    /// Estimates an object's visible minutes for one night against a flat horizon. It intersects
    /// the sidereal interval in which the object stays above the minimum altitude with the dark
    /// window, then converts the result to solar minutes.
    /// </summary>
    private static int CalculateFlatHorizonObservableMinutesForNight(
        double rightAscensionDegrees,
        double declinationDegrees,
        double observatoryLatitudeDegrees,
        double minimumAltitudeDegrees,
        SeasonalNightWindow nightWindow)
    {
        if (nightWindow.DarkMinutes <= 0)
        {
            return 0;
        }

        // A null window means the object never reaches the minimum altitude at this latitude.
        var maxHourAngleHours = TryCalculateHourAngleWindowHours(declinationDegrees, observatoryLatitudeDegrees, minimumAltitudeDegrees);
        if (maxHourAngleHours is null)
        {
            return 0;
        }

        // A half-width of 12 hours or more means the object stays above the altitude at every hour
        // angle, so the whole dark window counts.
        if (maxHourAngleHours.Value >= 12d)
        {
            return nightWindow.DarkMinutes;
        }

        // Right ascension is converted from degrees to hours by dividing by 15 before it is
        // normalized.
        var normalizedRa = NormalizeHours(rightAscensionDegrees / 15d);
        var startHours = nightWindow.StartLocalSiderealHours;
        // The night's end is passed through ExpandIntervalEnd together with the start, so the
        // night is compared as a single span.
        var endHours = ExpandIntervalEnd(startHours, nightWindow.EndLocalSiderealHours);
        var siderealOverlapHours = 0d;

        // The visibility interval RA ± H is tested shifted by -24, 0 and +24 hours so that
        // overlaps across 0h are counted. Example: RA 23h with H 2h gives 21 to 25h; a night of
        // 0.5 to 3h overlaps the -24 shift (-3 to 1h) for 0.5h.
        for (var wrapOffset = -1; wrapOffset <= 1; wrapOffset++)
        {
            var intervalStart = normalizedRa - maxHourAngleHours.Value + (wrapOffset * 24d);
            var intervalEnd = normalizedRa + maxHourAngleHours.Value + (wrapOffset * 24d);
            siderealOverlapHours += GetIntervalOverlapHours(startHours, endHours, intervalStart, intervalEnd);
        }

        // Overlap hours are turned into minutes and scaled by the sidereal-to-solar constant.
        var solarOverlapHours = siderealOverlapHours * 60d / SiderealHoursPerSolarHour;
        // The rounded result is bounded between zero and the night's dark minutes.
        return Math.Max(0, Math.Min(nightWindow.DarkMinutes, (int)Math.Round(solarOverlapHours)));
    }
}
