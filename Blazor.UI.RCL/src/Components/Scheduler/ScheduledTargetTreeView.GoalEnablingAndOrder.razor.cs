/*
 * Saves edits raised by child components of the scheduled target tree: goal exposure counts, the
 * enabled flags of panels, target goals and panel goals, panel shooting order, and moving a target
 * goal up one place. Each handler finds the affected object in the shared Targets list and sends
 * the change to PanelApiService or ScheduledTargetService. It then usually calls RefreshData to
 * redraw the component and its parent. Changes to target goals rebuild an UpdateScheduledTargetDto
 * that carries the target's whole goal list, then swap the Targets entry for the object the
 * service returns. Panel changes go to panel endpoints instead. Exceptions are logged and shown as
 * an error toast; failed lookups return with at most a warning.
 */
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Cropper.Blazor.Extensions;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Blazor.UI.RCL.Services;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Calendars;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
{

    /// <summary>
    /// Handles goal exposure count save event from child components
    /// </summary>
    private async Task HandleGoalExposureCountSave(Guid panelId, string goalId, int newExposureCount)
    {
        // Everything below runs inside this try, so exceptions from lookups or API calls on either
        // the panel path or the target path are logged and toasted here, not rethrown to the child
        // component.
        try
        {
            // Parse the goal ID
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            {
                // The goal id arrives as text, so empty or non-Guid input stops here with only a
                // log warning and no toast for the user.
                Logger.LogWarning("Invalid goal ID for exposure count update");
                return;
            }

            // If this is a panel goal (panelId is not empty), update the panel goal
            if (panelId != Guid.Empty)
            {
                // A non-empty panelId selects the panel path. No target id is passed in, so the
                // owning target is found by scanning every target's Panels. The "== true"
                // comparison turns a null Panels list into "no match".
                var targetForPanel = Targets.FirstOrDefault(t => t.Panels?.Any(p => p.Id == panelId) == true);
                if (targetForPanel == null)
                {
                    Logger.LogWarning($"Target not found for panel {panelId}");
                    return;
                }

                var panel = targetForPanel.Panels?.FirstOrDefault(p => p.Id == panelId);
                if (panel == null)
                {
                    Logger.LogWarning($"Panel {panelId} not found");
                    return;
                }

                // The panel's ImagingGoals list may be null; the null-conditional turns a null
                // list into the not-found case below.
                var panelGoal = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid);
                if (panelGoal == null)
                {
                    Logger.LogWarning($"Panel goal {goalGuid} not found in panel {panelId}");
                    return;
                }

                Logger.LogInformation($"Updating panel base goal exposure count for {panelGoal.Filter} from {panelGoal.GoalExposureCount} to {newExposureCount}");

                // The new count is written into the local goal before the call because the panel's
                // whole goal list, including this edit, is the payload. Unlike the target path, no
                // Math.Max clamp is applied, so 0 or a negative value is sent as given.
                panelGoal.GoalExposureCount = newExposureCount;
                // ImagingGoals cannot be null here, since panelGoal was just found in it.
                await PanelApiService.UpdatePanelGoalsAsync(panelId, panel.ImagingGoals.ToList());

                // The target is reloaded from the service rather than taken from the update call.
                // If the reload returns null, the entry is not replaced and RefreshData is not
                // called.
                var refreshedPanelTarget = await ScheduledTargetService.GetScheduledTargetByIdAsync(targetForPanel.Id);
                if (refreshedPanelTarget != null)
                {
                    var panelTargetIndex = Targets.FindIndex(t => t.Id == targetForPanel.Id);
                    if (panelTargetIndex >= 0)
                    {
                        Targets[panelTargetIndex] = refreshedPanelTarget;
                    }
                    await RefreshData();
                }

                return;
            }

            // An empty panelId reaches this target-goal path, where the goal is looked up among
            // the targets' own ImagingGoals.
            Logger.LogInformation($"Searching for target with goal ID: {goalGuid}");
            Logger.LogInformation($"Total targets in collection: {Targets.Count}");
            
            // Find the target by goal ID (since goals are embedded in targets)
            var target = Targets.FirstOrDefault(t => t.ImagingGoals.Any(g => g.Id == goalGuid));
            // The first target whose goals contain the Guid wins. If none match, the ids of every
            // target and goal are dumped at warning level to help diagnose the failed lookup.
            if (target == null)
            {
                Logger.LogWarning($"Target not found for goal {goalGuid}");
                Logger.LogWarning($"Available targets: {string.Join(", ", Targets.Select(t => $"{t.Name} (ID: {t.Id})"))}");
                
                // Log all goals in all targets for debugging
                foreach (var t in Targets)
                {
                    Logger.LogWarning($"Target {t.Name}: Goals = {string.Join(", ", t.ImagingGoals.Select(g => g.Id))}");
                }
                return;
            }

            // This uses the same predicate that found the target, so it only fails if the goal
            // list changes between the two lookups.
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
            {
                Logger.LogWarning($"Goal {goalGuid} not found in target {target.Id}");
                return;
            }

            // The local goal is not changed here. The DTO copies every goal, gives only the
            // matching id the new count, and clamps every count with Math.Max(1, …). For example,
            // newExposureCount 0 is sent as 1, and another goal stored with 0 is also sent as 1.
            Logger.LogInformation($"Updating goal exposure count for {goal.FilterName} from {goal.GoalExposureCount} to {newExposureCount}");

            // Create update DTO with the modified goal
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = target.Id,
                Name = target.Name,
                Description = target.Description,
                Priority = target.Priority,
                RepeatCount = target.RepeatCount,
                ObjectType = target.ObjectType,
                PA = target.PA,
                SchedulerTargetTemplateId = target.SchedulerTargetTemplateId,
                ImagingGoals = target.ImagingGoals.Select(g => new Shared.Model.DTO.Scheduler.CreateImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = g.Id == goalGuid ? Math.Max(1, newExposureCount) : Math.Max(1, g.GoalExposureCount), // Ensure positive value
                    CompletedExposures = g.CompletedExposures,
                    IsEnabled = g.IsEnabled
                }).ToList()
            };

            // Call the API to update the target
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            
            // A null result skips the local replacement, the refresh and the success log, and
            // shows no toast.
            if (updatedTarget != null)
            {
                // Update the local detailed target
                var targetIndex = Targets.FindIndex(t => t.Id == target.Id);
                if (targetIndex >= 0)
                {
                    // The whole entry is replaced with the returned object, so the local variables
                    // target and goal now point at objects no longer in Targets.
                    Targets[targetIndex] = updatedTarget;
                }

                // Refresh the component and parent
                await RefreshData();
                
                // goal is the object from before the update; its FilterName is only used for the
                // log text.
                Logger.LogInformation($"Successfully updated goal exposure count for {goal.FilterName}");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error updating goal exposure count for goal {goalId}");
            // The toast shows the raw exception message to the user.
            NotificationService.ShowToast(EToastType.Error, $"Failed to update goal exposure count: {ex.Message}");
        }
    }

    /// <summary>
    /// Handles panel enabled state change event from child components
    /// </summary>
    private async Task HandlePanelEnabledChange(Guid targetId, Guid panelId, bool isEnabled)
    {
        // Changes the panel's enabled flag locally, then saves it through the panel properties
        // endpoint without reloading the target from the service.
        try
        {
            Logger.LogInformation($"Updating panel {panelId} enabled state to {isEnabled}");

            // Find the target and panel
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            // A missing target or panel returns silently, with no log or toast.
            if (target == null) return;

            var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
                    if (panel == null) return;

            // Update the panel's enabled state
            panel.IsEnabled = isEnabled;

            // Call the API to update the panel
                    var updatePayload = new UpdatePanelPropertiesDto
                    {
                PanelId = panelId,
                IsEnabled = isEnabled,
                ShootingOrder = panel.ShootingOrder
            };
                // The payload always carries both fields, so the panel's current ShootingOrder is
                // sent again together with the new IsEnabled value.
                await PanelApiService.UpdatePanelPropertiesAsync(panelId, updatePayload);
                    
            // Refresh the component and parent
            await RefreshData();
        }
        catch (Exception ex)
        {
                    Logger.LogError(ex, $"Error updating panel enabled state for panel {panelId}");
                    NotificationService.ShowToast(EToastType.Error, $"Failed to update panel enabled state: {ex.Message}");
                }
    }

    /// <summary>
    /// Handles goal enabled state change event from child components
    /// </summary>
    private async Task HandleGoalEnabledChange(Guid targetId, string goalId, bool isEnabled)
    {
        // Toggles one target goal by resending the target's full goal list through
        // UpdateScheduledTargetAsync.
        try
        {
            // Parse the goal ID
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            {
                Logger.LogWarning("Invalid goal ID for enabled state update");
                return;
            }

            // Find the target and goal
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            // Missing target or goal ends the handler without a log entry.
            if (target == null) return;

            // Find the goal by its ID within the target's goals
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null) return;

            // The goal is flipped locally and the DTO also applies isEnabled to the matching id,
            // so both agree. As in the exposure handler, every count is clamped to at least 1
            // before sending.
            Logger.LogInformation($"Updating goal {goal.FilterName} enabled state to {isEnabled}");

            // Update the goal's enabled state
            goal.IsEnabled = isEnabled;

            // Create update DTO with the modified goal
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = targetId,
                Name = target.Name,
                Description = target.Description,
                Priority = target.Priority,
                RepeatCount = target.RepeatCount,
                ObjectType = target.ObjectType,
                PA = target.PA,
                SchedulerTargetTemplateId = target.SchedulerTargetTemplateId,
                ImagingGoals = target.ImagingGoals.Select(g => new Shared.Model.DTO.Scheduler.CreateImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = Math.Max(1, g.GoalExposureCount), // Ensure positive value
                    CompletedExposures = g.CompletedExposures,
                    IsEnabled = g.Id == goalGuid ? isEnabled : g.IsEnabled
                }).ToList()
            };

            // Call the API to update the target
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            
            // On a null result the local goal keeps its flipped flag, but Targets is not replaced
            // and the view is not refreshed.
            if (updatedTarget != null)
            {
                // Update the local detailed target
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    // The returned target replaces the entry, so the server's copy of every goal,
                    // not only the toggled one, becomes the local state.
                    Targets[targetIndex] = updatedTarget;
                }

                // Refresh the component and parent
                await RefreshData();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error updating goal enabled state for goal {goalId}");
            NotificationService.ShowToast(EToastType.Error, $"Failed to update goal enabled state: {ex.Message}");
        }
    }

    /// <summary>
    /// Handles panel goal enabled state change event from child components
    /// </summary>
    private async Task HandlePanelGoalEnabledChange(Guid targetId, Guid panelId, string goalId, bool isEnabled)
    {
        // Panel goals are saved through the panel custom-goals endpoint rather than the target
        // update used for target goals.
        try
        {
            // Parse the goal ID
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            {
                Logger.LogWarning("Invalid goal ID for panel goal enabled state update");
                return;
            }

            // Find the target, panel, and goal
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null) return;

            var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
            if (panel == null) return;

            // ImagingGoals may be null on a panel; a null list counts as goal not found.
            var goal = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null) return;

            Logger.LogInformation($"Updating panel goal {goal.FilterName} enabled state to {isEnabled}");

            // Update the goal's enabled state
            goal.IsEnabled = isEnabled;

            // Send the panel's custom goals to the backend
            var updatedDto = panel.ImagingGoals
                .Where(g => g.IsCustomGoal)
                .ToList();
            
            // Only goals with IsCustomGoal set are sent. If the toggled goal is not custom, only
            // its local flag changes and it is absent from the payload. A panel with no custom
            // goals sends an empty list.
            await PanelApiService.UpdatePanelCustomGoalsAsync(panelId, updatedDto);

            // Refresh the component and parent
            await RefreshData();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error updating panel goal enabled state for goal {goalId}");
            NotificationService.ShowToast(EToastType.Error, $"Failed to update panel goal enabled state: {ex.Message}");
        }
    }

    /// <summary>
    /// Handles panel shooting order save event from child components
    /// </summary>
    private async Task HandlePanelShootingOrderSave(Guid targetId, Guid panelId, int newOrder)
    {
        try
        {
            // Mirrors HandlePanelEnabledChange but changes ShootingOrder and keeps IsEnabled.
            Logger.LogInformation($"Updating panel {panelId} shooting order to {newOrder}");

            // Find the target and panel
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null) return;

            var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
            // Missing target or panel returns silently.
            if (panel == null) return;

            // Update the panel's shooting order
            panel.ShootingOrder = newOrder;

            // Call the API to update the panel
            var updatePayload = new UpdatePanelPropertiesDto
            {
                PanelId = panelId,
                IsEnabled = panel.IsEnabled,
                ShootingOrder = newOrder
            };
            // newOrder is not range-checked, so any int, including zero or negative, is stored
            // locally and sent. The panel's current IsEnabled goes with it.
            await PanelApiService.UpdatePanelPropertiesAsync(panelId, updatePayload);

            // Refresh the component and parent
            await RefreshData();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error updating panel shooting order for panel {panelId}");
            NotificationService.ShowToast(EToastType.Error, $"Failed to update panel shooting order: {ex.Message}");
        }
    }

    /// <summary>
    /// Handles moving a filter goal up in the order
    /// </summary>
    private async Task HandleMoveGoalUp(Guid targetId, string goalId)
    {
        // The id is parsed before the try; TryParse does not throw, so a bad id only logs a
        // warning.
        if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
        {
            Logger.LogWarning("Invalid goal ID for move up");
            return;
        }

        try
        {
            // Find the target and goal
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null) return;

            // The swap acts on this copy, so the target's own goal order stays the same until the
            // returned target replaces it.
            var goals = target.ImagingGoals.ToList();
            var goalIndex = goals.FindIndex(g => g.Id == goalGuid);
            // FindIndex gives -1 when the goal is missing and 0 when it is first; both end here.
            // For goals [A, B, C], moving C (index 2) swaps it with B to give [A, C, B], which is
            // sent with counts clamped to at least 1.
            if (goalIndex <= 0) return; // Already at top or not found

            // Swap with the goal above
            (goals[goalIndex], goals[goalIndex - 1]) = (goals[goalIndex - 1], goals[goalIndex]);

            // Create update DTO with reordered goals
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = target.Id,
                Name = target.Name,
                Description = target.Description,
                Priority = target.Priority,
                RepeatCount = target.RepeatCount,
                ObjectType = target.ObjectType,
                PA = target.PA,
                SchedulerTargetTemplateId = target.SchedulerTargetTemplateId,
                ImagingGoals = goals.Select(g => new Shared.Model.DTO.Scheduler.CreateImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                    CompletedExposures = g.CompletedExposures,
                    IsEnabled = g.IsEnabled
                }).ToList()
            };

            // Call the API to update the target
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

            // If the service returns null, nothing local changes, because only the copied list was
            // reordered.
            if (updatedTarget != null)
            {
                // Update the local detailed target
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    Targets[targetIndex] = updatedTarget;
                }

                // Refresh the component and parent
                await RefreshData();
            }
        }
        catch (Exception ex)
        {
            // As in the other handlers, failures end in a log entry and an error toast; the
            // previous order stays on screen.
            Logger.LogError(ex, $"Error moving goal up for goal {goalId}");
            NotificationService.ShowToast(EToastType.Error, $"Failed to move goal up: {ex.Message}");
        }
    }
}
