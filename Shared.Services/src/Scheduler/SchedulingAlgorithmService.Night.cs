/*
 * Plans one night of imaging in fixed time steps. PlanNightAsync takes the dark window from
 * twilight data, builds the step start times and loads, for each unit with coordinates, a sky
 * position per step, an altitude floor, a transit and an optional meridian-flip pause. It then
 * hands the plan to NightContext.Run, which walks the steps in order. At each step Run either
 * keeps the running session, starts the best-ranked candidate (Evaluate, RankedCandidates, Score,
 * Compare) or records a gap under the configured no-target behaviour. AddImagingStep books
 * exposures into the units' goals and into the caller's per-target minutes, so a later night
 * continues from that progress.
 */
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;

namespace Shared.Services.Scheduler
{
    /// <summary>
    /// The result of planning one night.
    /// </summary>
    internal sealed class NightPlan
    {
        /// <summary>
        /// Holds only the date part of the requested night, with no time of day.
        /// </summary>
        public DateTime NightDate { get; init; }
        /// <summary>
        /// Filled from astronomical twilight when it exists, otherwise from the nautical window
        /// bounds. It can stay null when the night has no dark window.
        /// </summary>
        public DateTime? Dusk { get; set; }
        public DateTime? Dawn { get; set; }
        /// <summary>Moon illumination in percent (0..100) for the middle of the night.</summary>
        public double MoonIlluminationPercent { get; set; }
        /// <summary>Start of each time step, UTC.</summary>
        public List<DateTime> Times { get; } = new();
        /// <summary>
        /// Closes the last step, which can be shorter than the step length because steps are cut
        /// off at dawn.
        /// </summary>
        public DateTime WindowEndUtc { get; set; }
        /// <summary>
        /// Sessions in the order they start; each one covers a run of consecutive step indexes.
        /// </summary>
        public List<PlanSession> Sessions { get; } = new();
        public List<PlanGap> Gaps { get; } = new();
        /// <summary>
        /// The caller's own list, so the changes made to units while planning stay visible after
        /// the call.
        /// </summary>
        public List<PlanUnit> Units { get; init; } = new();
        /// <summary>
        /// Set only when no dark window exists. A window that ends before the start override leaves
        /// this null with no steps.
        /// </summary>
        public string? Error { get; set; }

        public DateTime StepStart(int index) => Times[index];

        /// <summary>
        /// The last step ends at WindowEndUtc instead of at a following start. Example: a
        /// 490-minute window with 15-minute steps has 33 steps, and the last one is 10 minutes
        /// long.
        /// </summary>
        public DateTime StepEnd(int index) => index + 1 < Times.Count ? Times[index + 1] : WindowEndUtc;

        public double StepMinutes(int index) => (StepEnd(index) - StepStart(index)).TotalMinutes;
    }

    public partial class SchedulingAlgorithmService
    {
        /// <summary>
        /// Plans one night: steps from dusk (or the start override) to dawn and at each step keeps
        /// the running session or picks the best unit that can be imaged. The units' goal progress
        /// is advanced as exposures are planned, so a following night continues from there.
        /// </summary>
        internal async Task<NightPlan> PlanNightAsync(
            List<PlanUnit> units,
            SchedulerConfigurationDto configuration,
            ObservatoryDto observatory,
            DateTime nightDate,
            MeridianFlipSettingsDto? meridianFlipSettings,
            bool useMoonAvoidance,
            int timeStepMinutes,
            DateTime? startTimeOverride,
            Dictionary<Guid, double> plannedMinutesByTarget,
            CancellationToken cancellationToken)
        {
            // Units shares the caller's list instead of copying it, so scheduling state written
            // here is what the caller sees.
            var plan = new NightPlan { NightDate = nightDate.Date, Units = units };
            foreach (var unit in units)
            {
                unit.ResetNight();
            }

            // The date names the observatory-local evening the night begins on.
            var astro = await _astronomyService.GetAstronomicalDataAsync(
                observatory, DateTime.SpecifyKind(nightDate.Date, DateTimeKind.Unspecified)).ConfigureAwait(false);

            // Imaging runs between the astronomical twilights. Where the sun never gets that low
            // (high latitude in summer) nautical twilight bounds the night instead.
            var dusk = astro.AstronomicalBegin ?? astro.NauticalBegin;
            // Dawn falls back to nautical twilight the same way dusk does, and each end falls back
            // on its own, so one end can be nautical while the other is astronomical.
            var dawn = astro.AstronomicalEnd ?? astro.NauticalEnd;
            // These two report only astronomical twilight for now; a nautical fallback is written
            // into them after the window check.
            plan.Dusk = astro.AstronomicalBegin.HasValue ? AsUtc(astro.AstronomicalBegin.Value) : null;
            plan.Dawn = astro.AstronomicalEnd.HasValue ? AsUtc(astro.AstronomicalEnd.Value) : null;
            // A missing illuminated fraction counts as 0. Example: a fraction of 0.42 is stored as
            // 42.
            plan.MoonIlluminationPercent = (astro.MoonIlluminatedFraction is double fraction ? fraction : 0) * 100.0;

            // Without both ends there is no window to step through, so the plan returns with its
            // Error set and no steps.
            if (!dusk.HasValue || !dawn.HasValue)
            {
                plan.Error = "The sun does not set far enough for a dark night at this observatory on this date.";
                return plan;
            }

            // AsUtc keeps an Unspecified time's clock value and only relabels it as UTC, unlike
            // ToUtc, which converts observatory wall-clock time.
            var windowStart = AsUtc(dusk.Value);
            var windowEnd = AsUtc(dawn.Value);
            plan.Dusk ??= windowStart;
            plan.Dawn ??= windowEnd;
            // StepEnd needs this to close the last step.
            plan.WindowEndUtc = windowEnd;

            // The override can only move the start later. An override before dusk is ignored, and
            // one at or after dawn leaves no steps.
            if (startTimeOverride.HasValue)
            {
                var overrideUtc = ToUtc(observatory, startTimeOverride.Value);
                if (overrideUtc > windowStart)
                {
                    windowStart = overrideUtc;
                }
            }

            // The step is at least one minute, so a zero or negative setting cannot stall the
            // loop. Example: a dusk of 20:00 and a dawn of 04:10 with 15-minute steps give starts
            // from 20:00 to 04:00.
            var step = TimeSpan.FromMinutes(Math.Max(1, timeStepMinutes));
            for (var t = windowStart; t < windowEnd; t = t.Add(step))
            {
                plan.Times.Add(t);
            }

            // An empty step list returns a plan with no sessions, no gaps and no Error.
            if (plan.Times.Count == 0)
            {
                return plan;
            }

            // A missing configured minimum counts as 0 degrees, so the horizon alone sets the
            // floor.
            var configMinAltitude = configuration.MinAltitudeDegrees ?? 0;
            var flipEnabled = meridianFlipSettings?.Enabled == true;
            // A unit with a NaN RA or Dec gets no chart data here. Evaluate then reports it as not
            // schedulable if its Points are empty.
            foreach (var unit in units.Where(u => !double.IsNaN(u.RaHours) && !double.IsNaN(u.DecDegrees)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // RA in hours times 15 gives degrees. Later code reads Points[index] and
                // MinAltitude[index] by step index, so it needs one point per entry of plan.Times,
                // in the same order.
                unit.Points = await _astronomyService.LoadChartDataForSpecificTimes(
                    unit.RaHours * 15.0, unit.DecDegrees, observatory, plan.Times, includeMoon: true, cancellationToken)
                    .ConfigureAwait(false);
                // The per-step altitude floor is the larger of the configured minimum and the
                // horizon at the target's azimuth. The horizon comes from the point when present,
                // otherwise from the observatory at that azimuth, or at azimuth 0 without a
                // position. Example: a minimum of 30 and a horizon of 35 give 35.
                unit.MinAltitude = unit.Points
                    .Select(p => Math.Max(configMinAltitude,
                        p.ObservatoryHorizonAltitude ?? observatory.GetHorizonAltitudeForAzimuth(p.DsoPosition?.Azimuth ?? 0)))
                    .ToArray();
                // Needs Points filled first, because the transit is found from their altitudes.
                unit.TransitUtc = FindTransit(plan, unit);
                // A unit gets a flip window only when flips are enabled and its transit falls
                // inside the night.
                if (flipEnabled && unit.TransitUtc.HasValue)
                {
                    // Imaging pauses the given minutes before the meridian and resumes once the
                    // mount has flipped, the given minutes after it.
                    unit.FlipStartUtc = unit.TransitUtc.Value.AddMinutes(-meridianFlipSettings!.PauseTimeBeforeFlipMinutes);
                    // Example: a transit at 23:40, a pause of 10 and a resume of 5 minutes give a
                    // flip window from 23:30 to 23:45.
                    unit.FlipEndUtc = unit.TransitUtc.Value.AddMinutes(meridianFlipSettings.MinutesAfterMeridian);
                }
            }

            // Run fills the plan's sessions and gaps and changes the units, their goals and
            // plannedMinutesByTarget in place.
            var context = new NightContext(this, plan, configuration, useMoonAvoidance, plannedMinutesByTarget);
            context.Run(cancellationToken);
            return plan;
        }

        /// <summary>
        /// Time of the highest altitude inside the night, refined between the steps by a parabola;
        /// null when the highest point is at an end of the night (no transit while it is dark).
        /// </summary>
        private static DateTime? FindTransit(NightPlan plan, PlanUnit unit)
        {
            // A parabola through the peak needs a neighbour on each side, so fewer than three
            // points give no transit.
            if (unit.Points.Count < 3)
            {
                return null;
            }

            // A point without a position gets the lowest possible altitude, so it can never be the
            // peak.
            var altitudes = unit.Points.Select(p => p.DsoPosition?.Altitude ?? double.MinValue).ToList();
            // IndexOf returns the first of equal maxima, so a flat top resolves to its earliest
            // step.
            var k = altitudes.IndexOf(altitudes.Max());
            // A peak on the first or last step means the altitude is still rising or already
            // falling at the night's ends.
            if (k <= 0 || k >= altitudes.Count - 1)
            {
                return null;
            }

            // The parabola through three samples has its vertex at 0.5 × (a0 − a2) / (a0 − 2a1 +
            // a2) steps from k. Example: 60, 62 and 61 degrees give −1 / −3 × 0.5 ≈ 0.17 steps,
            // which is 2.5 minutes after Times[k] for 15-minute steps.
            var (a0, a1, a2) = (altitudes[k - 1], altitudes[k], altitudes[k + 1]);
            var denominator = a0 - 2 * a1 + a2;
            // Three equal altitudes make the denominator zero, so the transit stays on the sampled
            // step.
            var offset = Math.Abs(denominator) < 1e-12 ? 0 : 0.5 * (a0 - a2) / denominator;
            // The offset is scaled by the length of the step after k, on either side of it. The
            // clamp keeps the result within one step of the peak sample.
            var stepMinutes = (plan.Times[k + 1] - plan.Times[k]).TotalMinutes;
            return plan.Times[k].AddMinutes(Math.Clamp(offset, -1, 1) * stepMinutes);
        }

        /// <summary>
        /// A Local time is converted. An Unspecified time is taken to already hold UTC clock values
        /// and is only relabelled.
        /// </summary>
        private static DateTime AsUtc(DateTime time) => time.Kind switch
        {
            DateTimeKind.Utc => time,
            DateTimeKind.Local => time.ToUniversalTime(),
            _ => DateTime.SpecifyKind(time, DateTimeKind.Utc)
        };

        /// <summary>
        /// A time of kind Utc stays, a Local one is this machine's time, an Unspecified one is the
        /// observatory's wall-clock time.
        /// </summary>
        private static DateTime ToUtc(ObservatoryDto observatory, DateTime time) => time.Kind switch
        {
            DateTimeKind.Utc => time,
            DateTimeKind.Local => time.ToUniversalTime(),
            _ => DateTime.SpecifyKind(observatory.ConvertObservatoryTimeToUtc(time), DateTimeKind.Utc)
        };

        /// <summary>
        /// The step-by-step choice for one night.
        /// </summary>
        private sealed class NightContext
        {
            private readonly SchedulingAlgorithmService _service;
            private readonly NightPlan _plan;
            private readonly SchedulerConfigurationDto _config;
            private readonly bool _moonAvoidance;
            /// <summary>
            /// The caller's dictionary, updated by every imaging step. Totals therefore carry over
            /// to any later night planned with the same dictionary, and the total-hours limit reads
            /// from it.
            /// </summary>
            private readonly Dictionary<Guid, double> _plannedMinutesByTarget;
            /// <summary>
            /// Minutes booked tonight per TargetId. Units with the same TargetId share one nightly
            /// limit.
            /// </summary>
            private readonly Dictionary<Guid, double> _tonightByTarget = new();
            /// <summary>
            /// Compared case-insensitively. Empty or whitespace means "Stop", so completed targets
            /// drop out.
            /// </summary>
            private readonly string _goalBehavior;
            /// <summary>
            /// Fraction of each step's clock time that becomes exposure. Example: 80 gives 0.8. A
            /// value of 0 or less gives 1.0, and values above 100 are capped at 1.0.
            /// </summary>
            private readonly double _efficiency;
            private readonly bool _weighted;

            public NightContext(
                SchedulingAlgorithmService service,
                NightPlan plan,
                SchedulerConfigurationDto config,
                bool useMoonAvoidance,
                Dictionary<Guid, double> plannedMinutesByTarget)
            {
                _service = service;
                _plan = plan;
                _config = config;
                // Moon avoidance applies only when both the caller and the configuration enable
                // it.
                _moonAvoidance = useMoonAvoidance && config.UseMoonAvoidance;
                _plannedMinutesByTarget = plannedMinutesByTarget;
                _goalBehavior = string.IsNullOrWhiteSpace(config.GoalCompletionBehavior) ? "Stop" : config.GoalCompletionBehavior!;
                _efficiency = config.ImagingEfficiencyPercent > 0 ? Math.Min(100, config.ImagingEfficiencyPercent) / 100.0 : 1.0;
                _weighted = IsWeightedMode(config.PrioritizationMode);
            }

            private List<PlanUnit> Units => _plan.Units;

            /// <summary>
            /// With "Continue" or "LowerPriority", units whose goals are done still compete, as
            /// long as they have any goals.
            /// </summary>
            private bool KeepsCompletedTargets =>
                _goalBehavior.Equals("Continue", StringComparison.OrdinalIgnoreCase) ||
                _goalBehavior.Equals("LowerPriority", StringComparison.OrdinalIgnoreCase);

            public void Run(CancellationToken cancellationToken)
            {
                // The running session. It is null at the start, after a gap and whenever the
                // running unit loses its place.
                PlanSession? current = null;
                var count = _plan.Times.Count;
                var index = 0;

                // The index moves by one for each imaging, flip or single gap step. The Stop and
                // WaitAndRetry branches jump it forward.
                while (index < count)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // A running session rides through the meridian flip of its own target.
                    if (current != null && InFlipWindow(current.Unit, index) && HasWork(current.Unit, KeepsCompletedTargets))
                    {
                        current.Steps.Add(new PlanStep(index, null, 0));
                        current.HasMeridianFlip = true;
                        index++;
                        continue;
                    }

                    // Every unit is evaluated at every step. The result is keyed by the unit
                    // object and feeds ranking, loser tracking and gap text.
                    var evaluations = Units.ToDictionary(u => u, u => Evaluate(u, index, KeepsCompletedTargets));

                    // The running unit stays if it is still imageable and either no re-check is
                    // due or it still ranks first. Passing it as the running unit exempts it from
                    // the minimum-duration cut, so it is not dropped just because little window
                    // remains.
                    if (current != null && evaluations[current.Unit].Reason == PlanBlockReason.None)
                    {
                        if (!ShouldReevaluate(current) || RankedCandidates(evaluations, index, current.Unit).FirstOrDefault().Unit == current.Unit)
                        {
                            // The re-check timer restarts only when a re-check actually took
                            // place, so the next one comes a full interval later.
                            if (ShouldReevaluate(current))
                            {
                                current.SinceEvaluationSteps = 0;
                            }

                            RecordLosers(evaluations, index, current.Unit);
                            AddImagingStep(current, index, evaluations[current.Unit].Goals);
                            index++;
                            continue;
                        }
                    }

                    // Any running session ends here. The session list keeps it, and the next step
                    // either starts a new session or records a gap.
                    current = null;
                    var ranked = RankedCandidates(evaluations, index);
                    var reason = string.Empty;

                    // This fallback runs only when completed targets are not already competing.
                    // When it succeeds, the evaluations are swapped, so losers are counted among
                    // completed units only.
                    if (ranked.Count == 0 && !KeepsCompletedTargets &&
                        _config.NoTargetBehavior == NoTargetBehavior.ContinueCompletedTargets)
                    {
                        // Nothing with open goals can be imaged: completed targets may fill the time.
                        var completed = Units.Where(u => u.IsDone)
                            .ToDictionary(u => u, u => Evaluate(u, index, allowDone: true));
                        ranked = RankedCandidates(completed, index);
                        if (ranked.Count > 0)
                        {
                            evaluations = completed;
                            reason = "No target with open goals can be imaged; continuing a completed target";
                        }
                    }

                    if (ranked.Count > 0)
                    {
                        // Ranked[0] is the winner after sorting by Compare. Score carries its
                        // metrics at the start step for the selection text.
                        var (unit, score) = ranked[0];
                        current = new PlanSession
                        {
                            Unit = unit,
                            StartIndex = index,
                            Score = score,
                            SelectionReason = string.IsNullOrEmpty(reason) ? DescribeSelection(unit, score, ranked) : reason,
                            StartExposures = unit.Goals.ToDictionary(g => g, g => g.CompletedExposures)
                        };
                        _plan.Sessions.Add(current);
                        RecordLosers(evaluations, index, unit);
                        AddImagingStep(current, index, evaluations[unit].Goals);
                        index++;
                        continue;
                    }

                    // With no winner, each unit's block reason is tallied. Units that passed
                    // Evaluate but lacked a long enough window have reason None and are not
                    // counted.
                    foreach (var (unit, evaluation) in evaluations)
                    {
                        Count(unit, evaluation.Reason);
                    }

                    var gapReason = DescribeEmptyStep(evaluations);
                    // The best unit ignoring sky blocks is reported with the gap only in weighted
                    // mode.
                    var best = _weighted ? BestCandidate(index) : default;
                    switch (_config.NoTargetBehavior)
                    {
                        // Stop fills the rest of the night with one gap and still tallies block
                        // reasons for every later step. Setting the index to the count then ends
                        // the loop.
                        case NoTargetBehavior.Stop:
                            AddGap(index, count, $"{gapReason}; the sequence stops (no-target behaviour: stop)", best);
                            for (var rest = index + 1; rest < count; rest++)
                            {
                                foreach (var unit in Units)
                                {
                                    Count(unit, Evaluate(unit, rest, KeepsCompletedTargets).Reason);
                                }
                            }
                            index = count;
                            break;
                        case NoTargetBehavior.WaitAndRetry:
                            // The wait is rounded up to whole steps of the current step's length,
                            // with a minimum of one. Example: a 20-minute wait with 15-minute
                            // steps gives 2 steps. The wait never runs past the last step.
                            var waitSteps = Math.Max(1, (int)Math.Ceiling(_config.NoTargetWaitMinutes / Math.Max(1e-9, _plan.StepMinutes(index))));
                            var waitEnd = Math.Min(count, index + waitSteps);
                            // A negative wait setting is shown as 0 minutes, while the gap still
                            // covers one step.
                            AddGap(index, waitEnd, $"{gapReason}; waiting {Math.Max(_config.NoTargetWaitMinutes, 0)} min before retrying", best);
                            for (var waited = index + 1; waited < waitEnd; waited++)
                            {
                                foreach (var unit in Units)
                                {
                                    Count(unit, Evaluate(unit, waited, KeepsCompletedTargets).Reason);
                                }
                            }
                            index = waitEnd;
                            break;
                        // Any other behaviour skips a single step. AddGap merges it into the
                        // previous gap if that gap has the same reason text.
                        default:
                            AddGap(index, index + 1, gapReason, best);
                            index++;
                            break;
                    }
                }
            }

            private bool ShouldReevaluate(PlanSession session)
            {
                // A session is re-checked against the other candidates once it has run its maximum
                // sequence time, or, without one, its minimum session duration.
                var every = _config.MaxSequenceTimeMinutes > 0 ? _config.MaxSequenceTimeMinutes : _config.MinSessionDurationMinutes;
                // Without a maximum sequence time or a minimum session length, every step is a
                // re-check.
                if (every <= 0)
                {
                    return true;
                }

                // Sums the minutes of the last SinceEvaluationSteps steps of the session. Example:
                // a 60-minute interval with 15-minute steps is due after 4 imaging steps.
                var minutes = session.Steps.Skip(session.Steps.Count - session.SinceEvaluationSteps)
                    .Sum(s => _plan.StepMinutes(s.Index));
                return minutes >= every - 1e-9;
            }

            private void RecordLosers(Dictionary<PlanUnit, (PlanBlockReason Reason, List<PlanGoal> Goals)> evaluations, int index, PlanUnit winner)
            {
                foreach (var (unit, evaluation) in evaluations)
                {
                    if (unit == winner)
                    {
                        continue;
                    }

                    // A blocked unit adds its reason to the block counts. An imageable unit that
                    // lost adds a lost step, a tally against this winner, and its best losing
                    // score so far.
                    if (evaluation.Reason != PlanBlockReason.None)
                    {
                        Count(unit, evaluation.Reason);
                        continue;
                    }

                    unit.LostSteps++;
                    unit.LostTo[winner] = unit.LostTo.GetValueOrDefault(winner) + 1;
                    var score = Score(unit, index, evaluation.Goals);
                    // Only weighted mode adds to Total, so in other modes the first score recorded
                    // for a unit is likely to remain its best.
                    if (unit.BestLosingScore == null || score.Total > unit.BestLosingScore.Total)
                    {
                        unit.BestLosingScore = score;
                    }
                }
            }

            private static void Count(PlanUnit unit, PlanBlockReason reason)
            {
                // None is never counted, so BlockCounts holds only real blocks.
                if (reason != PlanBlockReason.None)
                {
                    unit.BlockCounts[reason] = unit.BlockCounts.GetValueOrDefault(reason) + 1;
                }
            }

            private void AddGap(int start, int end, string reason, (PlanUnit? Unit, double Score) best)
            {
                var last = _plan.Gaps.LastOrDefault();
                // End indexes are exclusive. A gap that continues the last one with the same text
                // extends it; for example, 5–6 followed by 6–7 becomes 5–7. The earlier gap keeps
                // its best candidate.
                if (last != null && last.EndIndex == start && last.Reason == reason)
                {
                    last.EndIndex = end;
                    return;
                }

                _plan.Gaps.Add(new PlanGap
                {
                    StartIndex = start,
                    EndIndex = end,
                    Reason = reason,
                    BestCandidateName = best.Unit?.DisplayName,
                    BestCandidateScore = best.Unit != null ? best.Score : null
                });
            }

            /// <summary>
            /// Highest weighted score among the units that could be imaged at all (coordinates,
            /// status, open goals), ignoring what blocks them at this step.
            /// </summary>
            private (PlanUnit? Unit, double Score) BestCandidate(int index)
            {
                (PlanUnit? Unit, double Score) best = (null, 0);
                // Skips units with a static block, without points or without work, but ignores
                // sky, flip and time limits. With no such unit the result is (null, 0).
                foreach (var unit in Units.Where(u => u.StaticSkipReason == null && u.Points.Count > 0 && HasWork(u, KeepsCompletedTargets)))
                {
                    var score = Score(unit, index, unit.Goals);
                    // The strict comparison keeps the earliest unit in Units order on a tie.
                    if (best.Unit == null || score.Total > best.Score)
                    {
                        best = (unit, score.Total);
                    }
                }
                return best;
            }

            /// <summary>
            /// With allowDone, a unit only needs at least one goal. Without it, the unit must not
            /// be done.
            /// </summary>
            private bool HasWork(PlanUnit unit, bool allowDone) => allowDone ? unit.Goals.Count > 0 : !unit.IsDone;

            /// <summary>
            /// Whether the unit can be imaged at the step and with which goals; the first check that
            /// fails gives the reason.
            /// </summary>
            internal (PlanBlockReason Reason, List<PlanGoal> Goals) Evaluate(PlanUnit unit, int index, bool allowDone)
            {
                // The checks run from cheapest to costliest: static skip, missing points, no work,
                // nightly limit, total limit, sky per goal, then the flip window.
                var none = new List<PlanGoal>();
                if (unit.StaticSkipReason != null)
                {
                    return (unit.StaticBlock, none);
                }

                if (unit.Points.Count == 0)
                {
                    return (PlanBlockReason.Status, none);
                }

                if (!HasWork(unit, allowDone))
                {
                    return (PlanBlockReason.GoalsComplete, none);
                }

                // Done goals are included only when completed targets may keep imaging.
                var candidates = allowDone ? unit.Goals : unit.Goals.Where(g => !g.IsDone).ToList();

                // The limit is compared in minutes. Example: 2 hours blocks a target once 120
                // minutes are booked tonight, counted over all units with that TargetId.
                if (_config.MaxHoursPerTargetPerNight > 0 &&
                    _tonightByTarget.GetValueOrDefault(unit.TargetId) >= _config.MaxHoursPerTargetPerNight * 60 - 1e-9)
                {
                    return (PlanBlockReason.NightLimit, none);
                }

                if (_config.MaxTotalHoursPerTarget > 0 &&
                    _plannedMinutesByTarget.GetValueOrDefault(unit.TargetId) >= _config.MaxTotalHoursPerTarget * 60 - 1e-9)
                {
                    return (PlanBlockReason.TotalLimit, none);
                }

                // When no goal is usable, the first goal's failure becomes the unit's reason, and
                // later goals' failures are dropped.
                var firstFailure = PlanBlockReason.None;
                var usable = new List<PlanGoal>();
                foreach (var goal in candidates)
                {
                    var failure = CheckSky(unit, index, goal);
                    if (failure == PlanBlockReason.None)
                    {
                        usable.Add(goal);
                    }
                    else if (firstFailure == PlanBlockReason.None)
                    {
                        firstFailure = failure;
                    }
                }

                if (usable.Count == 0)
                {
                    return (firstFailure, none);
                }

                // The flip block is reported only when the sky would otherwise allow imaging. A
                // running session takes its flip step before this check is reached.
                return InFlipWindow(unit, index) ? (PlanBlockReason.MeridianFlip, none) : (PlanBlockReason.None, usable);
            }

            /// <summary>
            /// Altitude (configuration minimum, observatory horizon and the template's minimum) and
            /// moon avoidance of the goal's profile, for the moon above the profile's moon altitude.
            /// </summary>
            private PlanBlockReason CheckSky(PlanUnit unit, int index, PlanGoal goal)
            {
                // Reads the point and floor for this exact step, so Points and MinAltitude must
                // hold one entry per step.
                var point = unit.Points[index];
                var altitude = point.DsoPosition?.Altitude ?? double.MinValue;
                // The floor is the higher of the per-step floor and the goal's template minimum. A
                // missing position always fails it.
                if (altitude < Math.Max(unit.MinAltitude[index], goal.TemplateMinAltitude))
                {
                    return PlanBlockReason.BelowAltitude;
                }

                // The moon distance is checked only while the moon is above the profile's minimum
                // altitude. The required separation comes from the profile at the moon's
                // illuminated fraction.
                if (_moonAvoidance && goal.MoonProfile != null && point.MoonPosition != null &&
                    point.MoonPosition.Altitude > goal.MoonProfile.MinMoonAltitudeDegrees)
                {
                    var required = goal.MoonProfile.CalculateAvoidanceDistance(point.MoonPosition.IlluminatedFraction);
                    if (point.AngularDistanceToMoon < required)
                    {
                        return PlanBlockReason.MoonAvoidance;
                    }
                }

                return PlanBlockReason.None;
            }

            private bool InFlipWindow(PlanUnit unit, int index)
            {
                if (!unit.FlipStartUtc.HasValue || !unit.FlipEndUtc.HasValue)
                {
                    return false;
                }

                // A step counts as inside the window when their time spans overlap; steps that
                // only touch an edge do not. Example: for a 23:30–23:45 window, the step
                // 23:15–23:30 is outside and 23:30–23:45 is inside.
                return _plan.StepStart(index) < unit.FlipEndUtc.Value && _plan.StepEnd(index) > unit.FlipStartUtc.Value;
            }

            /// <summary>
            /// Candidates that can be imaged now and stay imageable long enough for a session, best
            /// first. Those whose window is too short are counted as such.
            /// </summary>
            private List<(PlanUnit Unit, PlanScore Score)> RankedCandidates(
                Dictionary<PlanUnit, (PlanBlockReason Reason, List<PlanGoal> Goals)> evaluations, int index, PlanUnit? running = null)
            {
                var candidates = new List<(PlanUnit Unit, PlanScore Score)>();
                foreach (var (unit, evaluation) in evaluations)
                {
                    if (evaluation.Reason != PlanBlockReason.None)
                    {
                        continue;
                    }

                    // A nearly finished unit needs only the time it has left. Example: a 60-minute
                    // minimum with 20 minutes remaining asks for 20 continuous minutes. With
                    // nothing remaining, the full minimum applies.
                    var remaining = RemainingMinutes(unit);
                    var required = remaining > 0 ? Math.Min(_config.MinSessionDurationMinutes, remaining) : _config.MinSessionDurationMinutes;
                    // The running session is not held to the minimum: it has already started.
                    if (unit != running && required > 0 && ContinuousMinutes(unit, index) < required - 1e-9)
                    {
                        continue;
                    }

                    candidates.Add((unit, Score(unit, index, evaluation.Goals)));
                }

                // Compare ends with name and panel tie-breaks, so the order is stable across runs
                // even though List.Sort is not a stable sort.
                candidates.Sort((a, b) => Compare(a, b));
                return candidates;
            }

            /// <summary>
            /// Imaging minutes from the step on while the unit's sky stays good, as far as the night
            /// goes; a meridian flip on the way pauses the count.
            /// </summary>
            private double ContinuousMinutes(PlanUnit unit, int index)
            {
                var minutes = 0.0;
                for (var i = index; i < _plan.Times.Count; i++)
                {
                    // Counting stops at the first step where none of the unit's goals, done or
                    // open, pass the sky check. Time limits are not considered here.
                    if (!unit.Goals.Any(g => CheckSky(unit, i, g) == PlanBlockReason.None))
                    {
                        break;
                    }

                    // The mount flips and imaging resumes, so the flip pauses the window only.
                    if (!InFlipWindow(unit, i))
                    {
                        minutes += _plan.StepMinutes(i);
                    }
                }
                return minutes;
            }

            /// <summary>
            /// Minutes from the step to dawn in which the unit's sky allows imaging.
            /// </summary>
            private double ObservableMinutes(PlanUnit unit, int index)
            {
                var minutes = 0.0;
                for (var i = index; i < _plan.Times.Count; i++)
                {
                    // Unlike ContinuousMinutes, this does not stop at a bad step. It adds every
                    // later good, non-flip step up to dawn, even after a break.
                    if (!InFlipWindow(unit, i) && unit.Goals.Any(g => CheckSky(unit, i, g) == PlanBlockReason.None))
                    {
                        minutes += _plan.StepMinutes(i);
                    }
                }
                return minutes;
            }

            /// <summary>
            /// Clock minutes still needed for the open goals, overheads included through the imaging
            /// efficiency.
            /// </summary>
            private double RemainingMinutes(PlanUnit unit) =>
                unit.Goals.Sum(g => g.RemainingExposures * g.ExposureSeconds / 60.0) / _efficiency;

            private static double CompletionPercent(PlanUnit unit)
            {
                var goalSeconds = unit.Goals.Sum(g => g.GoalExposures * g.ExposureSeconds);
                if (goalSeconds <= 0)
                {
                    return 0;
                }

                // Each goal's progress is capped at its goal count, so overshoot from continued
                // imaging cannot push past 100%. Example: 10 of 20 × 300 s plus 10 of 10 × 600 s
                // give 9000 of 12000 s, which is 75%.
                var doneSeconds = unit.Goals.Sum(g => Math.Min(g.CompletedExposures, g.GoalExposures) * g.ExposureSeconds);
                return doneSeconds / goalSeconds * 100.0;
            }

            /// <summary>
            /// Priority 1 is the highest. A target whose goals are complete under "lower priority"
            /// competes with the configured lower priority instead of its own.
            /// </summary>
            private double EffectivePriority(PlanUnit unit) =>
                unit.IsDone && _goalBehavior.Equals("LowerPriority", StringComparison.OrdinalIgnoreCase)
                    ? Math.Max(unit.Priority, _config.LowerPriorityTo)
                    : unit.Priority;

            internal PlanScore Score(PlanUnit unit, int index, List<PlanGoal> goals)
            {
                // The raw metrics are filled in every mode because the strategy comparisons and
                // the selection text use them.
                var point = unit.Points[index];
                var score = new PlanScore
                {
                    Priority = EffectivePriority(unit),
                    Altitude = point.DsoPosition?.Altitude ?? 0,
                    ObservableMinutes = ObservableMinutes(unit, index),
                    RemainingMinutes = RemainingMinutes(unit),
                    MoonDistance = point.AngularDistanceToMoon,
                    CompletionPercent = CompletionPercent(unit)
                };

                if (!_weighted)
                {
                    return score;
                }

                // A criterion with zero or negative weight is skipped, and a missing criteria list
                // leaves Total as it starts.
                foreach (var criterion in (_config.WeightedCriteria ?? new List<SchedulerWeightedCriterionDto>()).Where(c => c.Weight > 0))
                {
                    var group = MetricGroup(criterion.Metric);
                    var value = group switch
                    {
                        SchedulerWeightedMetric.Priority => score.Priority,
                        SchedulerWeightedMetric.Altitude => score.Altitude,
                        SchedulerWeightedMetric.ObservableTime => score.ObservableMinutes,
                        SchedulerWeightedMetric.RemainingTime => score.RemainingMinutes,
                        SchedulerWeightedMetric.MoonDistance => score.MoonDistance,
                        _ => score.CompletionPercent
                    };
                    // Thresholds a criterion leaves empty come from the metric's default range.
                    // Example: an altitude of 45 with higher values preferred over 0..90
                    // normalizes to 0.5, which a weight of 3 turns into 1.5.
                    var (defaultZero, defaultFull) = DefaultThresholds(group, criterion.PreferHigherValues);
                    var zero = criterion.ZeroScoreThreshold ?? defaultZero;
                    var full = criterion.FullScoreThreshold ?? defaultFull;
                    var normalized = Normalize(value, zero, full, criterion.PreferHigherValues);
                    var weighted = normalized * criterion.Weight;
                    score.Total += weighted;
                    score.Contributions.Add(new SchedulerScoreContributionDto
                    {
                        Metric = criterion.Metric,
                        Value = value,
                        Weight = criterion.Weight,
                        NormalizedScore = normalized,
                        WeightedScore = weighted,
                        PreferHigherValues = criterion.PreferHigherValues,
                        ZeroScoreThreshold = criterion.ZeroScoreThreshold,
                        FullScoreThreshold = criterion.FullScoreThreshold,
                        DisplayValue = FormatMetricValue(group, value)
                    });
                }

                return score;
            }

            private int Compare((PlanUnit Unit, PlanScore Score) a, (PlanUnit Unit, PlanScore Score) b)
            {
                int result;
                if (_weighted)
                {
                    // In weighted mode only Total decides before the shared tie-breaks. In other
                    // modes each strategy is tried in order until one separates the two.
                    result = b.Score.Total.CompareTo(a.Score.Total);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    foreach (var strategy in Strategies())
                    {
                        result = CompareBy(strategy, a.Score, b.Score);
                        if (result != 0)
                        {
                            return result;
                        }
                    }
                }

                // The tie-breaks are: lower priority number first, then name ignoring case, then
                // panel number with a missing panel as 0.
                result = a.Score.Priority.CompareTo(b.Score.Priority);
                if (result != 0)
                {
                    return result;
                }

                result = string.Compare(a.Unit.Name, b.Unit.Name, StringComparison.OrdinalIgnoreCase);
                return result != 0 ? result : (a.Unit.PanelNumber ?? 0).CompareTo(b.Unit.PanelNumber ?? 0);
            }

            private IEnumerable<TargetSelectionStrategy> Strategies()
            {
                // The primary strategy is always applied. Secondary and tertiary strategies are
                // added only when set.
                yield return _config.PrimaryStrategy;
                if (_config.SecondaryStrategy.HasValue)
                {
                    yield return _config.SecondaryStrategy.Value;
                }
                if (_config.TertiaryStrategy.HasValue)
                {
                    yield return _config.TertiaryStrategy.Value;
                }
            }

            private static int CompareBy(TargetSelectionStrategy strategy, PlanScore a, PlanScore b)
            {
                // Values within 1e-9 count as equal, so the next strategy decides.
                static int Descending(double x, double y) => Math.Abs(x - y) < 1e-9 ? 0 : y.CompareTo(x);
                static int Ascending(double x, double y) => Math.Abs(x - y) < 1e-9 ? 0 : x.CompareTo(y);

                return strategy switch
                {
                    TargetSelectionStrategy.PriorityFirst => Ascending(a.Priority, b.Priority),
                    TargetSelectionStrategy.AltitudeFirst => Descending(a.Altitude, b.Altitude),
                    TargetSelectionStrategy.TimeFirst => Ascending(a.RemainingMinutes, b.RemainingMinutes),
                    TargetSelectionStrategy.HighestTimeFirst => Descending(a.RemainingMinutes, b.RemainingMinutes),
                    TargetSelectionStrategy.MoonAvoidanceFirst => Descending(a.MoonDistance, b.MoonDistance),
                    TargetSelectionStrategy.GoalCompletionFirst or
                    TargetSelectionStrategy.HighestCompletionFirst or
                    TargetSelectionStrategy.HighestProgress => Descending(a.CompletionPercent, b.CompletionPercent),
                    _ => 0
                };
            }

            /// <summary>
            /// Picks the goal for the step by the filter shooting pattern and books its exposures.
            /// "Complete" shoots the first open filter until it is done, "Batch" shoots a batch of
            /// exposures per filter, and "Loop" (the default) moves to the next filter every step.
            /// </summary>
            private void AddImagingStep(PlanSession session, int index, List<PlanGoal> goals)
            {
                // Counts imaging steps since the last re-check; ShouldReevaluate reads the most
                // recent steps by this count.
                session.SinceEvaluationSteps++;
                var usable = goals.OrderBy(g => g.Order).ToList();
                // Flip steps carry no goal and are skipped, so the pattern continues across a
                // flip.
                var last = session.Steps.LastOrDefault(s => s.Goal != null)?.Goal;
                PlanGoal goal;
                var pattern = _config.FilterShootingPattern ?? string.Empty;
                if (pattern.Equals("Complete", StringComparison.OrdinalIgnoreCase))
                {
                    // Complete takes the usable goal with the lowest Order, so it stays on that
                    // goal until the goal stops being usable.
                    goal = usable[0];
                }
                else if (pattern.Equals("Batch", StringComparison.OrdinalIgnoreCase) && last != null && usable.Contains(last) &&
                         BatchExposures(session, last) < Math.Max(1, _config.FilterBatchSize))
                {
                    goal = last;
                }
                else
                {
                    // Loop moves to the next higher Order and wraps to the first. Example: with
                    // orders 1, 2 and 3 usable, a last goal of 3 gives 1. If the last goal is
                    // blocked, the next higher one is still chosen.
                    goal = last == null ? usable[0] : usable.FirstOrDefault(g => g.Order > last.Order) ?? usable[0];
                }

                var minutes = _plan.StepMinutes(index);
                // Exposures can be fractional. Example: 15 minutes at 0.8 efficiency with 300 s
                // exposures give 15 × 60 × 0.8 / 300 = 2.4. Only open goals are capped at their
                // remaining count.
                var exposures = minutes * 60.0 * _efficiency / goal.ExposureSeconds;
                if (!goal.IsDone)
                {
                    exposures = Math.Min(exposures, goal.RemainingExposures);
                }

                goal.CompletedExposures += exposures;
                session.Steps.Add(new PlanStep(index, goal, exposures));
                // The whole step's minutes are booked even when capping used fewer exposures, so
                // the time limits count clock time.
                session.Unit.PlannedMinutesTonight += minutes;
                _tonightByTarget[session.Unit.TargetId] = _tonightByTarget.GetValueOrDefault(session.Unit.TargetId) + minutes;
                _plannedMinutesByTarget[session.Unit.TargetId] = _plannedMinutesByTarget.GetValueOrDefault(session.Unit.TargetId) + minutes;
            }

            /// <summary>
            /// Exposures of the goal in the current unbroken run of that goal at the end of the
            /// session.
            /// </summary>
            private static double BatchExposures(PlanSession session, PlanGoal goal)
            {
                var total = 0.0;
                // Walks back from the end of the session, skipping flip steps and stopping at the
                // first step for another goal. Example: A, B, B and a flip step give 2 × B for
                // goal B.
                for (var i = session.Steps.Count - 1; i >= 0; i--)
                {
                    var step = session.Steps[i];
                    if (step.Goal == null)
                    {
                        continue;
                    }
                    if (step.Goal != goal)
                    {
                        break;
                    }
                    total += step.Exposures;
                }
                return total;
            }

            private string DescribeSelection(PlanUnit unit, PlanScore score, List<(PlanUnit Unit, PlanScore Score)> ranked)
            {
                // With a single candidate the runner-up is the default tuple, whose null Unit
                // skips the "ahead of" text.
                var runnerUp = ranked.Count > 1 ? ranked[1] : default;
                string text;
                if (_weighted)
                {
                    text = $"Highest weighted score {score.Total:F1}";
                    if (runnerUp.Unit != null)
                    {
                        text += $", ahead of {runnerUp.Unit.DisplayName} ({runnerUp.Score.Total:F1})";
                    }
                }
                else
                {
                    var strategies = string.Join(", ", Strategies().Select(StrategyLabel));
                    text = $"Selected by {strategies}: priority {score.Priority:F0}, altitude {score.Altitude:F1}°, {score.RemainingMinutes:F0} min to goal";
                    if (runnerUp.Unit != null)
                    {
                        text += $"; ahead of {runnerUp.Unit.DisplayName} (priority {runnerUp.Score.Priority:F0})";
                    }
                }

                if (unit.IsDone)
                {
                    text += _goalBehavior.Equals("LowerPriority", StringComparison.OrdinalIgnoreCase)
                        ? $"; goals complete, competing at priority {score.Priority:F0}"
                        : "; goals complete, imaging continues";
                }

                return text;
            }

            private string DescribeEmptyStep(Dictionary<PlanUnit, (PlanBlockReason Reason, List<PlanGoal> Goals)> evaluations)
            {
                if (evaluations.Count == 0)
                {
                    return "No targets to schedule";
                }

                // Units that passed Evaluate reach this point only after RankedCandidates dropped
                // them for a short window, so None is shown as that. Groups are ordered by enum
                // value and list up to three names plus a count of the rest.
                var parts = evaluations
                    .GroupBy(e => e.Value.Reason == PlanBlockReason.None ? PlanBlockReason.ShortWindow : e.Value.Reason)
                    .OrderBy(g => g.Key)
                    .Select(g => $"{ReasonText(g.Key)}: {string.Join(", ", g.Select(e => e.Key.DisplayName).Take(3))}{(g.Count() > 3 ? $" and {g.Count() - 3} more" : string.Empty)}")
                    .ToList();
                return "No target available (" + string.Join("; ", parts) + ")";
            }

            private string ReasonText(PlanBlockReason reason) => BlockText(reason, _config.MinSessionDurationMinutes);
        }

        /// <summary>
        /// Reasons without text fall back to the enum name.
        /// </summary>
        internal static string BlockText(PlanBlockReason reason, double minSessionMinutes) => reason switch
            {
                PlanBlockReason.Status => "not schedulable",
                PlanBlockReason.NoGoals => "no enabled goals",
                PlanBlockReason.GoalsComplete => "goals complete",
                PlanBlockReason.BelowAltitude => "below minimum altitude",
                PlanBlockReason.MoonAvoidance => "too close to the moon",
                PlanBlockReason.MeridianFlip => "meridian flip",
                PlanBlockReason.NightLimit => "nightly time limit reached",
                PlanBlockReason.TotalLimit => "total time limit reached",
                PlanBlockReason.ShortWindow => $"visible for less than the {minSessionMinutes} min minimum session",
                _ => reason.ToString()
            };

        /// <summary>
        /// A null mode is not weighted, so the strategy comparison is used.
        /// </summary>
        internal static bool IsWeightedMode(PrioritizationMode? mode) => mode is
            PrioritizationMode.Weighted or
            PrioritizationMode.Weight or
            PrioritizationMode.WeightedCriteria or
            PrioritizationMode.AdvancedWeighted;

        /// <summary>
        /// The metric names the configuration may carry, folded onto one name each.
        /// </summary>
        internal static SchedulerWeightedMetric MetricGroup(SchedulerWeightedMetric metric) => metric switch
        {
            SchedulerWeightedMetric.Priority => SchedulerWeightedMetric.Priority,
            SchedulerWeightedMetric.Altitude => SchedulerWeightedMetric.Altitude,
            SchedulerWeightedMetric.Observable or SchedulerWeightedMetric.ObservableTime => SchedulerWeightedMetric.ObservableTime,
            SchedulerWeightedMetric.Remaining or SchedulerWeightedMetric.RemainingTime or SchedulerWeightedMetric.ToEndRatio => SchedulerWeightedMetric.RemainingTime,
            SchedulerWeightedMetric.Moon or SchedulerWeightedMetric.MoonDistance => SchedulerWeightedMetric.MoonDistance,
            _ => SchedulerWeightedMetric.CompletionPercentage
        };

        /// <summary>
        /// Thresholds used when a criterion leaves them empty: the metric's whole range, reversed
        /// when lower values are preferred.
        /// </summary>
        private static (double Zero, double Full) DefaultThresholds(SchedulerWeightedMetric group, bool preferHigherValues)
        {
            // These ranges are the full span of each metric; the time metrics span 0 to 720
            // minutes.
            var (low, high) = group switch
            {
                SchedulerWeightedMetric.Priority => (1.0, 99.0),
                SchedulerWeightedMetric.Altitude => (0.0, 90.0),
                SchedulerWeightedMetric.ObservableTime => (0.0, 720.0),
                SchedulerWeightedMetric.RemainingTime => (0.0, 720.0),
                SchedulerWeightedMetric.MoonDistance => (0.0, 180.0),
                _ => (0.0, 100.0)
            };
            // Swapping the ends makes the low end score full. Example: remaining time with lower
            // values preferred gets a zero score at 720 and a full score at 0.
            return preferHigherValues ? (low, high) : (high, low);
        }

        /// <summary>
        /// Linear 0..1 between the zero-score and full-score thresholds.
        /// </summary>
        private static double Normalize(double value, double zero, double full, bool preferHigherValues)
        {
            // Equal thresholds turn scoring into a step at the full threshold, which avoids
            // dividing by zero.
            if (Math.Abs(full - zero) < 1e-6)
            {
                return preferHigherValues ? (value >= full ? 1 : 0) : (value <= full ? 1 : 0);
            }

            if (preferHigherValues)
            {
                if (value <= zero) return 0;
                if (value >= full) return 1;
                return (value - zero) / (full - zero);
            }

            if (value >= zero) return 0;
            if (value <= full) return 1;
            // Example: a value of 180 with a zero threshold of 720 and a full threshold of 0 gives
            // (720 − 180) / 720 = 0.75.
            return (zero - value) / (zero - full);
        }

        /// <summary>
        /// The display units follow the metric group: priority as P plus a number, angles in
        /// degrees, times in minutes, completion in percent.
        /// </summary>
        private static string FormatMetricValue(SchedulerWeightedMetric group, double value) => group switch
        {
            SchedulerWeightedMetric.Priority => $"P{value:F0}",
            SchedulerWeightedMetric.Altitude => $"{value:F1}°",
            SchedulerWeightedMetric.ObservableTime => $"{value:F0} min",
            SchedulerWeightedMetric.RemainingTime => $"{value:F0} min",
            SchedulerWeightedMetric.MoonDistance => $"{value:F1}°",
            _ => $"{value:F1}%"
        };

        /// <summary>
        /// Any strategy not listed is labelled as goal completion, which matches the three
        /// completion strategies in CompareBy.
        /// </summary>
        private static string StrategyLabel(TargetSelectionStrategy strategy) => strategy switch
        {
            TargetSelectionStrategy.PriorityFirst => "priority",
            TargetSelectionStrategy.AltitudeFirst => "altitude",
            TargetSelectionStrategy.TimeFirst => "least time to goal",
            TargetSelectionStrategy.HighestTimeFirst => "most time to goal",
            TargetSelectionStrategy.MoonAvoidanceFirst => "moon distance",
            _ => "goal completion"
        };
    }
}
