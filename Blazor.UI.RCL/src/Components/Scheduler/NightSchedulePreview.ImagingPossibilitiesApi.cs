/*
 * Builds the imaging-possibility data for one target card in the night schedule preview and caches
 * it per target. The method picks an imaging-slot start from the latest configuration and finds
 * the target's session in the current preview. From that session it builds one active period per
 * filter, each carrying its moon-avoidance profile. A position callback interpolates the first
 * breakdown's altitude samples. The request then goes to ImagingPossibilitiesService, and the
 * result is converted to daily possibilities. Three per-target collections are shared with the
 * card: the in-flight set, the result cache and the load-full-year button flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Inputs;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Weather.Interfaces;
using Shared.Services.Scheduler;
using Shared.Services.Astronomy;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Scheduler;

// Another version of the target-card imaging-possibility load, moved unchanged out of
// NightSchedulePreview.TargetCardAndTimeHelpers.razor.cs: it is written against an
// imaging-possibilities API (slot estimates, per-filter active periods,
// GetImagingPossibilitiesAsync requests) that no file holds. The built copy of this job is
// LoadTargetCardImagingPossibilities in NightSchedulePreview.TargetCardImagingPossibilities.razor.cs.
public partial class NightSchedulePreview
{
    /// <summary>
    /// With loadFullYear false, a cached result is reused. With true, the method recomputes and,
    /// when the first pass finds anything, runs a second pass that includes the target's captured
    /// images. All errors are logged and never thrown to the caller.
    /// </summary>
    private async Task LoadTargetCardImagingPossibilitiesAsync(Guid targetId, bool loadFullYear)
    {
        // Skip if already loading
        if (_loadingTargetCardImagingPossibilities.Contains(targetId))
        {
            // A repeat call for a target that is already in flight, such as one from a re-render,
            // returns at once. This relies on the finally block clearing the flag.
            return;
        }

        // Skip if not loading full year and possibilities already loaded
        if (!loadFullYear && _targetCardImagingPossibilities.ContainsKey(targetId))
        {
            // Full-year requests skip this cache check and always recompute.
            return;
        }

        try
        {
            // The flag is set inside the try so that the finally clears it on every exit,
            // including the early return when no session is found.
            _loadingTargetCardImagingPossibilities.Add(targetId);

            // Determine imaging slot start timeframe (default AfterTwilight if multiple slots)
            DateTime? imagingSlotStartUtc = null;
            var latestConfig = ConfigStateService.LatestConfiguration;
            if (latestConfig?.ImagingSlots != null && latestConfig.ImagingSlots.Count > 0)
            {
                var sortedSlots = latestConfig.ImagingSlots.OrderBy(s => s.StartTime).ToList();
                // A single slot starting at midnight is used as is. Otherwise the slot with the
                // latest start time wins: slots at 20:00 and 23:30 give 23:30.
                var slotToUse = (sortedSlots.Count == 1 && sortedSlots[0].StartTime == TimeOnly.MinValue)
                    ? sortedSlots[0]
                    : sortedSlots.OrderByDescending(s => s.StartTime).FirstOrDefault();

                if (slotToUse != null)
                {
                    if (!slotToUse.FullNight)
                    {
                        // The estimate is made for today's UTC date. When the service returns no
                        // estimate, imagingSlotStartUtc stays null and the request carries no slot
                        // start.
                        var dayDate = DateOnly.FromDateTime(DateTime.UtcNow);
                        var estimatedStart = ImagingPossibilitiesService.EstimateImagingSlotStart(_observatory, slotToUse, dayDate);
                        if (estimatedStart.HasValue)
                        {
                            imagingSlotStartUtc = estimatedStart.Value;
                        }
                    }
                    else
                    {
                        // Full-night slots take the service's slot start directly, with no date
                        // passed in.
                        imagingSlotStartUtc = ImagingPossibilitiesService.GetStartDateTimeOfImagingSlot(_observatory, slotToUse);
                    }
                }
            }

            // Find the target schedule from current preview
            var session = _preview?.Sessions?
                .FirstOrDefault(s => s.ScheduledTargetId == targetId);

            if (session == null)
            {
                // Without a session, nothing is cached and no button flag is added; only the
                // loading flag is cleared, by the finally.
                return;
            }

            // Build filter active periods from session
            List<FilterActivePeriodDto> filterActivePeriods;

            if (session.FilterBreakdown != null && session.FilterBreakdown.Any())
            {
                // Use filter breakdown for specific active periods per filter
                filterActivePeriods = BuildFilterActivePeriodsFromBreakdown(session);

                // Supplement missing filters with session active period
                var configuredFilters = _equipment != null ? EquipmentFilterContextHelper.GetRelevantFilters(_equipment) : new();
                // Filters already covered by the breakdown are collected so that each configured
                // filter gains at most one filler period.
                var existingFilters = filterActivePeriods.Select(p => p.Filter).ToHashSet();
                foreach (var filter in configuredFilters.Where(f => !existingFilters.Contains(f)))
                {
                    // A filler period spans the session's active window when one is set, or
                    // otherwise the whole session.
                    var period = new FilterActivePeriodDto
                    {
                        Filter = filter,
                        StartUtc = session.ActiveStartTimeUtc ?? session.StartTimeUtc,
                        EndUtc = session.ActiveEndTimeUtc ?? session.EndTimeUtc
                    };
                    // The named assignment takes precedence over the legacy per-filter map. When
                    // hasNamedAssignment is true but the assignment is null, the fields become
                    // null or false and the legacy map is not consulted.
                    var (namedAssignment, hasNamedAssignment) = EquipmentFilterContextHelper.TryGetEffectiveMoonAvoidanceByFilter(
                        _equipment, _moonAvoidanceAssignmentsV2, SessionData.FilterMoonAvoidanceProfiles, filter);
                    var legacyAssignment = SessionData.FilterMoonAvoidanceProfiles?.GetValueOrDefault(filter);

                    if (hasNamedAssignment)
                    {
                        period.AssignedProfileName = namedAssignment?.Name;
                        period.MoonAvoidanceProfileId = namedAssignment?.Id;
                        // Comparing with true turns a null assignment or a null flag into false.
                        period.AssignedProfileIndividualRelaxation = namedAssignment?.AllowNarrowbandRelaxation == true;
                        period.AssignedProfileRelaxationRule = namedAssignment?.RelaxationRule;
                    }
                    else if (legacyAssignment != null)
                    {
                        period.MoonAvoidanceProfileId = legacyAssignment.Id;
                        period.AssignedProfileName = legacyAssignment.Name;
                        period.AssignedProfileIndividualRelaxation = legacyAssignment.AllowNarrowbandRelaxation;
                        period.AssignedProfileRelaxationRule = legacyAssignment.RelaxationRule;
                    }
                    // The period is added even when no profile matched, leaving its profile fields
                    // unset.
                    filterActivePeriods.Add(period);
                }
            }
            else
            {
                // Fallback: single session period for all filters
                var relevantFilters = _equipment != null
                    ? EquipmentFilterContextHelper.GetRelevantFilters(_equipment)
                    : null;

                // This branch mirrors the filler logic above, but covers every relevant filter
                // because there is no breakdown.
                filterActivePeriods = new List<FilterActivePeriodDto>();
                if (relevantFilters != null)
                {
                    foreach (var filter in relevantFilters)
                    {
                        var period = new FilterActivePeriodDto
                        {
                            Filter = filter,
                            StartUtc = session.ActiveStartTimeUtc ?? session.StartTimeUtc,
                            EndUtc = session.ActiveEndTimeUtc ?? session.EndTimeUtc
                        };
                        var (namedAssignment, hasNamedAssignment) = EquipmentFilterContextHelper.TryGetEffectiveMoonAvoidanceByFilter(
                            _equipment, _moonAvoidanceAssignmentsV2, SessionData.FilterMoonAvoidanceProfiles, filter);
                        var legacyAssignment = SessionData.FilterMoonAvoidanceProfiles?.GetValueOrDefault(filter);

                        if (hasNamedAssignment)
                        {
                            period.AssignedProfileName = namedAssignment?.Name;
                            period.MoonAvoidanceProfileId = namedAssignment?.Id;
                            period.AssignedProfileIndividualRelaxation = namedAssignment?.AllowNarrowbandRelaxation == true;
                            period.AssignedProfileRelaxationRule = namedAssignment?.RelaxationRule;
                        }
                        else if (legacyAssignment != null)
                        {
                            period.MoonAvoidanceProfileId = legacyAssignment.Id;
                            period.AssignedProfileName = legacyAssignment.Name;
                            period.AssignedProfileIndividualRelaxation = legacyAssignment.AllowNarrowbandRelaxation;
                            period.AssignedProfileRelaxationRule = legacyAssignment.RelaxationRule;
                        }
                        filterActivePeriods.Add(period);
                    }
                }

                if (!filterActivePeriods.Any())
                {
                    // With no equipment or no relevant filters, one period with no Filter set
                    // covers the session window, so the request always holds at least one period.
                    filterActivePeriods.Add(new FilterActivePeriodDto
                    {
                        StartUtc = session.ActiveStartTimeUtc ?? session.StartTimeUtc,
                        EndUtc = session.ActiveEndTimeUtc ?? session.EndTimeUtc
                    });
                }
            }

            // Prepare position lookup
            Dictionary<DateTime, (double Altitude, double Azimuth)>? preProcessedPositions = null;
            if (session.FilterBreakdown != null)
            {
                // Positions come only from the first breakdown entry; a later sample with the same
                // timestamp overwrites the earlier one.
                var firstBreakdown = session.FilterBreakdown.FirstOrDefault();
                if (firstBreakdown?.AltitudeData?.Any() == true)
                {
                    preProcessedPositions = new Dictionary<DateTime, (double Altitude, double Azimuth)>();
                    foreach (var point in firstBreakdown.AltitudeData)
                    {
                        preProcessedPositions[point.TimeUtc] = (point.Altitude, point.Azimuth);
                    }
                }
            }

            // The request calls this local function for each time it needs. It returns true with
            // interpolated values, or false with the session's max altitude and optimal azimuth.
            bool CalculateTargetPosition(DateTime utcTime, out double altitude, out double azimuth)
            {
                if (preProcessedPositions != null)
                {
                    var pos = InterpolateAltitude(preProcessedPositions, utcTime);
                    // An interpolated result of altitude 0 or below with azimuth 0 is treated as
                    // no data and falls back to the session values.
                    if (pos.Altitude > 0 || pos.Azimuth > 0)
                    {
                        altitude = pos.Altitude;
                        azimuth = pos.Azimuth;
                        return true;
                    }
                }

                altitude = session.MaxAltitude;
                azimuth = session.OptimalAzimuth;
                return false;
            }

            var mergedPossibilities = new List<ImagingPossibility>();

            var request = new GetImagingPossibilitiesRequest
            {
                SessionStart = session.StartTimeUtc,
                SessionEnd = session.EndTimeUtc,
                FilterActivePeriods = filterActivePeriods,
                ImagingSlotStartUtc = imagingSlotStartUtc,
                IsSingleSubMode = latestConfig?.IncludeSingleSubs ?? false,
                GetTargetPositionAtTime = CalculateTargetPosition
            };

            var result = await ImagingPossibilitiesService.GetImagingPossibilitiesAsync(request);

            // A failed or empty result leaves the list empty, so nothing is cached and the else
            // branch below adds the button flag.
            if (result.Success && result.Possibilities.Count > 0)
            {
                mergedPossibilities.AddRange(result.Possibilities);
            }

            // Store possibilities
            if (mergedPossibilities.Count > 0)
            {
                // The cached entry is replaced, not merged, so a recompute overwrites the earlier
                // daily data.
                _targetCardImagingPossibilities[targetId] = ConvertToDailyImagingPossibilities(mergedPossibilities);
            }

            // Load additional captured images for full-year computation if requested
            if (loadFullYear && mergedPossibilities.Count > 0)
            {
                try
                {
                    // The second pass runs only when the first pass found possibilities and the
                    // target has captured images.
                    var capturedImages = await CapturedImageService.GetByTargetAsync(targetId);
                    if (capturedImages.Any())
                    {
                        // Recalculate with captured images included
                        var fullYearRequest = new GetImagingPossibilitiesRequest
                        {
                            SessionStart = session.StartTimeUtc,
                            SessionEnd = session.EndTimeUtc,
                            FilterActivePeriods = filterActivePeriods,
                            ImagingSlotStartUtc = imagingSlotStartUtc,
                            IsSingleSubMode = latestConfig?.IncludeSingleSubs ?? false,
                            GetTargetPositionAtTime = CalculateTargetPosition,
                            CapturedImages = capturedImages
                        };

                        var fullYearResult = await ImagingPossibilitiesService.GetImagingPossibilitiesAsync(fullYearRequest);

                        if (fullYearResult.Success && fullYearResult.Possibilities.Count > 0)
                        {
                            // The first-pass cache is overwritten only when the full-year pass
                            // succeeds with entries; otherwise the first-pass data stays.
                            _targetCardImagingPossibilities[targetId] = ConvertToDailyImagingPossibilities(fullYearResult.Possibilities);
                        }
                    }
                }
                catch (Exception imgEx)
                {
                    // This inner catch keeps the first-pass result cached when the full-year pass
                    // fails.
                    Logger.LogError(imgEx, "Error calculating full-year imaging possibilities for target {TargetId}", targetId);
                }
            }
            else
            {
                // The flag is added after a normal load, and also after a full-year load that
                // found nothing. It is never removed here.
                _targetCardShowLoadFullYearButtons.Add(targetId);
            }
        }
        catch (Exception ex)
        {
            // A failure at any earlier step ends here, leaving the cache as it was before the
            // call.
            Logger.LogError(ex, "Error loading imaging possibilities for target {TargetId}", targetId);
        }
        finally
        {
            _loadingTargetCardImagingPossibilities.Remove(targetId);
        }
    }
}
