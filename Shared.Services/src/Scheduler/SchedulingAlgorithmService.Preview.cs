using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Scheduler
{
    public partial class SchedulingAlgorithmService
    {
        /// <summary>
        /// Turns a planned night into the preview the night view shows: sessions with their
        /// altitude curves, filters and progress, the unscheduled stretches and the targets that got
        /// no time, each with its reason.
        /// </summary>
        private static SchedulerPreviewDto BuildPreview(
            NightPlan plan,
            SchedulerConfigurationDto configuration,
            ObservatoryDto observatory,
            MeridianFlipSettingsDto? meridianFlipSettings)
        {
            // On failure only the night bounds and moon phase are filled, so the night view can
            // still draw the night around the error message.
            if (plan.Error != null)
            {
                return new SchedulerPreviewDto
                {
                    Success = false,
                    ErrorMessage = plan.Error,
                    AstronomicalDusk = plan.Dusk,
                    AstronomicalDawn = plan.Dawn,
                    MoonPhasePercent = plan.MoonIlluminationPercent
                };
            }

            // Imaging time runs from the first step's start to the window end. With no steps it is
            // zero, which also keeps utilization at zero instead of dividing by zero.
            var preview = new SchedulerPreviewDto
            {
                Success = true,
                AstronomicalDusk = plan.Dusk,
                AstronomicalDawn = plan.Dawn,
                MoonPhasePercent = plan.MoonIlluminationPercent,
                TotalImagingMinutes = plan.Times.Count > 0 ? (plan.WindowEndUtc - plan.Times[0]).TotalMinutes : 0
            };

            foreach (var session in plan.Sessions)
            {
                preview.Sessions.Add(BuildPreviewSession(plan, session, observatory));
            }

            foreach (var gap in plan.Gaps)
            {
                // Gap end indices are exclusive, so the slot ends where step EndIndex - 1 ends.
                // For example, StartIndex 4 and EndIndex 7 covers steps 4, 5 and 6.
                preview.UnscheduledSlots.Add(new UnscheduledSlotDto
                {
                    StartTimeUtc = plan.StepStart(gap.StartIndex),
                    EndTimeUtc = plan.StepEnd(gap.EndIndex - 1),
                    Reason = gap.Reason,
                    BestCandidateTargetName = gap.BestCandidateName,
                    BestCandidateScore = gap.BestCandidateScore
                });
            }

            // A unit with any session is left off the skipped list. A unit with several sessions
            // still counts once here.
            var scheduled = plan.Sessions.Select(s => s.Unit).ToHashSet();
            foreach (var unit in plan.Units.Where(u => !scheduled.Contains(u)))
            {
                preview.SkippedTargets.Add(BuildSkippedTarget(plan, unit, configuration));
            }

            // Steps without a goal take up session time but add no planned minutes.
            var plannedMinutes = plan.Sessions.Sum(s => s.Steps.Where(st => st.Goal != null).Sum(st => plan.StepMinutes(st.Index)));
            var unscheduledMinutes = plan.Gaps.Sum(g => (plan.StepEnd(g.EndIndex - 1) - plan.StepStart(g.StartIndex)).TotalMinutes);
            preview.Statistics = new()
            {
                TotalPlannedHours = plannedMinutes / 60.0,
                UnscheduledHours = unscheduledMinutes / 60.0,
                UtilizationPercent = preview.TotalImagingMinutes > 0 ? plannedMinutes / preview.TotalImagingMinutes * 100.0 : 0
            };
            return preview;
        }

        private static SchedulerPreviewSessionDto BuildPreviewSession(NightPlan plan, PlanSession session, ObservatoryDto observatory)
        {
            var unit = session.Unit;
            var start = plan.StepStart(session.StartIndex);
            var end = plan.StepEnd(session.EndIndex - 1);
            var imagingSteps = session.Steps.Where(s => s.Goal != null).ToList();
            // Step indices address the unit's points directly, so each unit needs a point for
            // every step the session uses.
            var points = session.Steps.Select(s => unit.Points[s.Index]).ToList();
            // A missing position counts as 0° here. Average and Max throw on an empty session, so
            // a session needs at least one step.
            var altitudes = points.Select(p => p.DsoPosition?.Altitude ?? 0).ToList();
            // MinValue keeps points without a position from being picked as the highest.
            var highest = points.OrderByDescending(p => p.DsoPosition?.Altitude ?? double.MinValue).First();
            var goalsUsed = imagingSteps.Select(s => s.Goal!).Distinct().OrderBy(g => g.Order).ToList();
            // The main goal is the one with the most imaging steps, and ties go to the lower
            // Order. It is null when nothing is imaged, which leaves the effective filter empty.
            var mainGoal = imagingSteps
                .GroupBy(s => s.Goal!)
                .OrderByDescending(g => g.Count())
                .ThenBy(g => g.Key.Order)
                .Select(g => g.Key)
                .FirstOrDefault();
            var moonPoint = points.FirstOrDefault(p => p.MoonPosition != null);
            // The moon's illumination is taken from the first point of the session that has a moon
            // position.
            var requiredMoonDistance = mainGoal?.MoonProfile != null && moonPoint?.MoonPosition != null
                ? mainGoal.MoonProfile.CalculateAvoidanceDistance(moonPoint.MoonPosition.IlluminatedFraction)
                : (double?)null;
            // A flip is shown if the session planned one, or if the unit has a flip window and its
            // transit falls inside the session.
            var flipInSession = session.HasMeridianFlip ||
                (unit.TransitUtc.HasValue && unit.FlipStartUtc.HasValue && unit.TransitUtc.Value >= start && unit.TransitUtc.Value <= end);

            var dto = new SchedulerPreviewSessionDto
            {
                TargetId = unit.TargetId,
                ScheduledTargetId = unit.TargetId,
                TargetName = unit.Name,
                PanelId = unit.PanelId,
                PanelNumber = unit.PanelNumber,
                RaHours = unit.RaHours,
                DecDegrees = unit.DecDegrees,
                StartTimeUtc = start,
                EndTimeUtc = end,
                StartTimeLocal = observatory.ConvertUtcToObservatoryTime(start),
                EndTimeLocal = observatory.ConvertUtcToObservatoryTime(end),
                ActiveStartTimeUtc = imagingSteps.Count > 0 ? plan.StepStart(imagingSteps.First().Index) : start,
                ActiveEndTimeUtc = imagingSteps.Count > 0 ? plan.StepEnd(imagingSteps.Last().Index) : end,
                DurationMinutes = (end - start).TotalMinutes,
                PlannedImagingMinutes = imagingSteps.Sum(s => plan.StepMinutes(s.Index)),
                EstimatedExposures = (int)Math.Floor(imagingSteps.Sum(s => s.Exposures) + 1e-6),
                EffectiveFilterName = mainGoal?.FilterName ?? string.Empty,
                FilterSummary = string.Join(" / ", goalsUsed.Select(g => g.FilterName)),
                ExposurePlan = string.Join(", ", goalsUsed.Select(g =>
                    $"{g.FilterName} {Math.Floor(imagingSteps.Where(s => s.Goal == g).Sum(s => s.Exposures) + 1e-6):F0}×{g.ExposureSeconds:0.#}s")),
                SelectionReason = session.SelectionReason,
                PriorityScore = session.Score.Total,
                AverageAltitude = altitudes.Average(),
                MaxAltitude = altitudes.Max(),
                OptimalAzimuth = highest.DsoPosition?.Azimuth ?? 0,
                MoonDistance = points.Average(p => p.AngularDistanceToMoon),
                MoonIllumination = plan.MoonIlluminationPercent,
                RequiredMoonDistance = requiredMoonDistance,
                TransitTimeUtc = unit.TransitUtc,
                TransitTimeLocal = unit.TransitUtc.HasValue ? observatory.ConvertUtcToObservatoryTime(unit.TransitUtc.Value) : null,
                HasMeridianFlip = flipInSession,
                MeridianFlipStartUtc = flipInSession ? unit.FlipStartUtc : null,
                MeridianFlipEndUtc = flipInSession ? unit.FlipEndUtc : null,
                AltitudeData = session.Steps.Select(s => ToAltitudePoint(plan, unit, s.Index, s.Goal)).ToList(),
                FullNightAltitudeData = Enumerable.Range(0, unit.Points.Count).Select(i => ToAltitudePoint(plan, unit, i, null)).ToList(),
                ScoreBreakdown = session.Score.Contributions
            };

            // Every goal here came from an imaging step, so First() and Last() always have a step.
            foreach (var goal in goalsUsed)
            {
                var steps = imagingSteps.Where(s => s.Goal == goal).ToList();
                dto.FilterBreakdown.Add(new()
                {
                    FilterName = goal.FilterName,
                    StartTimeUtc = plan.StepStart(steps.First().Index),
                    EndTimeUtc = plan.StepEnd(steps.Last().Index),
                    Minutes = steps.Sum(s => plan.StepMinutes(s.Index)),
                    Exposures = (int)Math.Floor(steps.Sum(s => s.Exposures) + 1e-6),
                    AltitudeData = steps.Select(s => ToAltitudePoint(plan, unit, s.Index, goal)).ToList()
                });
            }

            // Progress lists all of the unit's goals, including those not imaged this session.
            // Without a start snapshot, the goal's own completed count is used.
            foreach (var goal in unit.Goals)
            {
                var before = session.StartExposures.GetValueOrDefault(goal, goal.CompletedExposures);
                var gained = imagingSteps.Where(s => s.Goal == goal).Sum(s => s.Exposures);
                dto.FilterProgressList.Add(new()
                {
                    Filter = goal.FilterName,
                    CurrentExposures = (int)Math.Floor(before + 1e-6),
                    EstimatedEndExposures = (int)Math.Floor(before + gained + 1e-6),
                    GoalExposures = (int)Math.Ceiling(goal.GoalExposures - 1e-6)
                });
            }

            return dto;
        }

        private static AltitudeDataPoint ToAltitudePoint(NightPlan plan, PlanUnit unit, int index, PlanGoal? goal)
        {
            var point = unit.Points[index];
            return new AltitudeDataPoint
            {
                TimeUtc = plan.StepStart(index),
                Altitude = point.DsoPosition?.Altitude ?? 0,
                Azimuth = point.DsoPosition?.Azimuth ?? 0,
                MoonAltitude = point.MoonPosition?.Altitude,
                MoonDistance = point.AngularDistanceToMoon,
                Filter = goal?.FilterName
            };
        }

        /// <summary>
        /// Why a target got no time tonight: its status or goals, the rival that outranked it
        /// whenever it could be imaged, or else what blocked it most often (altitude, moon, ...).
        /// </summary>
        private static SchedulerPreviewSkippedTargetDto BuildSkippedTarget(NightPlan plan, PlanUnit unit, SchedulerConfigurationDto configuration)
        {
            var hasData = unit.Points.Count > 0;
            var altitudes = unit.Points.Select(p => p.DsoPosition?.Altitude ?? double.MinValue).ToList();
            double? maxAltitude = hasData ? altitudes.Max() : null;
            // If several points share the highest altitude, the first of them is used.
            var maxIndex = hasData ? altitudes.IndexOf(altitudes.Max()) : -1;
            // The moon distance reported is the one at the unit's highest point.
            double? moonAtTransit = hasData && unit.Points[maxIndex].MoonPosition != null ? unit.Points[maxIndex].AngularDistanceToMoon : null;

            string reason;
            string detail;
            string? winnerName = null;
            double? winnerScore = null;
            // The reasons are checked in order: a fixed reason, then losing to a rival, then the
            // most frequent block, then a short window.
            if (unit.StaticSkipReason != null)
            {
                reason = unit.StaticSkipReason;
                detail = reason;
            }
            else if (unit.LostSteps > 0)
            {
                // This relies on LostTo holding an entry whenever LostSteps is above zero, since
                // First() throws otherwise. The rival that took the most steps is named.
                var winner = unit.LostTo.OrderByDescending(kv => kv.Value).First().Key;
                var winnerSession = plan.Sessions.FirstOrDefault(s => s.Unit == winner);
                winnerName = winner.DisplayName;
                winnerScore = winnerSession?.Score.Total;
                reason = $"Lower priority than {winner.DisplayName}";
                // Every step is assumed to be as long as step 0. For example, 6 lost steps of 5
                // min gives 30 min.
                detail = $"Could be imaged for {unit.LostSteps * (plan.Times.Count > 1 ? plan.StepMinutes(0) : 0):F0} min, but {winner.DisplayName} ranked higher each time.";
            }
            else if (unit.BlockCounts.Count > 0)
            {
                // The most frequent block wins, and equal counts are broken by enum order.
                var (block, steps) = unit.BlockCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key).Select(kv => (kv.Key, kv.Value)).First();
                // The lowest per-step minimum altitude is used, falling back to the configuration
                // and then to 0. With no points maxAltitude is null, the comparison is false, and
                // the "most of the night" text is used.
                var minimum = unit.MinAltitude.Length > 0 ? unit.MinAltitude.Min() : configuration.MinAltitudeDegrees ?? 0;
                reason = block switch
                {
                    PlanBlockReason.GoalsComplete => "Imaging goals already complete",
                    PlanBlockReason.BelowAltitude => maxAltitude < minimum
                        ? $"Below minimum altitude all night (max {maxAltitude:F1}° < {minimum:F0}°)"
                        : $"Below minimum altitude of {minimum:F0}° most of the night",
                    PlanBlockReason.MoonAvoidance => "Too close to the moon",
                    PlanBlockReason.MeridianFlip => "Only observable during its meridian flip",
                    PlanBlockReason.NightLimit => "Nightly time limit reached",
                    PlanBlockReason.TotalLimit => "Total time limit reached",
                    PlanBlockReason.ShortWindow => $"Observable for less than the minimum session of {configuration.MinSessionDurationMinutes} min",
                    _ => "Not schedulable"
                };
                // The detail lists every block with its minutes, largest first.
                detail = string.Join("; ", unit.BlockCounts.OrderByDescending(kv => kv.Value)
                    .Select(kv => $"{BlockText(kv.Key, configuration.MinSessionDurationMinutes)}: {kv.Value * (plan.Times.Count > 0 ? plan.StepMinutes(0) : 0):F0} min"));
            }
            else
            {
                reason = "Observable for less than the minimum session";
                detail = reason;
            }

            // No losing score leaves the priority null and the breakdown empty.
            var score = unit.BestLosingScore;
            return new SchedulerPreviewSkippedTargetDto
            {
                TargetId = unit.TargetId,
                TargetName = unit.Name,
                PanelNumber = unit.PanelNumber,
                Reason = reason,
                DetailedExplanation = detail,
                RaHours = unit.RaHours,
                DecDegrees = unit.DecDegrees,
                MaxAltitude = maxAltitude,
                MoonDistanceAtTransit = moonAtTransit,
                PriorityScore = score?.Total,
                WinningTargetName = winnerName,
                WinningTargetScore = winnerScore,
                ScoreBreakdown = score?.Contributions ?? new List<SchedulerScoreContributionDto>(),
                AltitudeData = hasData
                    ? Enumerable.Range(0, unit.Points.Count).Select(i => ToAltitudePoint(plan, unit, i, null)).ToList()
                    : new List<AltitudeDataPoint>()
            };
        }
    }
}
