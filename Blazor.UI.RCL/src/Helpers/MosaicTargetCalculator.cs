/*
 * Computes exposure and time totals for a scheduled target by one of three paths: mosaic with
 * custom panel goals, mosaic without them, or a plain target using its own goals. Each path sums
 * only enabled goals and turns minutes into hours. Goal counts and minutes are scaled by
 * RepeatCount, but completed values are not. The result is a new MosaicTotals whose percentage
 * comes from exposure counts alone.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Helpers;

/// <summary>
/// Shared helper for calculating mosaic or standard target progress totals.
/// </summary>
public static class MosaicTargetCalculator
{
    public class MosaicTotals
    {
        public int TotalCompletedExposures { get; set; }
        public int TotalGoalExposures { get; set; }
        public double TotalCompletedHours { get; set; }
        public double TotalGoalHours { get; set; }

        /// <summary>
        /// Only exposures feed the percentage, rounded to one decimal, for example 45 of 120 gives
        /// 37.5. A zero goal gives 0 instead of dividing by zero, and nothing caps the value at
        /// 100.
        /// </summary>
        public double OverallPercentage => 
            TotalGoalExposures > 0 ? Math.Round((double)TotalCompletedExposures / TotalGoalExposures * 100, 1) : 0;
    }

    public static MosaicTotals CalculateTotals(ScheduledTargetDto target)
    {
        var totals = new MosaicTotals();

        // A mosaic whose panel list is null or empty falls through to the target-level path below.
        if (target.IsMosaic && target.Panels != null && target.Panels.Any())
        {
            var enabledPanels = target.Panels.Where(p => p.IsEnabled).ToList();

            if (target.UseCustomPanelGoals)
            {
                // Aggregate from ALL enabled panels, specific panel goals only 
                var enabledPanelGoals = enabledPanels
                    .SelectMany(p => p.ImagingGoals.Where(g => g.IsCustomGoal && g.IsEnabled))
                    .ToList();

                totals.TotalCompletedExposures = enabledPanelGoals.Sum(g => g.CompletedExposures);
                // Only the goal side is multiplied by RepeatCount, so a goal of 20 with
                // RepeatCount 3 counts as 60.
                totals.TotalGoalExposures = enabledPanelGoals.Sum(g => g.GoalExposureCount * target.RepeatCount);

                totals.TotalCompletedHours = enabledPanelGoals.Sum(g => g.CompletedTimeMinutes) / 60.0;
                // Dividing by 60.0 keeps fractional hours, so 90 minutes with RepeatCount 2 gives
                // 3.0 hours.
                totals.TotalGoalHours = enabledPanelGoals.Sum(g => g.GoalTimeMinutes) / 60.0 * target.RepeatCount;

                // Also include legacy fallback for target-level goals that don't have custom panel goals yet (shared amongst panels)
                foreach (var baseGoal in target.ImagingGoals.Where(g => g.IsEnabled))
                {
                    // Counts the enabled panels that have no custom goal for this exposure
                    // template, and charges the target-level goal once per such panel. With 4
                    // enabled panels, 1 of them covered, 10 exposures and RepeatCount 2, this adds
                    // 10 × 3 × 2 = 60.
                    var missingPanelCount = enabledPanels.Count(panel => 
                        !panel.ImagingGoals.Any(cg => cg.IsCustomGoal && cg.ExposureTemplateId == baseGoal.ExposureTemplateId));
                    
                    totals.TotalGoalHours += baseGoal.GoalTimeMinutes / 60.0 * missingPanelCount * target.RepeatCount;
                    totals.TotalGoalExposures += baseGoal.GoalExposureCount * missingPanelCount * target.RepeatCount;
                }

                // Also include standard target-level goals completion from standard sessions on enabled panels
                var standardPanelGoals = enabledPanels
                    .SelectMany(p => p.ImagingGoals.Where(g => !g.IsCustomGoal && g.IsEnabled))
                    .ToList();
                
                // Completed work from non-custom panel goals is added here, while their goal side
                // comes only from the fallback loop above.
                totals.TotalCompletedExposures += standardPanelGoals.Sum(g => g.CompletedExposures);
                totals.TotalCompletedHours += standardPanelGoals.Sum(g => g.CompletedTimeMinutes) / 60.0;
            }
            else
            {
                // Without custom goals, every enabled panel goal counts, whether or not it is
                // flagged as custom.
                var panelGoals = enabledPanels.SelectMany(p => p.ImagingGoals.Where(g => g.IsEnabled)).ToList();
                
                totals.TotalCompletedExposures = panelGoals.Sum(g => g.CompletedExposures);
                totals.TotalGoalExposures = panelGoals.Sum(g => g.GoalExposureCount * target.RepeatCount);

                totals.TotalCompletedHours = panelGoals.Sum(g => g.CompletedTimeMinutes) / 60.0;
                totals.TotalGoalHours = panelGoals.Sum(g => g.GoalTimeMinutes) / 60.0 * target.RepeatCount;
            }
        }
        else
        {
            var goals = target.ImagingGoals.Where(g => g.IsEnabled).ToList();

            totals.TotalCompletedExposures = goals.Sum(g => g.CompletedExposures);
            totals.TotalGoalExposures = goals.Sum(g => g.GoalExposureCount * target.RepeatCount);

            totals.TotalCompletedHours = goals.Sum(g => g.CompletedTimeMinutes) / 60.0;
            totals.TotalGoalHours = goals.Sum(g => g.GoalTimeMinutes) / 60.0 * target.RepeatCount;
        }

        return totals;
    }
}
