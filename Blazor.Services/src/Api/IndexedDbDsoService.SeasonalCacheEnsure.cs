/*
 * Works out whether seasonal observability data for the selected observatory is available locally,
 * fetches it from the backend when needed, and starts a background build otherwise. A hash
 * signature of the observatory settings, filter altitude and catalogue version keys the cached
 * envelope, and that envelope's coverage is checked from the anchor date. The result is published
 * to the session as a status record. During a build, each night's pass first discards objects with
 * a cheap flat-horizon estimate. It then evaluates the remaining objects in batches through the
 * astronomy service and writes minutes into grids held by the shared build state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.Enums;
using Shared.Model.Offline;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api;

/// <summary>
/// Client-side service for accessing Deep Sky Objects from IndexedDB (PWA mode).
/// This service queries the locally stored DSO catalogue that was downloaded via the backend.
/// </summary>
public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <inheritdoc/>
    public async Task<string> BuildSeasonalObservabilitySignatureAsync(
        DeepSkyObjectSearchFilterDto filterDto,
        ObservatoryDto observatory)
    {
        // A missing catalogue version becomes an empty string, so a signature is still produced;
        // any catalogue change alters the hash.
        var databaseVersion = await GetDatabaseVersionAsync() ?? string.Empty;
        // A null filter is replaced by a default filter so the altitude lookup always receives an
        // object.
        var minimumAltitudeDegrees = GetSeasonalMinimumAltitude(filterDto ?? new DeepSkyObjectSearchFilterDto(), observatory);
        // Horizon points are sorted by azimuth before hashing, so the same horizon entered in a
        // different order gives the same hash; three-decimal formatting means smaller differences
        // do not change it.
        var horizonHash = ComputeHashHex(string.Join("|",
            observatory.CustomHorizonPoints
                .OrderBy(point => point.Azimuth)
                .Select(point => $"{point.Azimuth:F3}:{point.Altitude:F3}")));

        // Every input that changes the computed minutes is joined here with fixed precision, so a
        // change to any of them yields a new key and cached data for other settings is not reused.
        return ComputeHashHex(string.Join("|",
            SeasonalObservabilityComputationVersion,
            databaseVersion,
            observatory.Latitude.ToString("F6"),
            observatory.Longitude.ToString("F6"),
            observatory.Elevation.ToString("F1"),
            observatory.Timezone,
            observatory.MinAltitude.ToString("F2"),
            minimumAltitudeDegrees.ToString("F2"),
            filterDto?.ObservationWindow?.MinAltitudeOverride?.ToString("F2") ?? string.Empty,
            observatory.HasCustomHorizon(),
            horizonHash));
    }

    /// <inheritdoc/>
    public async Task<bool> EnsureSeasonalObservabilityCacheAsync(
        DeepSkyObjectSearchFilterDto filterDto,
        bool forceRefresh = false,
        CancellationToken cancellationToken = default)
    {
        var observatory = _sessionData.SelectedObservatory;
        // Without an observatory or a seasonal filter, nothing is checked or started and false is
        // returned.
        if (observatory == null || !HasSeasonalObservabilityFilter(filterDto))
        {
            return false;
        }

        var usingCustomHorizon = observatory.HasCustomHorizon();
        var observatorySignature = await BuildSeasonalObservabilitySignatureAsync(filterDto, observatory);
        var anchorDate = GetSeasonalAnchorDate(observatory);

        var (_, _, _, queryDaysRequested) = GetSeasonalObservabilityRange(filterDto, observatory);
        // The query range counts nights inclusively; for example, a 30-day range needs 31 nights.
        var requestedNightCount = queryDaysRequested + 1;
        var cachedEnvelope = await GetSeasonalObservabilityCacheAsync(observatorySignature);
        // With a custom horizon active, an envelope built for the flat horizon does not count as
        // coverage, even if its dates are long enough.
        var localCoverageSatisfiesRequest = HasSeasonalCoverage(cachedEnvelope, anchorDate, requestedNightCount) &&
                                            (!usingCustomHorizon || cachedEnvelope?.UsesCustomHorizon == true);
        var localCoverageSatisfiesMaximum = HasSeasonalCoverage(cachedEnvelope, anchorDate, SeasonalObservabilityMaxQueryDays) &&
                                            (!usingCustomHorizon || cachedEnvelope?.UsesCustomHorizon == true);

        // The backend is asked only when local data misses the request, and either also misses the
        // maximum range or a refresh is forced; if local data covers the request, no download
        // happens even with forceRefresh.
        if (!localCoverageSatisfiesRequest && (!localCoverageSatisfiesMaximum || forceRefresh))
        {
            var backendEnvelope = await TryDownloadSeasonalObservabilityCacheFromBackendAsync(observatorySignature);
            // A failed download returns null, so the local envelope is kept.
            if (backendEnvelope != null)
            {
                cachedEnvelope = backendEnvelope;
            }
        }

        // Coverage is checked again because the envelope may have been replaced by the download.
        var hasCoverage = HasSeasonalCoverage(cachedEnvelope, anchorDate, requestedNightCount) &&
                          (!usingCustomHorizon || cachedEnvelope?.UsesCustomHorizon == true);
        var hasMaximumCoverage = HasSeasonalCoverage(cachedEnvelope, anchorDate, SeasonalObservabilityMaxQueryDays) &&
                                 (!usingCustomHorizon || cachedEnvelope?.UsesCustomHorizon == true);
        var isBuilding = IsSeasonalCacheBuildActiveForSignature(observatorySignature);

        if (hasCoverage)
        {
            var currentState = _sessionData.SeasonalObservabilityCacheStatus;
            // While a build runs, progress is capped at 99 so the status never shows complete
            // early, and the start and estimate times are carried over; otherwise they are
            // cleared.
            _sessionData.UpdateSeasonalObservabilityCacheStatus(new SeasonalObservabilityCacheStatus
            {
                IsBuilding = isBuilding,
                ProgressPercent = isBuilding ? Math.Min(99, _sessionData.SeasonalObservabilityCacheStatus.ProgressPercent) : 100,
                BuildStartedAtUtc = isBuilding ? currentState.BuildStartedAtUtc : null,
                EstimatedCompletionUtc = isBuilding ? currentState.EstimatedCompletionUtc : null,
                IsReady = true,
                Message = usingCustomHorizon
                    ? (isBuilding ? "Building custom-horizon cache..." : "Custom-horizon cache ready.")
                    : (hasMaximumCoverage ? "Seasonal cache ready." : "Refreshing seasonal cache in background..."),
                ObservatoryId = GetSeasonalStatusObservatoryId(observatorySignature, observatory.Id),
                ObservatorySignature = observatorySignature,
                ObservatoryName = GetSeasonalStatusObservatoryName(observatorySignature, observatory.Name),
                CoverageStartDate = TryParseSeasonalDate(cachedEnvelope?.CoverageStartDate),
                CoverageEndDate = TryParseSeasonalDate(cachedEnvelope?.CoverageEndDate),
                UpdatedAtUtc = DateTime.UtcNow
            });
        }

        // The early return skips a build only for a custom horizon that is already covered, or a
        // flat horizon covered to the maximum range.
        if (!forceRefresh && hasCoverage && (usingCustomHorizon || hasMaximumCoverage))
        {
            return true;
        }

        // Partial flat-horizon coverage still returns true below, so callers can use existing data
        // while this build extends it.
        StartSeasonalObservabilityCacheBuild(
            filterDto,
            observatory,
            observatorySignature,
            anchorDate,
            SeasonalObservabilityDefaultCoverageDays,
            buildExactCustomHorizon: usingCustomHorizon,
            includeMoonPhase: false,
            includeMoonDistance: false);
        return hasCoverage;
    }

    private async Task CalculateSeasonalNightWindowsForObjectsAsync(
        SeasonalNightWindow nightWindow,
        int dayIndex,
        List<OfflineDeepSkyObject> allObjects,
        ObservatoryDto observatory,
        double minimumAltitudeDegrees,
        bool includeMoonDistance,
        SeasonalBuildState buildState,
        CancellationToken cancellationToken)
    {
        // Nights without dark time leave this day's grid cells unwritten.
        if (nightWindow.DarkMinutes <= 0)
        {
            return;
        }

        // These lists stay parallel; candidateIndices maps each candidate back to its position in
        // allObjects, which sets its grid row.
        var candidateIndices = new List<int>();
        var candidateObjectIds = new List<Guid>();
        var candidateRightAscensions = new List<double>();
        var candidateDeclinations = new List<double>();

        for (int i = 0; i < allObjects.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var obj = allObjects[i];
            // This flat-horizon estimate is cheaper than the batched chart call, so it culls
            // objects before the exact pass.
            var flatObservableMinutes = CalculateFlatHorizonObservableMinutesForNight(
                obj.RightAscension,
                obj.Declination,
                observatory.Latitude,
                minimumAltitudeDegrees,
                nightWindow);
            LogSeasonalCacheCalculationDebug(
                observatory,
                obj,
                nightWindow,
                dayIndex,
                "FlatPrefilter",
                flatObservableMinutes);

            // Objects that never clear the minimum altitude on a flat horizon are skipped and keep
            // their grid values.
            if (flatObservableMinutes <= 0)
            {
                continue;
            }

            candidateIndices.Add(i);
            candidateObjectIds.Add(obj.Id);
            candidateRightAscensions.Add(obj.RightAscension);
            candidateDeclinations.Add(obj.Declination);
        }

        if (candidateIndices.Count == 0)
        {
            return;
        }

        // Smaller batches in WebAssembly, together with the yield at the end of each batch, keep
        // the single thread responsive.
        var batchSize = _isBlazorWasm ? 48 : 192;
        for (var candidateOffset = 0; candidateOffset < candidateIndices.Count; candidateOffset += batchSize)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // With 100 candidates and a batch size of 48, offsets are 0, 48 and 96, and the last
            // batch holds 4.
            var currentBatchSize = Math.Min(batchSize, candidateIndices.Count - candidateOffset);
            var batchObjectIds = candidateObjectIds.GetRange(candidateOffset, currentBatchSize);
            var batchRightAscensions = candidateRightAscensions.GetRange(candidateOffset, currentBatchSize);
            var batchDeclinations = candidateDeclinations.GetRange(candidateOffset, currentBatchSize);

            var batchResults = await _astronomyService.GetBatchChartDataForMultipleDsosAsync(
                batchObjectIds,
                batchRightAscensions,
                batchDeclinations,
                observatory,
                nightWindow.StartUtc,
                nightWindow.EndUtc,
                SeasonalObservabilityTimeStep);

            for (var i = 0; i < currentBatchSize; i++)
            {
                var objectId = batchObjectIds[i];
                // Objects missing from the batch result, or lacking data points, get no grid
                // write.
                if (!batchResults.TryGetValue(objectId, out var batchDto) || batchDto?.DataPoints == null)
                {
                    continue;
                }

                var observableMinutes = 0;
                var closestMoonDistance = double.MaxValue;

                foreach (var dataPoint in batchDto.DataPoints)
                {
                    // The per-point horizon altitude is preferred; the observatory's effective
                    // minimum is used when a point has none.
                    var effectiveAltitude = dataPoint.ObservatoryHorizonAltitude ?? observatory.GetEffectiveMinimumAltitude();
                    // The negated lifted comparison counts a point as observable when the altitude
                    // is equal to the limit, and also when the position or altitude is null.
                    if (!(dataPoint.DsoPosition?.Altitude < effectiveAltitude))
                    {
                        // Each qualifying point adds one time step; for example, with a 5-minute
                        // step, 12 points give 60 minutes.
                        observableMinutes += (int)SeasonalObservabilityTimeStep.TotalMinutes;
                        if (includeMoonDistance)
                        {
                            closestMoonDistance = Math.Min(closestMoonDistance, dataPoint.AngularDistanceToMoon);
                        }
                    }
                }

                // The grid is row-major by object; for example, object 3 with 30 target days on
                // day 7 gives index 97.
                var gridIndex = (candidateIndices[candidateOffset + i] * buildState.TargetDayCount) + dayIndex;
                // The value is clamped so it fits the 16-bit cell without wrapping.
                buildState.ObservableMinutesGrid[gridIndex] = (ushort)Math.Clamp(observableMinutes, 0, ushort.MaxValue);
                LogSeasonalCacheCalculationDebug(
                    observatory,
                    allObjects[candidateIndices[candidateOffset + i]],
                    nightWindow,
                    dayIndex,
                    "ExactEvaluation",
                    exactObservableMinutes: observableMinutes);

                // Moon distance is stored only when the grid exists, the object was observable,
                // and at least one distance was recorded.
                if (includeMoonDistance &&
                    buildState.MoonDistanceGrid != null &&
                    observableMinutes > 0 &&
                    closestMoonDistance < double.MaxValue)
                {
                    buildState.MoonDistanceGrid[gridIndex] = EncodeMoonDistanceHundredths(closestMoonDistance);
                }
            }

            if (_isBlazorWasm)
            {
                // Yielding after each batch lets the browser render and handle input between
                // batches.
                await Task.Yield();
            }
        }
    }
}
