using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;

namespace Shared.Services.Scheduler
{
    public partial class SchedulingAlgorithmService
    {
        /// <summary>
        /// Statuses a target is never scheduled in.
        /// </summary>
        private static readonly HashSet<ScheduledTargetStatus> NonSchedulableStatuses = new()
        {
            ScheduledTargetStatus.Archived,
            ScheduledTargetStatus.Blocked,
            ScheduledTargetStatus.Cancelled,
            ScheduledTargetStatus.Failed,
            ScheduledTargetStatus.Inactive,
            ScheduledTargetStatus.Paused
        };

        /// <summary>
        /// Turns the targets into the units the planner points at: one per target, or one per
        /// enabled panel of a mosaic. Panels use their own goals when the target says so and has
        /// them, else a copy of the target's goals.
        /// </summary>
        internal static List<PlanUnit> BuildUnits(
            List<ScheduledTargetDto> targets,
            SchedulerConfigurationDto configuration,
            List<UserFilterMoonAvoidanceProfileDto> moonAvoidanceProfiles)
        {
            // A null profile list is accepted. Entries without a moon avoidance profile are
            // dropped.
            var profiles = (moonAvoidanceProfiles ?? new List<UserFilterMoonAvoidanceProfileDto>())
                .Select(p => p.MoonAvoidanceProfile)
                .Where(p => p != null)
                .Cast<MoonAvoidanceProfileDto>()
                .ToList();

            var units = new List<PlanUnit>();
            foreach (var target in targets ?? new List<ScheduledTargetDto>())
            {
                var targetId = target.Id is Guid id ? id : Guid.Empty;
                var name = string.IsNullOrWhiteSpace(target.Name) ? "Target" : target.Name!;

                // A blocked status still yields a unit, so the target shows up as skipped with
                // this reason.
                string? staticReason = null;
                var staticBlock = PlanBlockReason.None;
                if (NonSchedulableStatuses.Contains(target.Status))
                {
                    staticReason = $"Target status is {target.Status}";
                    staticBlock = PlanBlockReason.Status;
                }

                // NaN marks a missing coordinate, which CreateUnit turns into a fixed skip reason.
                var targetRa = target.RightAscension is double ra ? ra : double.NaN;
                var targetDec = target.Declination is double dec ? dec : double.NaN;

                // Panels count only for mosaics, and a null IsEnabled counts as enabled. A mosaic
                // with no enabled panels falls back to one unit for the whole target.
                var enabledPanels = (target.IsMosaic == true ? target.Panels : null)?
                    .Where(p => p.IsEnabled != false)
                    .OrderBy(p => p.ShootingOrder ?? p.PanelNumber)
                    .ToList();

                if (enabledPanels == null || enabledPanels.Count == 0)
                {
                    var goals = target.ImagingGoals
                        .Where(g => g.IsEnabled)
                        .Select(g => CreateGoal(g.FilterName, g.Filter, g.ExposureTimeSeconds, g.GoalExposureCount,
                            g.GoalTimeMinutes, g.CompletedExposures, g.IsCompleted, g.FilterPriority, g.ExposureTemplate, profiles))
                        .Where(g => g != null)
                        .Cast<PlanGoal>()
                        .ToList();
                    units.Add(CreateUnit(target, targetId, null, null, name, targetRa, targetDec, goals,
                        staticReason, staticBlock, configuration));
                    continue;
                }

                foreach (var panel in enabledPanels)
                {
                    List<PlanGoal> goals;
                    // Custom goals apply only when the panel has goals of its own. If all of them
                    // are disabled, the panel ends up with no goals rather than the target's.
                    if (target.UseCustomPanelGoals && panel.ImagingGoals.Count > 0)
                    {
                        goals = panel.ImagingGoals
                            .Where(g => g.IsEnabled)
                            .Select(g => CreateGoal(g.FilterName, g.Filter, g.ExposureTimeSeconds, g.GoalExposureCount,
                                g.GoalTimeMinutes, g.CompletedExposures, g.IsCompleted, g.FilterPriority, g.ExposureTemplate, profiles))
                            .Where(g => g != null)
                            .Cast<PlanGoal>()
                            .ToList();
                    }
                    else
                    {
                        // CreateGoal builds new goal objects on each call, so panels never share
                        // progress or Order with each other.
                        goals = target.ImagingGoals
                            .Where(g => g.IsEnabled)
                            .Select(g => CreateGoal(g.FilterName, g.Filter, g.ExposureTimeSeconds, g.GoalExposureCount,
                                g.GoalTimeMinutes, g.CompletedExposures, g.IsCompleted, g.FilterPriority, g.ExposureTemplate, profiles))
                            .Where(g => g != null)
                            .Cast<PlanGoal>()
                            .ToList();
                    }

                    // Each panel coordinate falls back to the target's separately.
                    var panelRa = panel.RaHours is double pra ? pra : targetRa;
                    var panelDec = panel.DecDegrees is double pdec ? pdec : targetDec;
                    units.Add(CreateUnit(target, targetId, panel.Id is Guid panelId ? panelId : null, panel.PanelNumber,
                        name, panelRa, panelDec, goals, staticReason, staticBlock, configuration));
                }
            }

            return units;
        }

        private static PlanUnit CreateUnit(
            ScheduledTargetDto target,
            Guid targetId,
            Guid? panelId,
            int? panelNumber,
            string name,
            double raHours,
            double decDegrees,
            List<PlanGoal> goals,
            string? staticReason,
            PlanBlockReason staticBlock,
            SchedulerConfigurationDto configuration)
        {
            // A status reason takes precedence, and missing coordinates are reported before
            // missing goals.
            if (staticReason == null && (double.IsNaN(raHours) || double.IsNaN(decDegrees)))
            {
                staticReason = "Target has no coordinates";
                staticBlock = PlanBlockReason.Status;
            }

            if (staticReason == null && goals.Count == 0)
            {
                staticReason = "No enabled imaging goals";
                staticBlock = PlanBlockReason.NoGoals;
            }

            // Filters listed in the configuration's filter priority come first, in that order; the
            // goals' own filter priority orders the rest and breaks ties.
            var filterPriority = configuration.FilterPriority ?? new List<string>();
            // For example, with the configuration listing Ha then OIII, goals L (1), OIII (0) and
            // Ha (2) end up ordered Ha, OIII, L.
            var ordered = goals
                .OrderBy(g =>
                {
                    var index = filterPriority.FindIndex(f => string.Equals(f, g.FilterName, StringComparison.OrdinalIgnoreCase));
                    return index < 0 ? int.MaxValue : index;
                })
                .ThenBy(g => g.Order)
                .ToList();
            // Order is rewritten to the final position, so later tie-breaks on Order follow this
            // ranking. This changes the goal objects in place.
            for (var i = 0; i < ordered.Count; i++)
            {
                ordered[i].Order = i;
            }

            return new PlanUnit
            {
                Target = target,
                TargetId = targetId,
                PanelId = panelId,
                PanelNumber = panelNumber,
                Name = name,
                RaHours = raHours,
                DecDegrees = decDegrees,
                Priority = target.Priority,
                Goals = ordered,
                StaticSkipReason = staticReason,
                StaticBlock = staticBlock
            };
        }

        /// <summary>
        /// A goal counts exposures. One given only as time is converted with its exposure length;
        /// a goal without an exposure length cannot be planned and is left out.
        /// </summary>
        private static PlanGoal? CreateGoal(
            string? filterName,
            ECameraFilter filter,
            double exposureTimeSeconds,
            double goalExposureCount,
            double goalTimeMinutes,
            double completedExposures,
            bool isCompleted,
            int filterPriority,
            ExposureTemplateDto? template,
            List<MoonAvoidanceProfileDto> profiles)
        {
            // The goal's own exposure length comes first, then the template's. Without either, the
            // goal cannot be turned into exposures.
            var exposureSeconds = exposureTimeSeconds > 0
                ? exposureTimeSeconds
                : template?.ExposureTimeSeconds is { } templateSeconds && templateSeconds > 0 ? templateSeconds : 0;
            if (exposureSeconds <= 0)
            {
                return null;
            }

            // A time-only goal is rounded up to whole exposures. For example, 100 min at 180 s is
            // 33.3, which becomes 34.
            var goalCount = goalExposureCount > 0
                ? goalExposureCount
                : goalTimeMinutes > 0 ? Math.Ceiling(goalTimeMinutes * 60.0 / exposureSeconds) : 0;
            if (goalCount <= 0)
            {
                return null;
            }

            // The name comes from the goal's filter name, then the template's filter name, then
            // the filter enum.
            var name = !string.IsNullOrWhiteSpace(filterName)
                ? filterName!
                : !string.IsNullOrWhiteSpace(template?.EffectiveFilterName)
                    ? template!.EffectiveFilterName!
                    : filter.ToString();

            var profileId = template?.MoonAvoidanceProfileId;
            // A profile id missing from the list leaves the goal without a moon rule.
            var profile = profileId.HasValue
                ? profiles.FirstOrDefault(p => p.Id == profileId.Value)
                : null;

            return new PlanGoal
            {
                FilterName = name,
                Filter = filter,
                ExposureSeconds = exposureSeconds,
                GoalExposures = goalCount,
                // A goal flagged complete counts as complete whatever its counter says.
                CompletedExposures = isCompleted ? Math.Max(goalCount, completedExposures) : completedExposures,
                Order = filterPriority,
                TemplateMinAltitude = template?.MinAltitude ?? 0,
                MoonProfile = profile
            };
        }
    }
}
