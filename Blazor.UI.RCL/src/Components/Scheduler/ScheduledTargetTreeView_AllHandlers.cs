/*
 * Handles edits made in the scheduler tree's editors for targets, imaging goals and panel goals.
 * Each handler finds the target in Targets by id, then the panel or goal inside it. It returns
 * silently when an id does not parse or nothing matches. Filter, exposure time and target-goal
 * priority edits only validate and then warn, since templates own those values. Template, panel
 * priority, repeat count, shooting order and completed exposure edits go through ViewModel; a
 * returned target replaces its Targets entry before BuildTreeData rebuilds the tree. Exceptions
 * are logged and shown as a danger toast.
 */
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Event handler methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Event Handlers

    /// <summary>
    /// Handles value saved event from TreeValueEditor for filter priority.
    /// </summary>
    private async Task HandlePrioritySave(Guid targetId, Guid goalId, string? goalIdString, int newValue)
    {
        try
        {
            // The goal id comes from goalIdString, not from the goalId argument. A missing target,
            // an empty string or an unparsable id ends the call with no message.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null || string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
                return;

            // Even when the goal is found, no ViewModel call follows: the handler always ends in
            // the warning toast below.
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
                return;

            // Priority editing is disabled for goals with templates
            Logger.LogWarning("Filter priority editing is disabled - priority is managed via ExposureTemplate");
            NotificationService.ShowToast(EToastType.Warning,
                "Filter priority is now managed via Exposure Templates", "Cannot Edit");
        }
        catch (Exception ex)
        {
            // The raw string is logged because the parsed goalGuid is declared inside the try
            // block and is out of scope here.
            Logger.LogError(ex, "Error updating filter priority for goal {GoalId}", goalIdString);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update filter priority: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles priority save for panel goals.
    /// </summary>
    private async Task HandlePanelGoalPrioritySave(Guid targetId, Guid panelId, Guid goalId, string goalIdString, int newValue)
    {
        // Parsing happens before the try so that goalGuid stays in scope for the log in the catch
        // block. An invalid id returns without a toast.
        if (string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
            return;

        try
        {
            Logger.LogDebug("HandlePanelGoalPrioritySave called with newValue={NewValue} for panel goal", newValue);

            // Check if panel gridManager has pending changes - if so, merge them first
            if (panelGridManagersLocal.TryGetValue(panelId, out var manager) && manager.HasPendingChanges)
            {
                Logger.LogDebug("Panel {PanelId} has pending changes - merging with priority change", panelId);
                // When the panel's grid manager holds unsaved edits, the new priority is folded
                // into that pending set instead of being saved alone. Example: pending {A: 2, B:
                // 5}, and the user sets goal B to 1, giving {A: 2, B: 1}.
                var unsavedChanges = manager.GetPendingGridChanges();

                // Apply the current edit to the dictionary
                unsavedChanges.AddOrUpdate(goalGuid, newValue, (_, _) => newValue);

                // Merge unsaved panel changes with target potential grid (not immediate save)
                if (!mergedPanelChangesCache.TryGetValue(targetId, out var mergedDict))
                {
                    // Creates the per-target bucket on first use, so later merges for the same
                    // target share one dictionary.
                    mergedDict = [];
                    mergedPanelChangesCache[targetId] = mergedDict;
                }

                // The whole pending set is stored under the edited goal's id. A second merge for
                // the same goal replaces the earlier set rather than adding to it.
                mergedDict[goalGuid] = unsavedChanges;

                // Clear panel grid's pending changes since they're merged
                manager.ClearPendingChangesOnly();

                // Reaching this log means the change is staged in mergedPanelChangesCache only.
                // This branch returns before any ViewModel call.
                Logger.LogDebug("Merged priority change with {Count} panel changes", unsavedChanges.Count);

                // Skip immediate save - user will see merged changes and save via target grid toolbar
                return;
            }

            // Without pending panel edits, the priority is saved at once through ViewModel.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // Find panel, then find the goal within that panel
            var panel = target.Panels.FirstOrDefault(p => p.Id == panelId);
            // The null-conditional lookup lets the single check below cover both a missing panel
            // and a missing goal.
            var panelGoal = panel?.PanelGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (panelGoal == null)
                return;

            Logger.LogDebug("Calling UpdatePanelGoalPriorityAsync with priority={Priority} for {FilterName}",
                newValue, panelGoal.FilterName);

            // A null result leaves Targets and the tree as they were.
            var updatedTarget = await ViewModel.UpdatePanelGoalPriorityAsync(targetId, panelId, goalGuid, newValue);

            if (updatedTarget != null)
            {
                // Update local state
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                // An index of -1, when the target is no longer in Targets, skips the replacement,
                // but the tree is still rebuilt.
                if (targetIndex >= 0)
                    Targets[targetIndex] = updatedTarget;

                // Called after the replacement so the rebuild reads the updated target.
                await BuildTreeData();
            }

            // This is written whenever no exception occurred, including when ViewModel returned
            // null.
            Logger.LogInformation("Successfully updated panel goal priority for {FilterName}",
                panelGoal.FilterName);
        }
        catch (Exception ex)
        {
            // goalGuid is usable here because it was parsed before the try.
            Logger.LogError(ex, "Error updating panel goal priority for goal {GoalGuid}", goalGuid);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update panel goal priority: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles exposure time save for panel goal.
    /// </summary>
    private async Task HandlePanelGoalExposureTimeSave(Guid targetId, Guid panelId, string goalIdString, int newExposureTime)
    {
        if (string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
            return;

        try
        {
            // Same lookup chain as the priority handler: target by id, then the panel, then the
            // goal inside that panel.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            var panel = target.Panels.FirstOrDefault(p => p.Id == panelId);
            var goal = panel?.PanelGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
                return;

            // Check for duplicate: filter + exposure combination
            if (panel?.PanelGoals.Any(g => g.Id != goalGuid &&
                                      GetGoalFilterIdentity(g) == GetGoalFilterIdentity(goal) &&
                                      g.ExposureTimeSeconds == newExposureTime) == true)
            {
                // Duplicate rule: within one panel, no two goals may share both filter identity
                // and exposure time. Example: a panel has L at 300 s and L at 120 s. Changing the
                // first to 120 s matches the second, so this warning is shown.
                NotificationService.ShowToast(EToastType.Warning,
                    $"Panel already has a goal for {goal.FilterName} with {newExposureTime}s exposure time", "Duplicate Goal");
                // Returning here means the user sees only the duplicate warning, not the "Cannot
                // Edit" toast.
                return;
            }

            // Exposure time editing is disabled for goals with templates
            Logger.LogWarning("Exposure time editing is disabled - exposure time is managed via ExposureTemplate");
            // When there is no duplicate, the edit is still refused and no ViewModel call follows.
            NotificationService.ShowToast(EToastType.Warning,
                "Exposure time is now managed via Exposure Templates", "Cannot Edit");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating exposure time for goal {GoalId}", goalIdString);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update exposure time: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles filter change for panel goal.
    /// </summary>
    private async Task HandlePanelGoalFilterChange(Guid targetId, Guid panelId, string goalIdString, ECameraFilter newFilter)
    {
        if (string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
            return;

        try
        {
            Logger.LogDebug("HandlePanelGoalFilterChange called: goalId={GoalId}, newFilter={Filter}", goalGuid, newFilter);

            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            var panel = target.Panels.FirstOrDefault(p => p.Id == panelId);
            var goal = panel?.PanelGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
                return;

            // Check for duplicate: filter + exposure combination
            // Creating panel goal duplicates in same panel
            if (panel?.PanelGoals.Any(g => g.Id != goalGuid &&
                                      GetGoalFilterIdentity(g) == NormalizeFilterIdentity(newFilter.ToString()) &&
                                      g.ExposureTimeSeconds == goal.ExposureTimeSeconds) == true)
            {
                // The new filter's enum name is hashed by NormalizeFilterIdentity and compared
                // with each other goal's GetGoalFilterIdentity, keeping the edited goal's current
                // exposure time. Example: switching an OIII 300 s goal to Ha looks for another
                // goal with a matching identity at 300 s.
                NotificationService.ShowToast(EToastType.Warning,
                    $"Panel already has a goal for {newFilter} with {goal.ExposureTimeSeconds}s exposure time", "Duplicate Goal");
                // Returning here skips the "Cannot Edit" toast.
                return;
            }

            // Filter editing is disabled for goals with templates
            Logger.LogWarning("Filter editing is disabled - filter is managed via ExposureTemplate");
            // Otherwise the edit is refused with a warning and nothing is saved.
            NotificationService.ShowToast(EToastType.Warning,
                "Filter is now managed via Exposure Templates", "Cannot Edit");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating filter for panel goal {GoalId}", goalIdString);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update filter: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles exposure template change for target-level imaging goal.
    /// </summary>
    private async Task HandleExposureTemplateChange(Guid targetId, Guid goalId, string goalIdString, Guid? newTemplateId)
    {
        // The ViewModel call uses the Guid parsed from goalIdString. The goalId argument appears
        // only in the error log.
        if (string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
            return;

        try
        {
            // newTemplateId is passed through unchanged. Null selects the "removed" wording of the
            // toast below.
            var result = await ViewModel.UpdateGoalExposureTemplateAsync(targetId, goalGuid, newTemplateId);

            if (result != null)
            {
                // Update the local targets list
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    // The returned target replaces the local copy, and the tree is rebuilt only
                    // when the target is still in Targets.
                    Targets[targetIndex] = result;
                    await BuildTreeData();
                }

                // The success toast follows any non-null result, even when no local entry was
                // replaced.
                NotificationService.ShowToast(EToastType.Success,
                    newTemplateId.HasValue ? "Exposure template assigned" : "Exposure template removed");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating exposure template for goal {GoalId}", goalId);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update exposure template: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles exposure template change for panel goal.
    /// </summary>
    private async Task HandleExposureTemplateChange(Guid targetId, Guid panelId, Guid goalId, Guid? newTemplateId)
    {
        try
        {
            // In this panel-goal overload, goalId is already a Guid, so there is no parsing step
            // and no early return before the try.
            var result = await ViewModel.UpdatePanelGoalExposureTemplateAsync(targetId, panelId, goalId, newTemplateId);

            if (result != null)
            {
                // Update the local targets list
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target != null)
                {
                    // IndexOf looks up the instance just found by FirstOrDefault, so the index
                    // points at a real slot.
                    var targetIndex = Targets.IndexOf(target);
                    Targets[targetIndex] = result;
                    await BuildTreeData();
                }

                // This overload's wording says "Filter template", while the target-level overload
                // says "Exposure template".
                NotificationService.ShowToast(EToastType.Success,
                    newTemplateId.HasValue ? "Filter template assigned" : "Filter template removed");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating exposure template for panel goal {PanelId}/{GoalId}", panelId, goalId);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update exposure template: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles a change of the imaging night order.
    /// </summary>
    private async Task HandleNightOrderChanged(List<DateTime> newOrder)
    {
        // A null or empty order is ignored without a toast.
        if (newOrder == null || newOrder.Count == 0)
            return;

        try
        {
            Logger.LogDebug("HandleNightOrderChange called with {DateCount} dates", newOrder.Count);

            // Update in-memory EffectiveNightDate for each target based on sorted order
            var sortedTargets = Targets.ToList();
            // Pairs the i-th target with the i-th date and stops at the shorter list. Example:
            // with 3 targets and 2 dates, targets 0 and 1 are updated and target 2 keeps its date.
            for (int i = 0; i < sortedTargets.Count && i < newOrder.Count; i++)
            {
                // with creates a new record, so the slot in Targets is overwritten too; otherwise
                // only the copied list would carry the new date.
                sortedTargets[i] = sortedTargets[i] with { EffectiveNightDate = DateOnly.FromDateTime(newOrder[i]) };
                Targets[i] = sortedTargets[i];
            }

            // Rebuild tree to reflect new order (drag-and-drop visual showed correct order,
            // but tree re-sorts immediately unless we update EffectiveNightDate first)
            var data = sortedTargets;
            // The copied list is passed on; Targets holds the same updated dates.
            await TreeViewService.UpdateSessionNameAndTimeline(TreeView, data);

            // Runs after the timeline update. SaveTreeState writes a debug log and catches its own
            // exceptions.
            await SaveTreeState();

            NotificationService.ShowToast(EToastType.Success, "Imaging order updated");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating imaging order");
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to save imaging order: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles repeat count save from TreeValueEditor.
    /// </summary>
    private async Task HandleRepeatCountSave(Guid targetId, int newValue)
    {
        try
        {
            // Only the target's existence is checked locally. The repeat count goes to ViewModel
            // alone, and this handler neither replaces the Targets entry nor rebuilds the tree.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // Apply the save
            await ViewModel.UpdateTargetRepeatCountAsync(targetId, newValue);
            // Logged once the awaited call returns without throwing.
            Logger.LogInformation("Successfully updated repeat count to {RepeatCount}", newValue);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating repeat count for target {TargetId}", targetId);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update repeat count: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles shooting order save for panel from TreeValueEditor NumericTextBox.
    /// </summary>
    private async Task HandlePanelShootingOrderSave(Guid targetId, Guid panelId, int newValue)
    {
        try
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // Both lookups only guard the ViewModel call; the panel object itself is not changed
            // here.
            var panel = target.Panels.FirstOrDefault(p => p.Id == panelId);
            if (panel == null)
                return;

            // Apply the save
            await ViewModel.UpdatePanelShootingOrderAsync(targetId, panelId, newValue);
            Logger.LogInformation("Successfully updated panel shooting order to {ShootingOrder}", newValue);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating panel shooting order for target {TargetId}", targetId);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update panel shooting order: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles completed exposures save from TreeValueEditor.
    /// </summary>
    private async Task HandleCompletedExposuresSave(Guid targetId, Guid goalId, int newValue)
    {
        try
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // Only target-level ImagingGoals are searched, so an id belonging to a panel goal
            // returns without saving.
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalId);
            if (goal == null)
                return;

            // Apply the save
            await ViewModel.UpdateGoalCompletedExposuresAsync(targetId, goalId, newValue);
            Logger.LogInformation("Successfully updated completed exposures to {CompletedExposures}", newValue);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating completed exposures for target {TargetId}", targetId);
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update completed exposures: {ex.Message}", "Error");
        }
    }

    #endregion
}
