/*
 * Reads a packed binary seasonal cache and turns it into per-object lookups of daily observable
 * minutes, with optional per-day moon illumination and per-object moon distance. It also manages
 * an exact-minutes lookup held in three tiers: an in-memory dictionary, browser storage reached
 * through JS interop, and a backend key store. The tiers are tried in that order. Persisting
 * writes to browser storage first, then to the backend, then to memory. The file ends with small
 * helpers for hour-angle windows, interval overlap, gzip-plus-base64 JSON and SHA-256 hex.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Blazor.Model;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.JSInterop;
using Shared.Model;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api;

public partial class IndexedDbDsoService : IIndexedDbDsoService
{
    /// <summary>
    /// Sums each candidate's minutes over a window that starts at the anchor day. For example, with
    /// coverage starting Jan 1, an anchor of Jan 11, DayCount 30 and requestedDays 28,
    /// startDayIndex is 10 and daysToScan is min(28, 20) = 20. If the anchor falls after the
    /// coverage end, daysToScan goes negative, the loop is skipped and the candidate is still
    /// recorded with 0. With early stop on, the stored total is the partial sum that first reached
    /// the threshold.
    /// </summary>
    private Dictionary<Guid, int> BuildSeasonalMinutesLookup(
        SeasonalObservabilityCacheEnvelope envelope,
        HashSet<Guid> candidateIds,
        DateTime anchorDate,
        int requestedDays,
        int thresholdMinutes,
        bool stopWhenThresholdReached)
    {
        // Only IDs found both in the buffer and in candidateIds are added, so absent candidates
        // have no key at all.
        var result = new Dictionary<Guid, int>(candidateIds.Count);
        if (candidateIds.Count == 0 || envelope.EntryCount <= 0 || envelope.EntryData.Length == 0)
        {
            return result;
        }

        var coverageStart = TryParseSeasonalDate(envelope.CoverageStartDate);
        if (!coverageStart.HasValue)
        {
            return result;
        }

        // An anchor before coverage start is clamped to day 0, so the window starts at coverage
        // start rather than shifting later.
        int startDayIndex = Math.Max(0, (anchorDate.Date - coverageStart.Value.Date).Days);
        // Each entry is the GUID bytes followed by DayCount little-endian ushort minute values.
        // For DayCount 30 that is the GUID bytes plus 60.
        int entryStride = SeasonalObservabilityEntryGuidBytes + envelope.DayCount * 2;
        var span = envelope.EntryData.AsSpan();
        int offset = 0;
        // Stops at EntryCount or when a whole entry no longer fits, so a truncated tail in
        // EntryData is ignored instead of read past the end.
        for (int entryIndex = 0; entryIndex < envelope.EntryCount && offset + entryStride <= span.Length; entryIndex++, offset += entryStride)
        {
            var dsoId = new Guid(span.Slice(offset, SeasonalObservabilityEntryGuidBytes));
            if (!candidateIds.Contains(dsoId))
            {
                continue;
            }

            int total = 0;
            int daysToScan = Math.Min(requestedDays, envelope.DayCount - startDayIndex);
            int minuteOffset = offset + SeasonalObservabilityEntryGuidBytes + (startDayIndex * 2);
            for (int i = 0; i < daysToScan; i++)
            {
                total += BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(minuteOffset + (i * 2), 2));
                if (stopWhenThresholdReached && thresholdMinutes > 0 && total >= thresholdMinutes)
                {
                    break;
                }
            }

            // If an ID appears twice in the buffer, the later entry's total replaces the earlier
            // one.
            result[dsoId] = total;
        }

        return result;
    }

    /// <summary>
    /// Reads one day's minutes and moon distance per candidate, using the anchor day (or day 0 if
    /// the anchor is before coverage). Returns empty when the anchor is on or after the coverage
    /// end.
    /// </summary>
    private Dictionary<Guid, SeasonalSingleDayCacheMetrics> BuildSeasonalSingleDayMetricsLookup(
        SeasonalObservabilityCacheEnvelope envelope,
        HashSet<Guid> candidateIds,
        DateTime anchorDate)
    {
        var result = new Dictionary<Guid, SeasonalSingleDayCacheMetrics>(candidateIds.Count);
        if (candidateIds.Count == 0 || envelope.EntryCount <= 0 || envelope.DayCount <= 0 || envelope.EntryData.Length == 0)
        {
            return result;
        }

        var coverageStart = TryParseSeasonalDate(envelope.CoverageStartDate);
        if (!coverageStart.HasValue)
        {
            return result;
        }

        int startDayIndex = Math.Max(0, (anchorDate.Date - coverageStart.Value.Date).Days);
        if (startDayIndex >= envelope.DayCount)
        {
            return result;
        }

        int entryStride = SeasonalObservabilityEntryGuidBytes + envelope.DayCount * 2;
        var span = envelope.EntryData.AsSpan();
        int offset = 0;
        for (int entryIndex = 0; entryIndex < envelope.EntryCount && offset + entryStride <= span.Length; entryIndex++, offset += entryStride)
        {
            var dsoId = new Guid(span.Slice(offset, SeasonalObservabilityEntryGuidBytes));
            if (!candidateIds.Contains(dsoId))
            {
                continue;
            }

            int minuteOffset = offset + SeasonalObservabilityEntryGuidBytes + (startDayIndex * 2);
            ushort observableMinutes = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(minuteOffset, 2));
            // entryIndex is the entry's position in EntryData. The moon-distance table is laid out
            // in the same entry order, so that position selects the matching row.
            result[dsoId] = new SeasonalSingleDayCacheMetrics
            {
                ObservableMinutes = observableMinutes,
                MinimumMoonDistanceDegrees = TryReadCachedMoonDistanceDegrees(
                    envelope,
                    entryIndex,
                    startDayIndex)
            };
        }

        return result;
    }

    /// <summary>
    /// Returns the raw per-day minutes for each candidate, starting at the anchor day and capped by
    /// the days left in coverage.
    /// </summary>
    private Dictionary<Guid, ushort[]> BuildSeasonalDailyFlatLookup(
        SeasonalObservabilityCacheEnvelope envelope,
        HashSet<Guid> candidateIds,
        DateTime anchorDate,
        int requestedDays)
    {
        var result = new Dictionary<Guid, ushort[]>(candidateIds.Count);
        if (candidateIds.Count == 0 || envelope.EntryCount <= 0 || envelope.EntryData.Length == 0)
        {
            return result;
        }

        var coverageStart = TryParseSeasonalDate(envelope.CoverageStartDate);
        if (!coverageStart.HasValue)
        {
            return result;
        }

        int startDayIndex = Math.Max(0, (anchorDate.Date - coverageStart.Value.Date).Days);
        int entryStride = SeasonalObservabilityEntryGuidBytes + envelope.DayCount * 2;
        var span = envelope.EntryData.AsSpan();
        int offset = 0;
        for (int entryIndex = 0; entryIndex < envelope.EntryCount && offset + entryStride <= span.Length; entryIndex++, offset += entryStride)
        {
            var dsoId = new Guid(span.Slice(offset, SeasonalObservabilityEntryGuidBytes));
            if (!candidateIds.Contains(dsoId))
            {
                continue;
            }

            // Math.Max keeps the array length at zero, not negative, when the anchor is past
            // coverage, so those candidates map to an empty array.
            int daysAvailable = Math.Max(0, Math.Min(requestedDays, envelope.DayCount - startDayIndex));
            int minutesStart = offset + SeasonalObservabilityEntryGuidBytes + (startDayIndex * 2);
            var minutesByDay = new ushort[daysAvailable];
            for (int i = 0; i < daysAvailable; i++)
            {
                minutesByDay[i] = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(minutesStart + (i * 2), 2));
            }

            result[dsoId] = minutesByDay;
        }

        return result;
    }

    /// <summary>
    /// Builds a per-date record for one object between startDate and endDate inclusive, clipped to
    /// the coverage range. Every date in range gets a record even if the object is not in the
    /// buffer. In that case minutes are 0 and moon distance is null, while moon illumination is
    /// still read because it is per day, not per object.
    /// </summary>
    private IReadOnlyDictionary<DateTime, SeasonalCachedImagingDay> BuildCachedImagingDayLookup(
        SeasonalObservabilityCacheEnvelope envelope,
        Guid dsoId,
        DateTime startDate,
        DateTime endDate)
    {
        var result = new Dictionary<DateTime, SeasonalCachedImagingDay>();
        if (envelope.EntryCount <= 0 || envelope.DayCount <= 0 || endDate.Date < startDate.Date)
        {
            return result;
        }

        var coverageStart = TryParseSeasonalDate(envelope.CoverageStartDate);
        if (!coverageStart.HasValue)
        {
            return result;
        }

        // For example, coverage starting Mar 1 with startDate Feb 25 and endDate Mar 5 gives
        // startDayIndex 0, effectiveStartDate Mar 1 and requestedDays 5.
        int startDayIndex = Math.Max(0, (startDate.Date - coverageStart.Value.Date).Days);
        var effectiveStartDate = coverageStart.Value.Date.AddDays(startDayIndex);
        int requestedDays = (endDate.Date - effectiveStartDate).Days + 1;
        int daysToScan = Math.Min(requestedDays, envelope.DayCount - startDayIndex);
        if (daysToScan <= 0)
        {
            return result;
        }

        int entryStride = SeasonalObservabilityEntryGuidBytes + envelope.DayCount * 2;
        var span = envelope.EntryData.AsSpan();
        int offset = 0;
        // -1 marks "object not found" and is checked again when the records are built.
        int entryOrdinal = -1;
        // The stack buffer is at most DayCount long, because daysToScan is capped by the days
        // remaining in coverage.
        Span<ushort> observableMinutesByDay = stackalloc ushort[daysToScan];
        for (int entryIndex = 0; entryIndex < envelope.EntryCount && offset + entryStride <= span.Length; entryIndex++, offset += entryStride)
        {
            var candidateId = new Guid(span.Slice(offset, SeasonalObservabilityEntryGuidBytes));
            if (candidateId != dsoId)
            {
                continue;
            }

            entryOrdinal = entryIndex;
            int minuteOffset = offset + SeasonalObservabilityEntryGuidBytes + (startDayIndex * 2);
            for (int i = 0; i < daysToScan; i++)
            {
                observableMinutesByDay[i] = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(minuteOffset + (i * 2), 2));
            }

            // Only the first matching entry is read.
            break;
        }

        for (int i = 0; i < daysToScan; i++)
        {
            var date = effectiveStartDate.AddDays(i);
            var observableMinutes = entryOrdinal >= 0 ? observableMinutesByDay[i] : (ushort)0;
            result[date] = new SeasonalCachedImagingDay
            {
                Date = date,
                ObservableMinutes = observableMinutes,
                MoonIlluminationFraction = TryReadCachedMoonIlluminationFraction(envelope, startDayIndex + i),
                MinimumMoonDistanceDegrees = entryOrdinal >= 0
                    ? TryReadCachedMoonDistanceDegrees(envelope, entryOrdinal, startDayIndex + i)
                    : null
            };
        }

        return result;
    }

    /// <summary>
    /// Scales the stored value by 1/10000, so a stored 5000 becomes 0.5. Returns null when the
    /// table lacks that day.
    /// </summary>
    private static double? TryReadCachedMoonIlluminationFraction(
        SeasonalObservabilityCacheEnvelope envelope,
        int absoluteDayIndex)
    {
        var hundredths = TryReadCachedMoonIlluminationHundredths(
            envelope,
            absoluteDayIndex);
        if (hundredths is null)
        {
            return null;
        }

        return hundredths.Value / 10000d;
    }

    private static ushort? TryReadCachedMoonIlluminationHundredths(
        SeasonalObservabilityCacheEnvelope envelope,
        int absoluteDayIndex)
    {
        // The illumination table holds one ushort per coverage day, shared by all entries. It is
        // null when the flag is off or the table is too short for the day.
        if (!envelope.IncludesMoonPhase ||
            envelope.MoonIlluminationData.Length < (absoluteDayIndex + 1) * 2)
        {
            return null;
        }

        return BinaryPrimitives.ReadUInt16LittleEndian(
            envelope.MoonIlluminationData.AsSpan(absoluteDayIndex * 2, 2));
    }

    /// <summary>
    /// Divides the stored value by 100, so 4523 becomes 45.23 degrees. A stored 0 is treated as no
    /// data and returns null.
    /// </summary>
    private static double? TryReadCachedMoonDistanceDegrees(
        SeasonalObservabilityCacheEnvelope envelope,
        int entryOrdinal,
        int absoluteDayIndex)
    {
        var hundredths = TryReadCachedMoonDistanceHundredths(
            envelope,
            entryOrdinal,
            absoluteDayIndex);
        if (hundredths is null || hundredths.Value <= 0)
        {
            return null;
        }

        return hundredths.Value / 100d;
    }

    private static ushort? TryReadCachedMoonDistanceHundredths(
        SeasonalObservabilityCacheEnvelope envelope,
        int entryOrdinal,
        int absoluteDayIndex)
    {
        if (!envelope.IncludesMoonDistance ||
            envelope.MoonDistanceEntryData.Length == 0 ||
            absoluteDayIndex < 0)
        {
            return null;
        }

        // Rows here have no GUID prefix, just DayCount ushorts per entry. For DayCount 30, ordinal
        // 2 and day 5, the offset is 2*60 + 5*2 = 130.
        int entryStride = envelope.DayCount * 2;
        int offset = entryOrdinal * entryStride + absoluteDayIndex * 2;
        // Returns null rather than throwing when the ordinal or day falls beyond the stored table.
        if (offset + 2 > envelope.MoonDistanceEntryData.Length)
        {
            return null;
        }

        return BinaryPrimitives.ReadUInt16LittleEndian(
            envelope.MoonDistanceEntryData.AsSpan(offset, 2));
    }

    /// <summary>
    /// Resolves the exact lookup for one signature, anchor and window. It checks memory first, then
    /// browser storage, then the backend. A stored envelope is accepted only if its schema version
    /// is 2 and its signature, yyyy-MM-dd anchor and requested days all match. Any mismatch or
    /// missing value falls through to the backend. An empty backend result is not memoized, so
    /// later calls read browser storage again.
    /// </summary>
    private async Task<ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>> GetSeasonalExactMinutesLookupAsync(
        string observatorySignature,
        DateTime anchorDate,
        int requestedDays)
    {
        var metadataKey = BuildSeasonalExactObservabilityMetadataKey(
            observatorySignature,
            anchorDate,
            requestedDays);
        if (_seasonalExactLookupCache.TryGetValue(metadataKey, out var cachedLookup))
        {
            return cachedLookup;
        }

        var serializedLookup = await InvokeJsAsync<string?>(
            "getDsoMetadataValue",
            metadataKey);

        var envelope = DeserializeCompressedJson<SeasonalExactObservabilityCacheEnvelope>(serializedLookup);
        if (envelope is null ||
            envelope.SchemaVersion != 2 ||
            !string.Equals(envelope.ObservatorySignature, observatorySignature, StringComparison.Ordinal) ||
            !string.Equals(envelope.AnchorDate, anchorDate.ToString("yyyy-MM-dd"), StringComparison.Ordinal) ||
            envelope.RequestedDays != requestedDays)
        {
            return await TryDownloadSeasonalExactMinutesLookupFromBackendAsync(
                observatorySignature,
                anchorDate,
                requestedDays);
        }

        // Also fills the per-object cache keyed by signature, anchor, days and object ID, so
        // single-object reads can skip the full lookup.
        foreach (var pair in envelope.Entries)
        {
            _seasonalExactMinutesCache[
                    BuildSeasonalExactMinutesCacheKey(observatorySignature, anchorDate, requestedDays, pair.Key)] =
                pair.Value;
        }

        // A fresh concurrent copy is memoized under the metadata key. Later calls for the same key
        // return this same instance.
        var exactLookup = new ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>(envelope.Entries);
        _seasonalExactLookupCache[metadataKey] = exactLookup;
        return exactLookup;
    }

    /// <summary>
    /// Fetches the lookup from the backend at most once per key while the attempted-set holds that
    /// key. Repeat calls get an empty dictionary without a request. A timeout, a mismatched
    /// envelope or any exception also returns empty, and the flag stays set, so no retry follows.
    /// </summary>
    private async Task<ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>> TryDownloadSeasonalExactMinutesLookupFromBackendAsync(
        string observatorySignature,
        DateTime anchorDate,
        int requestedDays)
    {
        var backendKey = BuildSeasonalExactObservabilityBackendStorageKey(
            observatorySignature,
            anchorDate,
            requestedDays);
        if (!_seasonalExactBackendSyncAttempted.TryAdd(backendKey, true))
        {
            return new ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>();
        }

        try
        {
            var storageEntry = await TryGetUserKeyStorageEntryAsync(backendKey);
            var downloadedEnvelope = DeserializeCompressedJson<SeasonalExactObservabilityCacheEnvelope>(storageEntry?.Value);
            if (downloadedEnvelope is null ||
                downloadedEnvelope.SchemaVersion != 2 ||
                !string.Equals(downloadedEnvelope.ObservatorySignature, observatorySignature, StringComparison.Ordinal) ||
                !string.Equals(downloadedEnvelope.AnchorDate, anchorDate.ToString("yyyy-MM-dd"), StringComparison.Ordinal) ||
                downloadedEnvelope.RequestedDays != requestedDays)
            {
                return new ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>();
            }

            var localKey = BuildSeasonalExactObservabilityMetadataKey(
                observatorySignature,
                anchorDate,
                requestedDays);
            // The raw stored string is copied into browser storage so the next lookup is served
            // locally. storageEntry cannot be null here, because a null entry would have failed
            // deserialization above.
            await InvokeJsVoidAsync(
                "setDsoMetadataValue",
                localKey,
                storageEntry!.Value);

            foreach (var pair in downloadedEnvelope.Entries)
            {
                _seasonalExactMinutesCache[
                        BuildSeasonalExactMinutesCacheKey(observatorySignature, anchorDate, requestedDays, pair.Key)] =
                    pair.Value;
            }

            var exactLookup = new ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>(downloadedEnvelope.Entries);
            _seasonalExactLookupCache[localKey] = exactLookup;
            return exactLookup;
        }
        catch
        {
            return new ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry>();
        }
    }

    /// <summary>
    /// Cancellation is checked only before any work starts. Once the browser-storage write has
    /// begun, the backend upload and memory update run regardless.
    /// </summary>
    private async Task PersistSeasonalExactMinutesLookupAsync(
        string observatorySignature,
        DateTime anchorDate,
        int requestedDays,
        ConcurrentDictionary<Guid, SeasonalExactObservabilityEntry> exactLookup,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var envelope = new SeasonalExactObservabilityCacheEnvelope
        {
            ObservatorySignature = observatorySignature,
            AnchorDate = anchorDate.ToString("yyyy-MM-dd"),
            RequestedDays = requestedDays,
            GeneratedAtUtc = DateTime.UtcNow,
            Entries = exactLookup.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
        };

        var serializedPayload = SerializeCompressedJson(envelope);
        await InvokeJsVoidAsync(
            "setDsoMetadataValue",
            BuildSeasonalExactObservabilityMetadataKey(observatorySignature, anchorDate, requestedDays),
            serializedPayload);
        await TryUploadSeasonalExactMinutesLookupToBackendAsync(
            observatorySignature,
            anchorDate,
            requestedDays,
            serializedPayload);

        // Memoizes the same instance the caller passed in, so later changes the caller makes to it
        // are visible to lookups.
        _seasonalExactLookupCache[
            BuildSeasonalExactObservabilityMetadataKey(observatorySignature, anchorDate, requestedDays)] = exactLookup;
    }

    /// <summary>
    /// Uploads the serialized payload under the backend key and swallows any failure. On success or
    /// timeout it marks the key as attempted, which stops a later download for that key.
    /// </summary>
    private async Task TryUploadSeasonalExactMinutesLookupToBackendAsync(
        string observatorySignature,
        DateTime anchorDate,
        int requestedDays,
        string serializedPayload)
    {
        var backendKey = BuildSeasonalExactObservabilityBackendStorageKey(
            observatorySignature,
            anchorDate,
            requestedDays);

        try
        {
            await TryUpdateUserKeyStorageEntryAsync(
                backendKey,
                serializedPayload);

            _seasonalExactBackendSyncAttempted[backendKey] = true;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Races the request against SeasonalBackendSyncTimeout. On timeout it returns null and leaves
    /// the request running unobserved.
    /// </summary>
    private async Task<UserKeyStorageDTO?> TryGetUserKeyStorageEntryAsync(string key)
    {
        var getTask = _userKeyStorageApiService.GetByKeyAsync(key);
        var completedTask = await Task.WhenAny(getTask, Task.Delay(SeasonalBackendSyncTimeout));
        return completedTask == getTask ? await getTask : null;
    }

    private async Task<List<UserKeyStorageDTO>> TryGetAllUserKeyStorageEntriesAsync()
    {
        var getTask = _userKeyStorageApiService.GetAllAsync();
        var completedTask = await Task.WhenAny(getTask, Task.Delay(SeasonalBackendSyncTimeout));
        // Returns an empty list if the backend does not answer within the timeout.
        return completedTask == getTask ? await getTask : [];
    }

    private async Task TryUpdateUserKeyStorageEntryAsync(string key, string value)
    {
        var updateTask = _userKeyStorageApiService.UpdateByKeyAsync(key, value);
        var completedTask = await Task.WhenAny(updateTask, Task.Delay(SeasonalBackendSyncTimeout));
        // Awaiting the finished task rethrows its exception, so a real failure reaches the caller
        // while a timeout returns silently.
        if (completedTask == updateTask)
        {
            await updateTask;
        }
    }

    private async Task TryDeleteUserKeyStorageEntryAsync(Guid id)
    {
        var deleteTask = _userKeyStorageApiService.DeleteAsync(id);
        var completedTask = await Task.WhenAny(deleteTask, Task.Delay(SeasonalBackendSyncTimeout));
        if (completedTask == deleteTask)
        {
            // Awaits only to surface any exception from a delete that finished in time. Its result
            // is discarded.
            _ = await deleteTask;
        }
    }

    private static string BuildSeasonalExactObservabilityMetadataKey(
        string observatorySignature,
        DateTime anchorDate,
        int requestedDays)
    {
        // The local key is the prefix, signature, anchor date and window length joined by colons.
        return $"{SeasonalExactObservabilityCacheMetadataKeyPrefix}{observatorySignature}:{anchorDate:yyyy-MM-dd}:{requestedDays}";
    }

    private static string BuildSeasonalExactObservabilityBackendStorageKey(
        string observatorySignature,
        DateTime anchorDate,
        int requestedDays)
    {
        // Same fields as the local key, with an extra "__cache__:" prefix to separate cache rows
        // in the user's backend key store.
        return $"__cache__:{SeasonalExactObservabilityCacheMetadataKeyPrefix}{observatorySignature}:{anchorDate:yyyy-MM-dd}:{requestedDays}";
    }

    private static DateTime? TryParseSeasonalDate(string? value)
    {
        // Uses the current culture's date parsing and drops any time of day. Null or unparsable
        // text gives null.
        return DateTime.TryParse(value, out var parsed) ? parsed.Date : null;
    }

    /// <summary>
    /// Returns the half-width, in hours, of the hour-angle range where an object at the given
    /// declination stays at or above the minimum altitude. It solves cos H = (sin h - sin φ sin δ)
    /// / (cos φ cos δ). acos gives radians, and * 12 / π converts them to hours, so cosArg 0 gives
    /// 6 hours. Null means the object never reaches the altitude, and 12 means it never drops below
    /// it.
    /// </summary>
    private static double? TryCalculateHourAngleWindowHours(
        double declinationDegrees,
        double observatoryLatitudeDegrees,
        double minimumAltitudeDegrees)
    {
        var latitude = observatoryLatitudeDegrees * Math.PI / 180.0;
        var declination = declinationDegrees * Math.PI / 180.0;
        var minimumAltitude = minimumAltitudeDegrees * Math.PI / 180.0;

        var denominator = Math.Cos(latitude) * Math.Cos(declination);
        // At a pole, or at declination ±90, the altitude is fixed at 90 - |φ - δ|, so the answer
        // is either all-day (12) or never (null).
        if (Math.Abs(denominator) < 1e-12)
        {
            return 90.0 - Math.Abs(observatoryLatitudeDegrees - declinationDegrees) >= minimumAltitudeDegrees
                ? 12.0
                : null;
        }

        var cosArg = (Math.Sin(minimumAltitude) - Math.Sin(latitude) * Math.Sin(declination)) / denominator;
        // cosArg above 1 means even the transit altitude is below the minimum.
        if (cosArg > 1.0)
        {
            return null;
        }

        // cosArg below -1 means the object stays above the minimum even at lower culmination.
        if (cosArg < -1.0)
        {
            return 12.0;
        }

        return Math.Acos(cosArg) * 12.0 / Math.PI;
    }

    private static double NormalizeHours(double value)
    {
        // C#'s % keeps the sign of the dividend, so -3 % 24 is -3 and needs +24 to become 21.
        var normalized = value % 24.0;
        return normalized < 0 ? normalized + 24.0 : normalized;
    }

    private static double ExpandIntervalEnd(double startHours, double endHours)
    {
        // Treats an end before the start as crossing midnight, so 22 to 2 becomes 22 to 26.
        return endHours >= startHours ? endHours : endHours + 24.0;
    }

    private static double GetIntervalOverlapHours(
        double startA,
        double endA,
        double startB,
        double endB)
    {
        // Both intervals must be on the same expanded scale. For example, [20, 26] and [24, 30]
        // overlap by 2 hours, and disjoint intervals give 0.
        var overlapStart = Math.Max(startA, startB);
        var overlapEnd = Math.Min(endA, endB);
        return Math.Max(0.0, overlapEnd - overlapStart);
    }

    /// <summary>
    /// Produces a base64 string of gzip-compressed UTF-8 JSON, the format DeserializeCompressedJson
    /// reads first.
    /// </summary>
    private static string SerializeCompressedJson<T>(T value)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(value, JsonSerializerOptions.Default);
        using var outputStream = new MemoryStream();
        // leaveOpen keeps outputStream usable after the gzip stream is disposed. Disposing it
        // flushes the gzip footer before ToArray runs.
        using (var gzipStream = new System.IO.Compression.GZipStream(
                   outputStream,
                   System.IO.Compression.CompressionLevel.Fastest,
                   leaveOpen: true))
        {
            gzipStream.Write(json, 0, json.Length);
        }

        return Convert.ToBase64String(outputStream.ToArray());
    }

    /// <summary>
    /// Returns default for null, blank or unreadable input instead of throwing.
    /// </summary>
    private static T? DeserializeCompressedJson<T>(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return default;
        }

        try
        {
            using var inputStream = new MemoryStream(Convert.FromBase64String(value));
            using var gzipStream = new System.IO.Compression.GZipStream(
                inputStream,
                System.IO.Compression.CompressionMode.Decompress);
            return JsonSerializer.Deserialize<T>(gzipStream);
        }
        catch (FormatException)
        {
            // Text that is not valid base64 is retried as plain JSON, so uncompressed values in
            // storage can still be read.
            try
            {
                return JsonSerializer.Deserialize<T>(value);
            }
            catch
            {
                return default;
            }
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters.
    /// </summary>
    private static string ComputeHashHex(string value)
    {
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
        var builder = new StringBuilder(bytes.Length * 2);
        foreach (var b in bytes)
        {
            builder.Append(b.ToString("x2"));
        }

        return builder.ToString();
    }

}
