/*
 * Saves a target-level goal's priority when its dropdown changes. The value sent is the Priority
 * already held on the goal in Targets. A returned target replaces its Targets entry, and
 * BuildTreeData rebuilds the tree. Errors are logged and shown as a danger toast.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Update filter dropdown list methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Filter Update Methods

    /// <summary>
    /// Handles filter priority dropdown value changes.
    /// </summary>
    private async Task HandlePriorityChanged(EventCallback<int> eventArgs, Guid targetId, Guid goalId, string goalIdString)
    {
        // Parsing before the try keeps goalGuid in scope for the log in the catch block. An
        // invalid id returns without a toast.
        if (string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
            return;

        try
        {
            // Pass current value - assume parent already updated through reactive state
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            // A missing target or goal ends the call silently.
            var goal = target?.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
                return;

            // Sends the goal's current Priority to ViewModel. A null result leaves local state as
            // it was.
            var updatedTarget = await ViewModel.UpdateGoalPriorityAsync(targetId, goalGuid, goal.Priority);

            if (updatedTarget != null)
            {
                // Update local state
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                // An index of -1 skips the replacement, yet the tree is still rebuilt.
                if (targetIndex >= 0)
                    Targets[targetIndex] = updatedTarget;

                await BuildTreeData();
            }

            // goal is the instance read before the save, so this logs the priority that was sent.
            Logger.LogInformation("Successfully updated filter priority for {FilterName} to {Priority}",
                goal.FilterName, goal.Priority);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating filter priority for goal {GoalId}", goalGuid);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update filter priority: {ex.Message}", "Error");
        }
    }
    #endregion
}
