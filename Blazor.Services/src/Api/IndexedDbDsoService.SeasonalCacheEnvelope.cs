/*
 * Builds, reuses and stores a per-observatory seasonal observability cache. For each deep-sky
 * object and each night it holds observable minutes, plus optional moon illumination per night and
 * moon angular distance per object and night. InitializeSeasonalBuildStateAsync seeds a
 * SeasonalBuildState from a compatible stored envelope, PopulateSeasonalFlatDayMetrics fills one
 * day column of its object-by-day grid, and BuildSeasonalObservabilityEnvelope packs the finished
 * days into little-endian byte blobs that PersistSeasonalObservabilityEnvelopeAsync stores.
 * Lookups go from one in-memory envelope to the JS metadata store and then to backend user key
 * storage, all keyed by observatory signature. The remaining helpers derive night windows,
 * completion estimates and status text from build progress held in session data.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Common;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Shared.Model;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
using Shared.Model.Offline;
using Shared.Services.Astronomy.Interfaces;
using System;
using System.Buffers.Binary;
using System.IO.Compression;

namespace Blazor.Services.Api
{
    public partial class IndexedDbDsoService : IIndexedDbDsoService
    {
        /// <summary>
        /// Returns the state a build starts from. When the stored envelope qualifies for reuse, the
        /// coverage start moves back to the cached start, so cached days stay at the front of each
        /// row. When it does not qualify, the build starts empty at the anchor date. Example: a
        /// cache starting 10 days before the anchor with coverageDays 90 gives plannedCoverageEnd
        /// anchor + 89 and targetDayCount (89 + 10) + 1 = 100.
        /// </summary>
        private async Task<SeasonalBuildState> InitializeSeasonalBuildStateAsync(
            List<OfflineDeepSkyObject> allObjects,
            string observatorySignature,
            DateTime anchorDate,
            int coverageDays,
            bool usesExactCustomHorizon,
            bool includeMoonPhase,
            bool includeMoonDistance,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A missing version becomes empty, so the ordinal comparison below treats a version
            // missing on both sides as equal.
            var databaseVersion = await GetDatabaseVersionAsync() ?? string.Empty;
            var cachedEnvelope = await GetSeasonalObservabilityCacheAsync(observatorySignature);

            DateTime? existingCoverageStart = TryParseSeasonalDate(cachedEnvelope?.CoverageStartDate)?.Date;
            DateTime? existingCoverageEnd = TryParseSeasonalDate(cachedEnvelope?.CoverageEndDate)?.Date;
            // The end is inclusive: coverageDays 1 gives the anchor date itself.
            DateTime plannedCoverageEnd = anchorDate.Date.AddDays(coverageDays - 1);
            // Reuse requires the same signature and database version, a coverage start no later
            // than the anchor date and the planned end, and every requested feature already present. A cache that has
            // extra features still qualifies.
            bool canReuseExistingBuild = cachedEnvelope != null
                && cachedEnvelope.DayCount > 0
                && existingCoverageStart.HasValue
                && existingCoverageEnd.HasValue
                && string.Equals(cachedEnvelope.ObservatorySignature, observatorySignature, StringComparison.Ordinal)
                && string.Equals(cachedEnvelope.DatabaseVersion ?? string.Empty, databaseVersion, StringComparison.Ordinal)
                && existingCoverageStart.Value <= anchorDate.Date
                && existingCoverageStart.Value <= plannedCoverageEnd
                && existingCoverageEnd.Value >= existingCoverageStart.Value
                && (!usesExactCustomHorizon || cachedEnvelope.UsesCustomHorizon)
                && (!includeMoonPhase || cachedEnvelope.IncludesMoonPhase)
                && (!includeMoonDistance || cachedEnvelope.IncludesMoonDistance);

            DateTime buildCoverageStart = canReuseExistingBuild
                ? existingCoverageStart!.Value
                : anchorDate.Date;
            // Max keeps at least one day when plannedCoverageEnd falls before the start, which
            // happens with coverageDays 0 or less; the reuse check already rules that out for
            // reused builds.
            int targetDayCount = Math.Max(1, (plannedCoverageEnd - buildCoverageStart).Days + 1);
            // Features of a reused cache are kept even when not requested now, so the new state
            // still describes the seeded rows it inherits.
            bool usesPreciseSteppedEvaluation = usesExactCustomHorizon || (canReuseExistingBuild && cachedEnvelope!.UsesCustomHorizon);
            bool requiresExactSteppedEvaluation = includeMoonDistance || (canReuseExistingBuild && cachedEnvelope!.IncludesMoonDistance);
            bool effectiveIncludesMoonDistance = requiresExactSteppedEvaluation;
            // Moon distance forces moon phase on, so a state carrying distance data also carries
            // illumination.
            bool effectiveIncludesMoonPhase = includeMoonPhase || effectiveIncludesMoonDistance || (canReuseExistingBuild && cachedEnvelope!.IncludesMoonPhase);
            // Grids are object-major: the value for object i on day d sits at i * TargetDayCount +
            // d. Max(1, …) avoids a zero-length array when the object list is empty.
            var buildState = new SeasonalBuildState
            {
                CoverageStartDate = buildCoverageStart,
                TargetDayCount = targetDayCount,
                DatabaseVersion = databaseVersion,
                UsesCustomHorizon = usesPreciseSteppedEvaluation,
                IncludesMoonPhase = effectiveIncludesMoonPhase,
                IncludesMoonDistance = effectiveIncludesMoonDistance,
                RequiresExactSteppedEvaluation = usesPreciseSteppedEvaluation || requiresExactSteppedEvaluation,
                ObservableMinutesGrid = new ushort[Math.Max(1, allObjects.Count * targetDayCount)],
                MoonDistanceGrid = effectiveIncludesMoonDistance ? new ushort[Math.Max(1, allObjects.Count * targetDayCount)] : null,
                MoonIlluminationByDay = effectiveIncludesMoonPhase ? new ushort[targetDayCount] : null,
                CompletedDays = 0
            };

            if (!canReuseExistingBuild || cachedEnvelope == null)
            {
                return buildState;
            }

            // Maps each object's Id to its grid row; ToDictionary throws if two objects share an
            // Id.
            var objectIndexById = allObjects
                .Select((dso, index) => new { dso.Id, index })
                .ToDictionary(x => x.Id, x => x.index);

            // Only leading days present in both ranges are copied; when the new target is shorter
            // than the cache, later cached days are dropped.
            int seededDays = Math.Min(cachedEnvelope.DayCount, targetDayCount);
            if (seededDays <= 0)
            {
                return buildState;
            }

            // Cached rows are DayCount values long however many days get seeded, so the row stride
            // uses the cache's DayCount.
            int entryBytes = SeasonalObservabilityEntryGuidBytes + (cachedEnvelope.DayCount * sizeof(ushort));
            var envelopeData = cachedEnvelope.EntryData.AsSpan();
            int cursor = 0;

            // The length check stops reading at a truncated final row instead of slicing past the
            // end of the data.
            for (int entry = 0; entry < cachedEnvelope.EntryCount && cursor + entryBytes <= envelopeData.Length; entry++)
            {
                var objectId = new Guid(envelopeData.Slice(cursor, SeasonalObservabilityEntryGuidBytes));
                // Cached objects no longer in the list are skipped. Objects absent from the cache
                // keep zero minutes for the seeded days, which matches how
                // BuildSeasonalObservabilityEnvelope leaves out rows that are zero on every day.
                if (!objectIndexById.TryGetValue(objectId, out int objectIndex))
                {
                    cursor += entryBytes;
                    continue;
                }

                var valueSlice = envelopeData.Slice(cursor + SeasonalObservabilityEntryGuidBytes, cachedEnvelope.DayCount * sizeof(ushort));
                int rowOffset = objectIndex * targetDayCount;
                for (int dayIndex = 0; dayIndex < seededDays; dayIndex++)
                {
                    buildState.ObservableMinutesGrid[rowOffset + dayIndex] =
                        BinaryPrimitives.ReadUInt16LittleEndian(valueSlice.Slice(dayIndex * sizeof(ushort), sizeof(ushort)));

                    if (buildState.MoonDistanceGrid != null)
                    {
                        // Moon distance is looked up by envelope entry position, not object index,
                        // because BuildSeasonalObservabilityEnvelope writes distance rows in the
                        // same order as the entry rows.
                        ushort? cachedDistance = TryReadCachedMoonDistanceHundredths(cachedEnvelope, entry, dayIndex);
                        if (cachedDistance.HasValue)
                        {
                            buildState.MoonDistanceGrid[rowOffset + dayIndex] = cachedDistance.Value;
                        }
                    }
                }

                cursor += entryBytes;
            }

            if (buildState.MoonIlluminationByDay != null)
            {
                for (int dayIndex = 0; dayIndex < seededDays; dayIndex++)
                {
                    // Days without a readable cached illumination value fall back to 0.
                    buildState.MoonIlluminationByDay[dayIndex] = TryReadCachedMoonIlluminationHundredths(cachedEnvelope, dayIndex) ?? 0;
                }
            }

            // Marks the seeded leading days as done, so computation continues from day seededDays.
            buildState.CompletedDays = seededDays;
            return buildState;
        }

        /// <summary>
        /// Fills the column for one day. For every object it computes flat-horizon observable
        /// minutes in the night window and stores them at objectIndex * TargetDayCount + dayIndex,
        /// clamped to 0–65535 to fit a ushort. Each object writes only its own cell, so the
        /// parallel branch needs no locking.
        /// </summary>
        private void PopulateSeasonalFlatDayMetrics(
            List<OfflineDeepSkyObject> allObjects,
            ObservatoryDto observatory,
            SeasonalNightWindow nightWindow,
            double minimumAltitudeDegrees,
            SeasonalBuildState buildState,
            int dayIndex,
            CancellationToken cancellationToken)
        {
            // A value of 1 or less runs the sequential loop below instead.
            int parallelism = GetSeasonalCacheBuildParallelism();
            if (parallelism > 1)
            {
                // Cancellation in this branch surfaces as an OperationCanceledException thrown by
                // Parallel.For.
                Parallel.For(
                    0,
                    allObjects.Count,
                    new ParallelOptions
                    {
                        CancellationToken = cancellationToken,
                        MaxDegreeOfParallelism = parallelism
                    },
                    objectIndex =>
                    {
                        var dso = allObjects[objectIndex];
                        int observableMinutes = CalculateFlatHorizonObservableMinutesForNight(
                            dso.RightAscension,
                            dso.Declination,
                            observatory.Latitude,
                            minimumAltitudeDegrees,
                            nightWindow);

                        buildState.ObservableMinutesGrid[(objectIndex * buildState.TargetDayCount) + dayIndex] =
                            (ushort)Math.Clamp(observableMinutes, 0, ushort.MaxValue);
                    });
                return;
            }

            for (int objectIndex = 0; objectIndex < allObjects.Count; objectIndex++)
            {
                // Checked per object, so a long sequential day can be cancelled partway.
                cancellationToken.ThrowIfCancellationRequested();

                var dso = allObjects[objectIndex];
                int observableMinutes = CalculateFlatHorizonObservableMinutesForNight(
                    dso.RightAscension,
                    dso.Declination,
                    observatory.Latitude,
                    minimumAltitudeDegrees,
                    nightWindow);

                buildState.ObservableMinutesGrid[(objectIndex * buildState.TargetDayCount) + dayIndex] =
                    (ushort)Math.Clamp(observableMinutes, 0, ushort.MaxValue);
            }
        }

        /// <summary>
        /// Writes a diagnostic line only for objects whose Identifier is in
        /// SeasonalCacheCalcDebugTrackedIdentifiers; every other call returns at once. It logs at
        /// warning level, and the two minute values stay null when a stage has none.
        /// </summary>
        private void LogSeasonalCacheCalculationDebug(
            ObservatoryDto observatory,
            OfflineDeepSkyObject dso,
            SeasonalNightWindow nightWindow,
            int dayIndex,
            string stage,
            int? flatMinutes = null,
            int? exactObservableMinutes = null)
        {
            if (!SeasonalCacheCalcDebugTrackedIdentifiers.Contains(dso.Identifier))
            {
                return;
            }

            _logger.LogWarning(
                "[Seasonal Cache Calc Debug] Observatory={Observatory} Stage={Stage} DayIndex={DayIndex} NightStartUtc={NightStartUtc:O} NightEndUtc={NightEndUtc:O} DSO={Identifier} RAdeg={RightAscensionDegrees:F6} Dec={DeclinationDegrees:F6} FlatMinutes={FlatMinutes} ExactMinutes={ExactMinutes}",
                observatory.Name,
                stage,
                dayIndex,
                nightWindow.StartUtc,
                nightWindow.EndUtc,
                dso.Identifier,
                dso.RightAscension,
                dso.Declination,
                flatMinutes,
                exactObservableMinutes);
        }

        /// <summary>
        /// Packs the completed days into an envelope. EntryData holds one row per object that has
        /// any non-zero minute: the Guid bytes, then completedDays little-endian ushort minute
        /// values. MoonDistanceEntryData holds matching rows without the Guid, in the same order.
        /// MoonIlluminationData holds one ushort per day. Example: 2 completed days give rows of
        /// SeasonalObservabilityEntryGuidBytes + 4 bytes.
        /// </summary>
        private SeasonalObservabilityCacheEnvelope BuildSeasonalObservabilityEnvelope(
            List<OfflineDeepSkyObject> allObjects,
            string observatorySignature,
            SeasonalBuildState buildState)
        {
            // Only days actually computed are written, even though grid rows are TargetDayCount
            // wide.
            int completedDays = Math.Min(buildState.CompletedDays, buildState.TargetDayCount);
            if (completedDays <= 0)
            {
                // An empty build still yields an envelope, with DayCount 0 and start equal to end.
                // HasSeasonalCoverage and the reuse check in InitializeSeasonalBuildStateAsync
                // both reject DayCount 0.
                return new SeasonalObservabilityCacheEnvelope
                {
                    ObservatorySignature = observatorySignature,
                    CoverageStartDate = buildState.CoverageStartDate.ToString("yyyy-MM-dd"),
                    CoverageEndDate = buildState.CoverageStartDate.ToString("yyyy-MM-dd"),
                    DatabaseVersion = buildState.DatabaseVersion,
                    GeneratedAtUtc = DateTime.UtcNow,
                    DayCount = 0,
                    EntryCount = 0,
                    UsesCustomHorizon = buildState.UsesCustomHorizon,
                    UsesPreciseSteppedEvaluation = buildState.RequiresExactSteppedEvaluation,
                    IncludesMoonPhase = buildState.IncludesMoonPhase,
                    IncludesMoonDistance = buildState.IncludesMoonDistance
                };
            }

            int entryBytes = SeasonalObservabilityEntryGuidBytes + (completedDays * sizeof(ushort));
            // Sized for every object; the used prefix is copied out after the loop.
            var rawEntries = new byte[Math.Max(1, allObjects.Count) * entryBytes];
            var rawMoonDistanceEntries = buildState.IncludesMoonDistance
                ? new byte[Math.Max(1, allObjects.Count) * completedDays * sizeof(ushort)]
                : Array.Empty<byte>();
            int write = 0;
            int moonDistanceWrite = 0;
            int entryCount = 0;

            for (int objectIndex = 0; objectIndex < allObjects.Count; objectIndex++)
            {
                int rowOffset = objectIndex * buildState.TargetDayCount;
                // Objects with zero minutes on every completed day are left out to shrink the
                // blob; seeding treats a missing object as all zeros.
                bool hasAnyData = false;
                for (int dayIndex = 0; dayIndex < completedDays; dayIndex++)
                {
                    if (buildState.ObservableMinutesGrid[rowOffset + dayIndex] > 0)
                    {
                        hasAnyData = true;
                        break;
                    }
                }

                if (!hasAnyData)
                {
                    continue;
                }

                // The byte layout from TryWriteBytes matches the Guid(ReadOnlySpan<byte>)
                // constructor used when seeding.
                allObjects[objectIndex].Id.TryWriteBytes(rawEntries.AsSpan(write, SeasonalObservabilityEntryGuidBytes));
                int valueWrite = write + SeasonalObservabilityEntryGuidBytes;
                for (int dayIndex = 0; dayIndex < completedDays; dayIndex++)
                {
                    BinaryPrimitives.WriteUInt16LittleEndian(
                        rawEntries.AsSpan(valueWrite + (dayIndex * sizeof(ushort)), sizeof(ushort)),
                        buildState.ObservableMinutesGrid[rowOffset + dayIndex]);

                    if (buildState.IncludesMoonDistance && buildState.MoonDistanceGrid != null)
                    {
                        BinaryPrimitives.WriteUInt16LittleEndian(
                            rawMoonDistanceEntries.AsSpan(
                                moonDistanceWrite + (dayIndex * sizeof(ushort)),
                                sizeof(ushort)),
                            buildState.MoonDistanceGrid[rowOffset + dayIndex]);
                    }
                }

                write += entryBytes;
                if (buildState.IncludesMoonDistance && buildState.MoonDistanceGrid != null)
                {
                    // Advances only for written rows, so moon distance rows stay aligned by
                    // position with entry rows.
                    moonDistanceWrite += completedDays * sizeof(ushort);
                }

                entryCount++;
            }

            // Trims to the bytes written; with no qualifying objects this is empty and EntryCount
            // is 0.
            var compactEntries = new byte[write];
            Buffer.BlockCopy(rawEntries, 0, compactEntries, 0, write);
            var moonIlluminationData = buildState.IncludesMoonPhase
                ? BuildSeasonalMoonIlluminationData(buildState.MoonIlluminationByDay, completedDays)
                : Array.Empty<byte>();
            var compactMoonDistanceEntries = buildState.IncludesMoonDistance
                ? rawMoonDistanceEntries.Take(moonDistanceWrite).ToArray()
                : Array.Empty<byte>();

            // CoverageEndDate is inclusive: 30 completed days give start + 29.
            return new SeasonalObservabilityCacheEnvelope
            {
                ObservatorySignature = observatorySignature,
                CoverageStartDate = buildState.CoverageStartDate.ToString("yyyy-MM-dd"),
                CoverageEndDate = buildState.CoverageStartDate.AddDays(completedDays - 1).ToString("yyyy-MM-dd"),
                DatabaseVersion = buildState.DatabaseVersion,
                GeneratedAtUtc = DateTime.UtcNow,
                DayCount = completedDays,
                EntryCount = entryCount,
                UsesCustomHorizon = buildState.UsesCustomHorizon,
                UsesPreciseSteppedEvaluation = buildState.RequiresExactSteppedEvaluation,
                IncludesMoonPhase = buildState.IncludesMoonPhase,
                IncludesMoonDistance = buildState.IncludesMoonDistance,
                EntryData = compactEntries,
                MoonIlluminationData = moonIlluminationData,
                MoonDistanceEntryData = compactMoonDistanceEntries
            };
        }

        /// <summary>
        /// Serializes once and uses the same compressed string for the JS metadata store and the
        /// optional backend upload. The in-memory envelope is replaced only after the local write
        /// returns, so a failing JS call leaves the previous one cached. Upload failures are
        /// swallowed inside TryUploadSeasonalObservabilityCacheToBackendAsync.
        /// </summary>
        private async Task PersistSeasonalObservabilityEnvelopeAsync(
            string observatorySignature,
            SeasonalObservabilityCacheEnvelope envelope,
            bool uploadToBackend)
        {
            string serializedEnvelope = SerializeCompressedJson(envelope);

            await InvokeJsVoidAsync("setDsoMetadataValue",
                BuildSeasonalObservabilityMetadataKey(observatorySignature),
                serializedEnvelope);

            _seasonalCacheEnvelopeCache = envelope;

            if (uploadToBackend)
            {
                await TryUploadSeasonalObservabilityCacheToBackendAsync(observatorySignature, serializedEnvelope);
            }
        }

        /// <summary>
        /// Builds the astronomical-night window for one date. It queries the astronomy service at
        /// 16:00 on that date and converts both twilight ends to local sidereal hours normalized
        /// with NormalizeHours.
        /// </summary>
        private async Task<SeasonalNightWindow> BuildSeasonalNightWindowAsync(
            ObservatoryDto observatory,
            DateTime localDate,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var referenceDate = localDate.Date;
            var monthlyData = await _astronomyService.GetAstronomicalDataAsync(
                observatory,
                referenceDate.AddHours(16)).ConfigureAwait(false);
            var astroBegin = monthlyData?.AstronomicalBegin;
            var astroEnd = monthlyData?.AstronomicalEnd;
            // Missing or inverted twilight times give a zero-length window at the date's midnight
            // with sidereal hours 0. The moon fraction is still kept when the service returned
            // data.
            if (astroBegin == null || astroEnd == null || astroEnd <= astroBegin)
            {
                return new SeasonalNightWindow
                {
                    StartUtc = localDate.Date,
                    EndUtc = localDate.Date,
                    MidpointUtc = localDate.Date,
                    StartLocalSiderealHours = 0,
                    EndLocalSiderealHours = 0,
                    MoonIlluminationFraction = monthlyData?.MoonIlluminatedFraction ?? 0
                };
            }

            var windowStart = astroBegin.Value;
            var windowEnd = astroEnd.Value;
            double startLst = NormalizeHours(CalculateLocalSiderealTime(observatory.Longitude, windowStart));
            double endLst = NormalizeHours(CalculateLocalSiderealTime(observatory.Longitude, windowEnd));

            // Midpoint example: start 20:00 and end 04:00 the next day span 8 hours, giving a
            // midpoint of 00:00.
            return new SeasonalNightWindow
            {
                StartUtc = windowStart,
                EndUtc = windowEnd,
                MidpointUtc = windowStart.AddTicks((windowEnd - windowStart).Ticks / 2),
                StartLocalSiderealHours = startLst,
                EndLocalSiderealHours = endLst,
                MoonIlluminationFraction = monthlyData!.MoonIlluminatedFraction
            };
        }

        /// <summary>
        /// Produces one window per day, awaited one after another, so index i in the result is the
        /// night of anchorDate + i days.
        /// </summary>
        private async Task<List<SeasonalNightWindow>> BuildSeasonalNightWindowsAsync(
            ObservatoryDto observatory,
            DateTime anchorDate,
            int days,
            bool includeMoonDistance,
            CancellationToken cancellationToken)
        {
            var nightWindows = new List<SeasonalNightWindow>(days);

            for (int dayOffset = 0; dayOffset < days; dayOffset++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var localDate = anchorDate.AddDays(dayOffset).Date;
                nightWindows.Add(await BuildSeasonalNightWindowAsync(observatory, localDate, cancellationToken));
            }

            return nightWindows;
        }

        /// <summary>
        /// Stores the illuminated fraction in ten-thousandths: 0.4567 becomes 4567 and 1.0 becomes
        /// 10000. Values below 0 clamp to 0.
        /// </summary>
        private static ushort EncodeMoonIllumination(double moonIlluminationFraction)
        {
            return (ushort)Math.Clamp((int)Math.Round(moonIlluminationFraction * 10000d), 0, ushort.MaxValue);
        }

        /// <summary>
        /// Writes the first dayCount values as little-endian ushorts, 2 bytes per day, so the array
        /// must hold at least dayCount entries. Null or a non-positive count yields an empty array.
        /// </summary>
        private static byte[] BuildSeasonalMoonIlluminationData(ushort[]? illuminationByDay, int dayCount)
        {
            if (illuminationByDay == null || dayCount <= 0)
            {
                return Array.Empty<byte>();
            }

            var data = new byte[dayCount * sizeof(ushort)];
            for (int dayIndex = 0; dayIndex < dayCount; dayIndex++)
            {
                BinaryPrimitives.WriteUInt16LittleEndian(
                    data.AsSpan(dayIndex * sizeof(ushort), sizeof(ushort)),
                    illuminationByDay[dayIndex]);
            }

            return data;
        }

        /// <summary>
        /// Stores degrees in hundredths: 45.678 rounds to 4568. Negatives clamp to 0, and anything
        /// above 655.35 degrees clamps to 65535.
        /// </summary>
        private static ushort EncodeMoonDistanceHundredths(double angularDistanceDegrees)
        {
            return (ushort)Math.Clamp((int)Math.Round(angularDistanceDegrees * 100d), 0, ushort.MaxValue);
        }

        /// <summary>
        /// Estimates completion from an overall percentage. The start time comes from session
        /// status when it describes a build in progress for this signature. Otherwise the start is
        /// now, so elapsed is zero and no estimate is returned. Example: 25 percent after 60
        /// seconds gives 60 / 0.25 = 240 seconds in total, so completion is start + 240 s.
        /// </summary>
        private (DateTime buildStartedAtUtc, DateTime? estimatedCompletionAtUtc) GetSeasonalBuildTiming(
            string observatorySignature,
            int progressPercent)
        {
            var nowUtc = DateTime.UtcNow;
            var status = _sessionData.SeasonalObservabilityCacheStatus;
            var buildStartedAtUtc = status.IsBuilding &&
                                    string.Equals(status.ObservatorySignature, observatorySignature, StringComparison.Ordinal) &&
                                    status.BuildStartedAtUtc.HasValue
                ? status.BuildStartedAtUtc.Value
                : nowUtc;

            if (progressPercent <= 0)
            {
                return (buildStartedAtUtc, null);
            }

            var elapsed = nowUtc - buildStartedAtUtc;
            if (elapsed <= TimeSpan.Zero)
            {
                return (buildStartedAtUtc, null);
            }

            double estimatedTotalSeconds = elapsed.TotalSeconds / (progressPercent / 100.0);
            if (double.IsNaN(estimatedTotalSeconds) || double.IsInfinity(estimatedTotalSeconds))
            {
                return (buildStartedAtUtc, null);
            }

            return (buildStartedAtUtc, buildStartedAtUtc.AddSeconds(estimatedTotalSeconds));
        }

        /// <summary>
        /// Reads under _seasonalCacheBuildSync so the task and signature fields are seen together.
        /// Returns true only while an unfinished task runs for this exact signature.
        /// </summary>
        private bool IsSeasonalCacheBuildActiveForSignature(string observatorySignature)
        {
            lock (_seasonalCacheBuildSync)
            {
                return _seasonalCacheBuildTask is { IsCompleted: false } &&
                       string.Equals(_seasonalCacheBuildSignature, observatorySignature, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Estimates completion from units done in this run, extrapolating from now rather than
        /// from the start. Example: 10 of 40 units after 20 seconds average 2 s per unit, so 30
        /// remaining units give now + 60 s. There is no estimate before the first unit or once all
        /// units are done.
        /// </summary>
        private (DateTime buildStartedAtUtc, DateTime? estimatedCompletionAtUtc) GetSeasonalBuildTimingForCurrentRun(
            string observatorySignature,
            int completedUnitsThisRun,
            int totalUnitsThisRun)
        {
            var nowUtc = DateTime.UtcNow;
            var status = _sessionData.SeasonalObservabilityCacheStatus;
            var buildStartedAtUtc = status.IsBuilding &&
                                    string.Equals(status.ObservatorySignature, observatorySignature, StringComparison.Ordinal) &&
                                    status.BuildStartedAtUtc.HasValue
                ? status.BuildStartedAtUtc.Value
                : nowUtc;

            if (completedUnitsThisRun <= 0 || totalUnitsThisRun <= 0 || completedUnitsThisRun >= totalUnitsThisRun)
            {
                return (buildStartedAtUtc, null);
            }

            var elapsed = nowUtc - buildStartedAtUtc;
            if (elapsed <= TimeSpan.Zero)
            {
                return (buildStartedAtUtc, null);
            }

            double averageSecondsPerUnit = elapsed.TotalSeconds / completedUnitsThisRun;
            if (double.IsNaN(averageSecondsPerUnit) || double.IsInfinity(averageSecondsPerUnit) || averageSecondsPerUnit <= 0)
            {
                return (buildStartedAtUtc, null);
            }

            int remainingUnits = totalUnitsThisRun - completedUnitsThisRun;
            return (buildStartedAtUtc, nowUtc.AddSeconds(averageSecondsPerUnit * remainingUnits));
        }

        /// <summary>
        /// An explicit non-blank name wins. Otherwise the session status name is used only when it
        /// belongs to the same signature; failing that, the result is an empty string.
        /// </summary>
        private string GetSeasonalStatusObservatoryName(string observatorySignature, string? observatoryName = null)
        {
            if (!string.IsNullOrWhiteSpace(observatoryName))
            {
                return observatoryName;
            }

            var status = _sessionData.SeasonalObservabilityCacheStatus;
            return string.Equals(status.ObservatorySignature, observatorySignature, StringComparison.Ordinal) &&
                   !string.IsNullOrWhiteSpace(status.ObservatoryName)
                ? status.ObservatoryName
                : string.Empty;
        }

        /// <summary>
        /// Same precedence as for the name, applied to the Id. Guid.Empty counts as absent, and the
        /// result is null when nothing matches.
        /// </summary>
        private Guid? GetSeasonalStatusObservatoryId(string observatorySignature, Guid? observatoryId = null)
        {
            if (observatoryId.HasValue && observatoryId.Value != Guid.Empty)
            {
                return observatoryId;
            }

            var status = _sessionData.SeasonalObservabilityCacheStatus;
            return string.Equals(status.ObservatorySignature, observatorySignature, StringComparison.Ordinal) &&
                   status.ObservatoryId.HasValue
                ? status.ObservatoryId.Value
                : null;
        }

        /// <summary>
        /// Picks the progress text by precedence: moon distance first, then moon phase with custom
        /// horizon, then custom horizon, then flat horizon. When the observatory has a custom
        /// horizon that is not used exactly, the text says flat-horizon even if moon phase is
        /// included. Example: completedDays 45 and targetDays 120 with a latest date give a suffix
        /// of " (45/120 days, through yyyy-MM-dd)..."; null completedDays gives "...".
        /// </summary>
        private static string BuildSeasonalCacheStatusMessage(
            bool usesExactCustomHorizon,
            bool observatoryHasCustomHorizon,
            bool includeMoonPhase,
            bool includeMoonDistance,
            int? completedDays,
            int targetDays,
            DateTime? latestCompletedDate = null)
        {
            string progressSuffix = completedDays == null
                ? "..."
                : $" ({completedDays.Value:N0}/{targetDays:N0} days{(latestCompletedDate == null ? string.Empty : $", through {latestCompletedDate.Value:yyyy-MM-dd}")})...";

            if (includeMoonDistance && usesExactCustomHorizon)
            {
                return "Building custom-horizon cache with precise moon data" + progressSuffix;
            }

            if (includeMoonDistance)
            {
                return "Building exact seasonal cache with precise moon data" + progressSuffix;
            }

            if (includeMoonPhase && usesExactCustomHorizon)
            {
                return "Building custom-horizon cache with moon phase" + progressSuffix;
            }

            if (usesExactCustomHorizon)
            {
                return "Building custom-horizon cache" + progressSuffix;
            }

            if (observatoryHasCustomHorizon)
            {
                return "Building flat-horizon cache" + progressSuffix;
            }

            return includeMoonPhase
                ? "Building seasonal cache with moon phase" + progressSuffix
                : "Building flat-horizon cache" + progressSuffix;
        }

        /// <summary>
        /// Uses the same precedence as the status message but has no observatory custom-horizon
        /// case, so moon phase on its own gets the moon-phase wording.
        /// </summary>
        private static string BuildSeasonalCacheReadyMessage(
            bool usesExactCustomHorizon,
            bool includeMoonPhase,
            bool includeMoonDistance)
        {
            if (includeMoonDistance && usesExactCustomHorizon)
            {
                return "Custom-horizon cache with precise moon data ready.";
            }

            if (includeMoonDistance)
            {
                return "Exact seasonal cache with precise moon data ready.";
            }

            if (includeMoonPhase && usesExactCustomHorizon)
            {
                return "Custom-horizon cache with moon phase ready.";
            }

            if (usesExactCustomHorizon)
            {
                return "Custom-horizon cache ready.";
            }

            return includeMoonPhase
                ? "Seasonal cache with moon phase ready."
                : "Flat-horizon cache ready.";
        }

        /// <summary>
        /// Looks up the envelope in three tiers: the in-memory envelope if its signature matches,
        /// then the JS metadata store, then backend storage. From the local store, only schema
        /// versions 2, 3 and 4 with a matching signature are accepted. Anything else, including a
        /// missing value, falls through to the backend. A single field holds the in-memory
        /// envelope, so switching observatories replaces it.
        /// </summary>
        private async Task<SeasonalObservabilityCacheEnvelope?> GetSeasonalObservabilityCacheAsync(string observatorySignature)
        {
            if (_seasonalCacheEnvelopeCache != null &&
                string.Equals(_seasonalCacheEnvelopeCache.ObservatorySignature, observatorySignature, StringComparison.Ordinal))
            {
                return _seasonalCacheEnvelopeCache;
            }

            var metadataKey = BuildSeasonalObservabilityMetadataKey(observatorySignature);
            string? rawValue = await InvokeJsAsync<string?>("getDsoMetadataValue", metadataKey);
            var envelope = DeserializeCompressedJson<SeasonalObservabilityCacheEnvelope>(rawValue);
            if (envelope == null ||
                (envelope.SchemaVersion != 2 &&
                 envelope.SchemaVersion != 3 &&
                 envelope.SchemaVersion != 4) ||
                !string.Equals(envelope.ObservatorySignature, observatorySignature, StringComparison.Ordinal))
            {
                // A stale or mismatched local entry is not deleted here; a valid download
                // overwrites it.
                return await TryDownloadSeasonalObservabilityCacheFromBackendAsync(observatorySignature);
            }

            _seasonalCacheEnvelopeCache = envelope;
            return envelope;
        }

        private async Task<SeasonalObservabilityCacheEnvelope?> TryDownloadSeasonalObservabilityCacheFromBackendAsync(string observatorySignature)
        {
            string backendKey = BuildSeasonalObservabilityBackendStorageKey(observatorySignature);
            // TryAdd lets each backend key be tried at most once while the dictionary holds it, so
            // repeated misses don't refetch. The mark stays even when the download finds nothing
            // or throws.
            if (!_seasonalBackendSyncAttempted.TryAdd(backendKey, true))
            {
                return null;
            }

            try
            {
                var backendValue = await TryGetUserKeyStorageEntryAsync(backendKey);
                var downloadedEnvelope = DeserializeCompressedJson<SeasonalObservabilityCacheEnvelope>(backendValue?.Value);
                if (downloadedEnvelope == null ||
                    (downloadedEnvelope.SchemaVersion != 2 &&
                     downloadedEnvelope.SchemaVersion != 3 &&
                     downloadedEnvelope.SchemaVersion != 4) ||
                    !string.Equals(downloadedEnvelope.ObservatorySignature, observatorySignature, StringComparison.Ordinal))
                {
                    return null;
                }

                // Stores the backend string unchanged, since it is already in the compressed
                // serialized form the local store holds.
                await InvokeJsVoidAsync("setDsoMetadataValue",
                    BuildSeasonalObservabilityMetadataKey(observatorySignature),
                    backendValue!.Value);

                _seasonalCacheEnvelopeCache = downloadedEnvelope;
                return downloadedEnvelope;
            }
            catch
            {
                // Any failure during download or local storage counts as no cache.
                return null;
            }
        }

        private async Task TryUploadSeasonalObservabilityCacheToBackendAsync(string observatorySignature, string serializedEnvelope)
        {
            string backendKey = BuildSeasonalObservabilityBackendStorageKey(observatorySignature);

            try
            {
                await TryUpdateUserKeyStorageEntryAsync(backendKey, serializedEnvelope);
                // Marking the key after a successful upload stops a later lookup from downloading
                // what was just uploaded.
                _seasonalBackendSyncAttempted[backendKey] = true;
            }
            catch
            {
                // Non-critical.
            }
        }

        /// <summary>
        /// Returns true only when the envelope's date range contains the whole requested range.
        /// Example: coverage from anchor − 5 to anchor + 100 with 90 requested days gives
        /// requestedEnd anchor + 89, which lies inside, so the result is true. Unparseable dates,
        /// DayCount 0 or zero requested days give false.
        /// </summary>
        private static bool HasSeasonalCoverage(
            SeasonalObservabilityCacheEnvelope? envelope,
            DateTime anchorDate,
            int requestedDays)
        {
            if (envelope == null || envelope.DayCount <= 0 || requestedDays <= 0)
            {
                return false;
            }

            var start = TryParseSeasonalDate(envelope.CoverageStartDate);
            var end = TryParseSeasonalDate(envelope.CoverageEndDate);
            if (start == null || end == null)
            {
                return false;
            }

            var requestedEnd = anchorDate.Date.AddDays(requestedDays - 1);
            return anchorDate.Date >= start.Value.Date && requestedEnd <= end.Value.Date;
        }
    }
}
