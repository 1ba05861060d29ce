/*
 * Turns scheduled targets into an imaging plan, either as a one-night preview or as a run over a
 * range of nights. Both paths build the plan units with BuildUnits, hand them with a per-target
 * dictionary to PlanNightAsync for each night, and then shape the result. The preview goes through
 * BuildPreview. A run flattens each night's sessions into one saved session per goal and totals
 * them in BuildStatistics. A run reuses the same units and dictionary for every night, so what one
 * night leaves in them is seen by the next, while a preview starts from an empty dictionary.
 */
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;

namespace Shared.Services.Scheduler
{
    /// <summary>
    /// Plans imaging nights on this device. Over the night between the astronomical twilights it
    /// steps through time and at each step images the best target (or mosaic panel) that is above
    /// its minimum altitude, clear of the moon and not yet done, as the configuration ranks them:
    /// by its primary, secondary and tertiary strategies, or by the weighted criteria.
    /// </summary>
    public partial class SchedulingAlgorithmService : ISchedulingAlgorithmService
    {
        private readonly IAstronomyService _astronomyService;
        private readonly ILogger<SchedulingAlgorithmService> _logger;

        /// <summary>
        /// Both dependencies are required; a null fails at construction rather than at the first
        /// plan.
        /// </summary>
        public SchedulingAlgorithmService(IAstronomyService astronomyService, ILogger<SchedulingAlgorithmService> logger)
        {
            _astronomyService = astronomyService ?? throw new ArgumentNullException(nameof(astronomyService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The forecast flag is accepted for the callers' sake; no forecast source is available to
        /// this computation, so the plan assumes a clear night.
        /// </summary>
        public async Task<SchedulerPreviewDto> GeneratePreviewAsync(
            List<ScheduledTargetDto> targets,
            SchedulerConfigurationDto configuration,
            ObservatoryDto observatory,
            List<UserFilterMoonAvoidanceProfileDto> moonAvoidanceProfiles,
            DateTime previewDate,
            MeridianFlipSettingsDto? meridianFlipSettings,
            bool useWeatherForecast = false,
            bool useMoonAvoidance = true,
            int timeStepMinutes = 5,
            DateTime? startTimeOverride = null,
            IProgress<SchedulerProgress>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // Any failure except cancellation becomes a failed preview carrying the exception's
            // message, so callers must check Success rather than catch.
            try
            {
                // A missing configuration or observatory returns a failed preview before any
                // progress is reported.
                if (configuration == null || observatory == null)
                {
                    return new SchedulerPreviewDto { Success = false, ErrorMessage = "A configuration and an observatory are required." };
                }

                // A preview always covers one night, so progress reads night 1 of 1, once before
                // planning and once when done.
                progress?.Report(new SchedulerProgress
                {
                    CurrentNight = 1,
                    TotalNights = 1,
                    CurrentDate = previewDate.Date,
                    CurrentActivity = "Planning night"
                });

                var units = BuildUnits(targets, configuration, moonAvoidanceProfiles);
                // A fresh dictionary is passed for each preview, so nothing planned by an earlier
                // call counts against this one; the caller's flip settings, moon-avoidance switch,
                // step size and start override are passed through unchanged.
                var plan = await PlanNightAsync(units, configuration, observatory, previewDate, meridianFlipSettings,
                    useMoonAvoidance, timeStepMinutes, startTimeOverride, new Dictionary<Guid, double>(), cancellationToken)
                    .ConfigureAwait(false);

                var preview = BuildPreview(plan, configuration, observatory, meridianFlipSettings);

                // SessionsGenerated counts planned sessions before any split by filter.
                progress?.Report(new SchedulerProgress
                {
                    CurrentNight = 1,
                    TotalNights = 1,
                    CurrentDate = previewDate.Date,
                    SessionsGenerated = plan.Sessions.Count,
                    CurrentActivity = "Done"
                });
                return preview;
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the caller sees a cancellation, which the general catch below would
                // otherwise turn into a failed preview.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating the schedule preview for {Date:yyyy-MM-dd}", previewDate);
                return new SchedulerPreviewDto { Success = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Plans every night from the configuration's start date up to (not including) its end
        /// date. Progress made on one night carries into the next, so completed goals are not
        /// planned again. Each session is split into one saved session per filter.
        /// </summary>
        public async Task<SchedulerRunResult> RunSchedulerAsync(
            List<ScheduledTargetDto> targets,
            SchedulerConfigurationDto configuration,
            ObservatoryDto observatory,
            EquipmentDto? equipment,
            List<UserFilterMoonAvoidanceProfileDto> moonAvoidanceProfiles,
            IProgress<SchedulerProgress>? progressCallback = null,
            CancellationToken cancellationToken = default)
        {
            // Created before the try so both catch blocks can mark the failure; sessions from
            // nights already finished stay in the returned result.
            var result = new SchedulerRunResult();
            try
            {
                var firstNight = configuration.StartDate.Date;
                // Nights are whole days between the dates, at least one: start on the 1st and end
                // on the 4th plans the nights of the 1st, 2nd and 3rd, and an end date on or
                // before the start still plans the start night.
                var nights = Math.Max(1, (configuration.EndDate.Date - firstNight).Days);
                var units = BuildUnits(targets, configuration, moonAvoidanceProfiles);
                // One dictionary for the whole run, handed to every night's planning so that what
                // one night records is seen by the next.
                var plannedByTarget = new Dictionary<Guid, double>();

                for (var night = 0; night < nights; night++)
                {
                    // Checked once per night before progress is reported; the planner also
                    // receives the token.
                    cancellationToken.ThrowIfCancellationRequested();
                    var date = firstNight.AddDays(night);
                    progressCallback?.Report(new SchedulerProgress
                    {
                        CurrentNight = night + 1,
                        TotalNights = nights,
                        CurrentDate = date,
                        SessionsGenerated = result.Sessions.Count,
                        CurrentActivity = $"Planning night of {date:yyyy-MM-dd}"
                    });

                    // A run uses fixed settings, whatever a preview allows: no meridian flip
                    // settings, moon avoidance on, 5-minute steps and no start override.
                    var plan = await PlanNightAsync(units, configuration, observatory, date, null,
                        useMoonAvoidance: true, timeStepMinutes: 5, startTimeOverride: null, plannedByTarget, cancellationToken)
                        .ConfigureAwait(false);
                    // A night that cannot be planned is logged and skipped; the run carries on and
                    // the night still counts in TotalNights.
                    if (plan.Error != null)
                    {
                        _logger.LogInformation("No plan for the night of {Date:yyyy-MM-dd}: {Error}", date, plan.Error);
                        continue;
                    }

                    result.Sessions.AddRange(BuildSessions(plan));
                }

                result.Statistics = BuildStatistics(result.Sessions, nights);
                result.Success = true;
                // CurrentDate is the last planned night: for three nights from the 1st it is the
                // 3rd.
                progressCallback?.Report(new SchedulerProgress
                {
                    CurrentNight = nights,
                    TotalNights = nights,
                    CurrentDate = firstNight.AddDays(nights - 1),
                    SessionsGenerated = result.Sessions.Count,
                    CurrentActivity = "Done"
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the run without statistics, and Success stays false.
                result.Success = false;
                result.ErrorMessage = "The scheduler run was cancelled.";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error running the scheduler");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// One saved session per filter of each planned session, from the first to the last step
        /// on that filter.
        /// </summary>
        private static IEnumerable<ScheduledSessionDto> BuildSessions(NightPlan plan)
        {
            foreach (var session in plan.Sessions)
            {
                // Flip steps have no goal and are left out. Grouping is by the goal object, so
                // each goal gets its own saved session, in the order the goals first appear.
                foreach (var group in session.Steps.Where(s => s.Goal != null).GroupBy(s => s.Goal!))
                {
                    var steps = group.ToList();
                    // Start and end come from the first and last step of the goal. So a session
                    // that images A, B, A gives an A entry spanning the B steps, and its
                    // DurationMinutes then exceeds PlannedDurationMinutes, which sums only the A
                    // steps.
                    var start = plan.StepStart(steps.First().Index);
                    var end = plan.StepEnd(steps.Last().Index);
                    var minutes = steps.Sum(s => plan.StepMinutes(s.Index));
                    // Altitudes are read from the unit's night points at each step index; a
                    // missing position counts as 0 and pulls the average down.
                    var altitudes = steps.Select(s => session.Unit.Points[s.Index].DsoPosition?.Altitude ?? 0).ToList();
                    yield return new ScheduledSessionDto
                    {
                        ScheduledTargetId = session.Unit.TargetId,
                        TargetName = session.Unit.Name,
                        PanelId = session.Unit.PanelId,
                        PanelNumber = session.Unit.PanelNumber,
                        PanelCenterRA = session.Unit.PanelId.HasValue ? session.Unit.RaHours : null,
                        PanelCenterDec = session.Unit.PanelId.HasValue ? session.Unit.DecDegrees : null,
                        SessionDate = plan.NightDate,
                        StartTimeUtc = start,
                        EndTimeUtc = end,
                        Filter = group.Key.Filter,
                        EffectiveFilterName = group.Key.FilterName,
                        DurationMinutes = (end - start).TotalMinutes,
                        PlannedDurationMinutes = minutes,
                        PlannedDurationHours = minutes / 60.0,
                        AverageAltitude = altitudes.Count > 0 ? altitudes.Average() : null,
                        Status = "Planned",
                        Notes = session.SelectionReason,
                        CreatedAt = DateTime.UtcNow
                    };
                }
            }
        }

        private static SchedulerStatistics BuildStatistics(List<ScheduledSessionDto> sessions, int nights)
        {
            var statistics = new SchedulerStatistics
            {
                TotalNights = nights,
                TotalSessions = sessions.Count,
                TotalPlannedHours = sessions.Sum(s => s.PlannedDurationHours)
            };

            foreach (var session in sessions)
            {
                // Counted under the effective filter name, or the filter enum's name when that is
                // blank, so sessions with the same name are tallied together.
                var filter = string.IsNullOrWhiteSpace(session.EffectiveFilterName) ? session.Filter.ToString() : session.EffectiveFilterName;
                statistics.SessionsByFilter[filter] = statistics.SessionsByFilter.GetValueOrDefault(filter) + 1;
                // Sessions without a target id add to TotalPlannedHours but not to TimeByTarget.
                if (session.ScheduledTargetId is Guid targetId)
                {
                    // Hours are summed per target id, so the panels of one mosaic add up under
                    // their shared target.
                    statistics.TimeByTarget[targetId] = statistics.TimeByTarget.GetValueOrDefault(targetId) + session.PlannedDurationHours;
                }
            }

            // Distinct target ids: a mosaic whose panels were all scheduled counts as one target.
            statistics.TargetsScheduled = statistics.TimeByTarget.Count;
            return statistics;
        }
    }
}
