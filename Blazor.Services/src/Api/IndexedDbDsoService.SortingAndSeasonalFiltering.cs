/*
 * Sorts and filters offline deep-sky search results, works out a coordinate box for nearby
 * searches, and applies seasonal observability using a per-observatory cache. ApplyOfflineSorting
 * orders the wrapped query by the requested field, and puts exact name matches first whenever a
 * search term is present. ApplySeasonalObservabilityFilteringAsync first makes sure the seasonal
 * cache exists and covers the needed days. It then looks up each candidate's observable minutes
 * and daily profile, and keeps only candidates that meet the minimum-hours threshold.
 * CanUseSeasonalCacheForPointInTimeObservabilityAsync decides whether a point-in-time request
 * exactly matches one cached astronomical night, so that the cache can answer it.
 */
using System.Data.SqlTypes;
using System.Linq.Expressions;
using Blazor.Model;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Blazor.Model.SessionData;
using Microsoft.Extensions.Logging;
using Shared.Model;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;
using System.Text.Json.Serialization;
using Microsoft.JSInterop;

namespace Blazor.Services.Api
{
    public partial class IndexedDbDsoService : IIndexedDbDsoService
    {
        /// <summary>
        /// Builds the ordering for offline results; every branch ends in a tie-breaker, so rows
        /// with equal primary keys still come out in a fixed order.
        /// </summary>
        private IOrderedQueryable<OfflineDeepSkyObjectQueryWrapper> ApplyOfflineSorting(
            IQueryable<OfflineDeepSkyObjectQueryWrapper> query,
            DeepSkyObjectSearchFilterDto filterDto)
        {
            // Holds filterDto.SortAscending: when it is true, the primary key of each explicit
            // sort field is ordered ascending, because it is passed as the ascending argument of
            // ApplyPrimarySort.
            var descending = filterDto.SortAscending;
            // Any non-blank search term makes ExactMatchRank the first key, ahead of the chosen
            // field.
            var prioritizeExactMatches = !string.IsNullOrWhiteSpace(filterDto.SearchTerm);

            // Unknown sort fields fall to the default arm, which ignores the sort direction and
            // orders by relevance, highest first.
            return filterDto.SortBy switch
            {
                SortField.Relevance => prioritizeExactMatches
                    ? (descending
                        ? query
                            .OrderByDescending(w => w.ExactMatchRank)
                            .ThenBy(w => w.RelevanceScore)
                            .ThenBy(w => w.DeepSkyObject.Identifier)
                        : query
                            .OrderByDescending(w => w.ExactMatchRank)
                            .ThenByDescending(w => w.RelevanceScore)
                            .ThenBy(w => w.DeepSkyObject.Identifier))
                    : descending
                        ? query
                            .OrderBy(w => w.RelevanceScore)
                            .ThenBy(w => w.DeepSkyObject.Identifier)
                        : query
                            .OrderByDescending(w => w.RelevanceScore)
                            .ThenBy(w => w.DeepSkyObject.Identifier),
                SortField.Ra => ApplyPrimarySort(w => w.DeepSkyObject.RightAscension, descending)
                    .ThenBy(w => w.RelevanceScore),
                SortField.Declination => ApplyPrimarySort(w => w.DeepSkyObject.Declination, descending)
                    .ThenBy(w => w.RelevanceScore),
                SortField.BaseType => ApplyPrimarySort(w => w.DeepSkyObject.BaseType, descending)
                    .ThenBy(w => w.RelevanceScore),
                SortField.Name => ApplyPrimarySort(w => w.DeepSkyObject.Identifier, descending)
                    .ThenBy(w => w.RelevanceScore),
                SortField.Size => descending
                    ? ApplyPrimarySort(w => w.DeepSkyObject.SizeMaxArcmin ?? double.MaxValue, true).ThenBy(w => w.RelevanceScore)
                    : ApplyPrimarySort(w => w.DeepSkyObject.SizeMaxArcmin ?? double.MinValue, false)
                        .ThenBy(w => w.RelevanceScore),
                SortField.Magnitude => descending
                    ? ApplyPrimarySort(w => w.DeepSkyObject.MagnitudeV ?? double.MaxValue, true).ThenBy(w => w.RelevanceScore)
                    : ApplyPrimarySort(w => w.DeepSkyObject.MagnitudeV ?? double.MinValue, false).ThenBy(w => w.RelevanceScore),
                SortField.Observable => descending
                    ? ApplyPrimarySort(w => w.ObservableMinutes ?? 0, true).ThenBy(w => w.RelevanceScore)
                    : ApplyPrimarySort(w => w.ObservableMinutes ?? 0, false).ThenBy(w => w.RelevanceScore),
                _ => prioritizeExactMatches
                    ? query
                        .OrderByDescending(w => w.ExactMatchRank)
                        .ThenByDescending(w => w.RelevanceScore)
                        .ThenBy(w => w.DeepSkyObject.Identifier)
                    : query.OrderByDescending(w => w.RelevanceScore).ThenBy(w => w.DeepSkyObject.Identifier)
            };

            // Captures query and prioritizeExactMatches from the enclosing method, so each field
            // arm only supplies its key and direction.
            IOrderedQueryable<OfflineDeepSkyObjectQueryWrapper> ApplyPrimarySort<TKey>(
                Expression<Func<OfflineDeepSkyObjectQueryWrapper, TKey>> keySelector,
                bool ascending)
            {
                if (prioritizeExactMatches)
                {
                    // Exact matches always rank first, whichever direction the field key is sorted
                    // in.
                    var rankedQuery = query.OrderByDescending(w => w.ExactMatchRank);
                    return ascending ? rankedQuery.ThenBy(keySelector) : rankedQuery.ThenByDescending(keySelector);
                }

                return ascending ? query.OrderBy(keySelector) : query.OrderByDescending(keySelector);
            }
        }

        /// <summary>
        /// Calcolo range coordinate per ricerca offline nearby
        /// </summary>
        private (double MinRA, double MaxRA, double MinDec, double MaxDec) CalculateNearbySearchCoordinateRange(
            double centerRA,
            double centerDec,
            double radiusDegrees)
        {
            // Range per declinazione (semplice)
            var minDec = Math.Max(-90.0, centerDec - radiusDegrees);
            // Declination is clamped to the poles. For example, centre 85° with radius 10° gives
            // the range 75° to 90°.
            var maxDec = Math.Min(90.0, centerDec + radiusDegrees);

            // Range per ascensione retta (più complesso per le coordinate sferiche)
            // Fattore di correzione per latitudine
            var decCorrection = Math.Cos(Math.Abs(centerDec) * Math.PI / 180.0);

            // Se siamo vicino ai poli, usa range completo RA
            if (decCorrection < 0.1)
            {
                // Below 0.1 the cosine means |dec| is above about 84.3°, where a small radius
                // already spans most hours of right ascension.
                return (0.0, 24.0, minDec, maxDec);
            }

            // Calcola delta RA corretto
            var deltaRA = (radiusDegrees / decCorrection) / 15.0; // Converti gradi in ore

            // Se il delta è troppo grande, usa range completo
            if (deltaRA > 12.0)
            {
                // A half-width over 12 hours would cover the whole circle, so the full range is
                // returned instead.
                return (0.0, 24.0, minDec, maxDec);
            }

            // Calcola range RA con wrap-around
            var minRA = centerRA - deltaRA;
            // Example: centre 23.5h, dec 0°, radius 15° gives deltaRA 1h, so the range is 22.5h to
            // 24.5h before wrapping.
            var maxRA = centerRA + deltaRA;

            // Gestione wrap-around
            if (minRA < 0.0) minRA += 24.0;
            // After wrapping the example becomes 22.5h to 0.5h; a minRA greater than maxRA marks a
            // range that crosses 0h.
            if (maxRA >= 24.0) maxRA -= 24.0;

            return (minRA, maxRA, minDec, maxDec);
        }

        private static bool HasSeasonalObservabilityFilter(DeepSkyObjectSearchFilterDto filterDto)
        {
            // A null filter counts as having no seasonal filter.
            return filterDto?.HasSeasonalObservabilityFilter() == true;
        }

        private static bool HasPointInTimeObservabilityFilter(DeepSkyObjectSearchFilterDto filterDto)
        {
            return filterDto?.HasPointInTimeObservabilityFilter() == true;
        }

        private async Task<bool> CanUseSeasonalCacheForPointInTimeObservabilityAsync(
            DeepSkyObjectSearchFilterDto filterDto,
            CancellationToken cancellationToken)
        {
            // Stops before any observatory or astronomy lookup if the request has already been
            // cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            var observatory = _sessionData.SelectedObservatory;
            if (observatory == null || !HasPointInTimeObservabilityFilter(filterDto))
            {
                return false;
            }

            var requiresMoonProfile = filterDto.RequiredObservabilityFilters?.Any() == true;
            // Moon-related filters are only accepted when there is exactly one; two or more reject
            // the cache path.
            if (requiresMoonProfile && filterDto.RequiredObservabilityFilters.Count != 1)
            {
                return false;
            }

            var (observationStartUtc, observationEndUtc) = GetObservationStartEnd(filterDto);
            var observationStartLocal = observatory.ConvertUtcToObservatoryTime(observationStartUtc);
            // Times from 14:00 local onward belong to that date's night; earlier times belong to
            // the previous night. For example, 02:00 on the 10th maps to the night of the 9th.
            var nightDate = observationStartLocal.Hour >= 14
                ? observationStartLocal.Date
                : observationStartLocal.Date.AddDays(-1);

            // Asks for astronomical data at 16:00 local on the night date, so the returned
            // twilight times belong to the night that follows.
            var referenceObservatoryTime = nightDate.AddHours(16);
            var observatoryNightData = await _astronomyService
                .GetAstronomicalDataAsync(observatory, referenceObservatoryTime)
                .ConfigureAwait(false);

            // Without both astronomical begin and end (for example when the night has no
            // astronomical darkness), the cache cannot be matched.
            if (observatoryNightData?.AstronomicalBegin is not DateTime observatoryAstronomicalBegin ||
                observatoryNightData.AstronomicalEnd is not DateTime observatoryAstronomicalEnd)
            {
                return false;
            }

            // The requested window must match the night's astronomical begin and end to within one
            // minute each; any other window needs live calculation.
            var observationMatchesUtcNightWindow =
                Math.Abs((observationStartUtc - observatoryAstronomicalBegin).TotalMinutes) < 1 &&
                Math.Abs((observationEndUtc - observatoryAstronomicalEnd).TotalMinutes) < 1;

            if (!observationMatchesUtcNightWindow)
            {
                return false;
            }

            var latestSignature = await BuildSeasonalObservabilitySignatureAsync(filterDto, observatory);
            var latestCache = await GetSeasonalObservabilityCacheAsync(latestSignature);
            // The cache must cover at least that single night.
            if (!HasSeasonalCoverage(latestCache, nightDate, 1))
            {
                return false;
            }

            if (requiresMoonProfile &&
                (latestCache?.IncludesMoonPhase != true || !latestCache.IncludesMoonDistance))
            {
                return false;
            }

            // Observatories without a custom horizon accept any cache; those with one need a cache
            // built with it.
            return !observatory.HasCustomHorizon() || latestCache?.UsesCustomHorizon == true;
        }

        private async Task<IQueryable<OfflineDeepSkyObjectQueryWrapper>> ApplySeasonalObservabilityFilteringAsync(
            IQueryable<OfflineDeepSkyObjectQueryWrapper> query,
            DeepSkyObjectSearchFilterDto filterDto,
            CancellationToken cancellationToken = default)
        {
            // Materialises the query, because the per-object lookups below run in memory.
            var seasonalCandidates = query.ToList();
            if (!seasonalCandidates.Any())
            {
                return seasonalCandidates.AsQueryable();
            }

            var observatory = _sessionData.SelectedObservatory;
            if (observatory == null || !HasSeasonalObservabilityFilter(filterDto))
            {
                return seasonalCandidates.AsQueryable();
            }

            var (rangeStartDate, _, rangeDays, maxOffsetDays) = GetSeasonalObservabilityRange(filterDto, observatory);
            var requestedCoverageDays = maxOffsetDays + 1;
            // Hours are converted to minutes: 2.5 hours gives 150, and no value gives 0.
            var thresholdMinutes = (filterDto.MinSeasonalObservabilityHours ?? 0) * 60;
            var anchorDate = GetSeasonalAnchorDate(observatory);
            var nextObservableStartDate = anchorDate;
            var nextObservableDays = requestedCoverageDays;
            // Makes sure the cache exists and covers the range before it is read; if this fails,
            // the result is empty rather than unfiltered.
            var rebuildTask = EnsureSeasonalObservabilityCacheAsync(filterDto, false, CancellationToken.None);
            if (!await rebuildTask)
            {
                return Enumerable.Empty<OfflineDeepSkyObjectQueryWrapper>().AsQueryable();
            }

            var signature = await BuildSeasonalObservabilitySignatureAsync(filterDto, observatory);
            var latestCache = await GetSeasonalObservabilityCacheAsync(signature);
            // The cache is re-read after the rebuild, and an empty result is returned if it still
            // lacks the needed coverage or the custom horizon.
            if (latestCache == null ||
                !HasSeasonalCoverage(latestCache, anchorDate, requestedCoverageDays) ||
                (observatory.HasCustomHorizon() && !latestCache.UsesCustomHorizon))
            {
                return Enumerable.Empty<OfflineDeepSkyObjectQueryWrapper>().AsQueryable();
            }

            var visibilityBySort = filterDto.SortBy == SortField.Observable;
            // When not sorting by Observable, the lookup is allowed to stop once the threshold is
            // reached; a full total is only requested when it is needed as the sort key.
            var seasonalMinutesLookup = BuildSeasonalMinutesLookup(
                latestCache,
                seasonalCandidates.Select(candidate => candidate.DeepSkyObject.Id).ToHashSet(),
                rangeStartDate,
                rangeDays,
                thresholdMinutes,
                stopWhenThresholdReached: !visibilityBySort);
            var seasonalDailyLookup = BuildSeasonalDailyFlatLookup(
                latestCache,
                seasonalCandidates.Select(candidate => candidate.DeepSkyObject.Id).ToHashSet(),
                rangeStartDate,
                rangeDays);
            // This lookup starts at the anchor date instead of the range start, and covers
            // requestedCoverageDays days, so the next observable date is searched forward from the
            // anchor.
            var nextObservableDailyLookup = BuildSeasonalDailyFlatLookup(
                latestCache,
                seasonalCandidates.Select(candidate => candidate.DeepSkyObject.Id).ToHashSet(),
                nextObservableStartDate,
                nextObservableDays);

            var filteredQuery = seasonalCandidates
                .Select(wrapper =>
                {
                    // An id missing from a lookup leaves the out value at its default.
                    _ = seasonalMinutesLookup.TryGetValue(wrapper.DeepSkyObject.Id, out var observableMinutes);
                    _ = seasonalDailyLookup.TryGetValue(wrapper.DeepSkyObject.Id, out var seasonalDailyMinutes);
                    _ = nextObservableDailyLookup.TryGetValue(wrapper.DeepSkyObject.Id, out var nextObservableDailyMinutes);
                    // A new wrapper is built so that the minutes and next observable date travel
                    // with the object into ApplyOfflineSorting.
                    return new OfflineDeepSkyObjectQueryWrapper
                    {
                        DeepSkyObject = wrapper.DeepSkyObject,
                        Name = wrapper.Name,
                        ExactMatchRank = wrapper.ExactMatchRank,
                        RelevanceScore = wrapper.RelevanceScore,
                        ObservableMinutes = observableMinutes,
                        NextObservableDate = FindNextObservableDate(
                            nextObservableStartDate,
                            nextObservableDailyMinutes)
                    };
                })
                .Where(wrapper => wrapper.ObservableMinutes >= thresholdMinutes)
                .ToList();
            // Logs diagnostics for the filtered set and the lookup that was used to find next
            // observable dates.
            LogSeasonalNextObservableDiagnostics(
                observatory,
                latestCache,
                nextObservableStartDate,
                filteredQuery,
                nextObservableDailyLookup);

            return filteredQuery.AsQueryable();
        }
    }
}
