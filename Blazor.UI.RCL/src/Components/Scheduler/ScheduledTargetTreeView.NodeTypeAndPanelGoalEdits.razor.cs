/*
 * Handles edits to an imaging goal's filter or exposure time made from the scheduler tree, for
 * goals on a target or on one of its panels. Each handler parses the goal id and walks the
 * in-memory Targets collection down to the goal, returning quietly when any level is missing. A
 * duplicate check against sibling goals runs first and ends with a warning toast. Otherwise the
 * edit is refused with a logged warning and a "Cannot Edit" toast, and no goal is changed.
 * Exceptions are logged and shown as an error toast instead of being rethrown.
 */
namespace Blazor.UI.RCL.Components.Scheduler
{

    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Logging;
    using Shared.Model.DTO.Scheduler;
    using System.Text.Json;
    using Shared.Model.Common;
    using Blazor.UI.RCL.Services;

    public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Each member has an explicit numeric value, so reordering the members leaves their
        /// numbers unchanged.
        /// </summary>
        public enum TreeNodeType
        {
            Group = 0,
            Target = 1,
            BaseGoalsContainer = 2,
            ImagingGoal = 3,
            BaseGoal = 4,
            Panel = 5,
            PanelGoal = 6,
            CapturedImages = 7,
        }

        // Handle filter update from dropdown
        private async Task HandleGoalFilterUpdated(Guid targetId, Guid panelId, string goalId, Shared.Model.DTO.Settings.ECameraFilter newFilter)
        {
            // This is the target-level entry point, and a non-empty panelId routes the same call
            // to the panel handler.
            try
            {
                // An empty or unparsable id returns with no log or toast, while the panel handlers
                // log a warning first.
                if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out Guid goalGuid))
                    return;

                // Check if this is a panel goal (panelId is not empty)
                if (panelId != Guid.Empty)
                {
                    // The raw string id is passed on because HandlePanelGoalFilterSave parses it
                    // itself. Returning afterwards keeps the target-level lookups below from
                    // running for a panel goal.
                    await HandlePanelGoalFilterSave(targetId, panelId, goalId, newFilter);
                    return;
                }

                // Find the goal being updated
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                // Targets is searched by Id and the first match is taken. An unknown targetId ends
                // the call quietly.
                if (target == null)
                    return;

                var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
                // ImagingGoals is read here without a null check, so a null collection throws and
                // is reported by the catch as an error toast.
                if (goal == null)
                    return;

                // Check if another goal with the same new filter already exists for this target
                var existingGoal = target.ImagingGoals.FirstOrDefault(g => g.Filter == newFilter && g.ExposureTimeSeconds == goal.ExposureTimeSeconds);

                // The search pairs the new filter with the edited goal's exposure time, and it can
                // match the edited goal itself. For a goal with filter F at 60s, choosing F again
                // finds that goal and shows this warning.
                if (existingGoal != null)
                {
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, 
                        $"Target already has a goal for {newFilter} with {goal.ExposureTimeSeconds}s exposure time", 
                        "Duplicate Goal", 5000);
                    return;
                }

                // Filter editing is disabled
                Logger.LogWarning("Filter editing is disabled - filter is managed via ExposureTemplate");
                // This is reached only when no duplicate exists. The goal keeps its previous
                // Filter, and the user is told filters come from exposure templates.
                NotificationService.ShowToast(EToastType.Warning, 
                    "Filter is now managed via Exposure Templates", "Cannot Edit", 5000);
                return;
            }
            catch (Exception ex)
            {
                // The awaited panel handler catches its own exceptions, so errors from it rarely
                // arrive here.
                Logger.LogError(ex, $"Error updating filter for goal {goalId}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, $"Failed to update filter: {ex.Message}", "Error", 5000);
            }
        }
        
        // Handle filter update for a panel goal
        private async Task HandlePanelGoalFilterSave(Guid targetId, Guid panelId, string goalId, Shared.Model.DTO.Settings.ECameraFilter newFilter)
        {
            try
            {
                if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out Guid goalGuid))
                {
                    Logger.LogWarning($"Invalid goal ID for panel goal filter update");
                    return;
                }

                // Find the target and panel
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target == null)
                {
                    return;
                }

                // Panels and ImagingGoals use null-conditional access, so a null collection is
                // treated like a missing entry and returns quietly.
                var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
                if (panel == null)
                {
                    return;
                }

                var goal = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid);
                if (goal == null)
                {
                    return;
                }

                // Check if another goal with the same new filter already exists for this panel
                var existingGoal = panel.ImagingGoals.FirstOrDefault(g => g.Filter == newFilter && g.ExposureTimeSeconds == goal.ExposureTimeSeconds);
                // ImagingGoals is non-null here because the goal was found in it. The test pairs
                // the new filter with the goal's current exposure time.
                if (existingGoal != null)
                {
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, 
                        $"Panel already has a custom goal for {newFilter} with {goal.ExposureTimeSeconds}s exposure time", 
                        "Duplicate Goal", 5000);
                    return;
                }

                // Filter editing is disabled
                Logger.LogWarning("Panel goal filter editing is disabled - filter is managed via ExposureTemplate");
                // Nothing on the goal or panel is written before this return, so the goal keeps
                // its previous Filter.
                NotificationService.ShowToast(EToastType.Warning, 
                    "Filter is now managed via Exposure Templates", "Cannot Edit", 5000);
                return;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error updating panel goal filter for goal {goalId}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, $"Failed to update panel goal filter: {ex.Message}", "Error", 5000);
            }
        }
        
        // Handle exposure time update for a panel goal
        private async Task HandlePanelGoalExposureTimeSave(Guid targetId, Guid panelId, string goalId, int newExposureTime)
        {
            // This handler follows the same lookup chain as the panel filter handler, but the
            // duplicate test keys on FilterName and the new exposure time.
            try
            {
                if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out Guid goalGuid))
                {
                    Logger.LogWarning($"Invalid goal ID for panel goal exposure time update");
                    return;
                }

                // Find the target and panel
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target == null)
                {
                    return;
                }

                var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
                if (panel == null)
                {
                    return;
                }

                var goal = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid);
                if (goal == null)
                {
                    return;
                }

                // Check if another goal with the same filter and new exposure time already exists for this panel
                var existingGoal = panel.ImagingGoals.FirstOrDefault(g => g.FilterName == goal.FilterName && g.ExposureTimeSeconds == newExposureTime);
                // Take a goal with FilterName L at 120s that is edited to 300s. It is a duplicate
                // if the panel already has an L goal at 300s, and setting it back to 120s matches
                // the goal itself.
                if (existingGoal != null)
                {
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, 
                        $"Panel already has a custom goal for {goal.FilterName} with {newExposureTime}s exposure time", 
                        "Duplicate Goal", 5000);
                    return;
                }

                // Exposure time editing is disabled
                Logger.LogWarning("Panel goal exposure time editing is disabled - exposure time is managed via ExposureTemplate");
                // As in the filter handlers, no value is changed. The refusal is only logged at
                // warning level and shown to the user.
                NotificationService.ShowToast(EToastType.Warning, 
                    "Exposure time is now managed via Exposure Templates", "Cannot Edit", 5000);
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the raw goalId string and are not rethrown to the
                // caller.
                Logger.LogError(ex, $"Error updating panel goal exposure time for goal {goalId}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, $"Failed to update panel goal exposure time: {ex.Message}", "Error", 5000);
            }
        }
    }
}
