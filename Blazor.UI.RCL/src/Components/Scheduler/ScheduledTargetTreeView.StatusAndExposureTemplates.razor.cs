/*
 * Handles inline edits from the scheduled-target tree: target status, the exposure template of a
 * goal, and completed exposure counts. Each handler finds the target in Targets by id and builds
 * an update from that cached target's current fields. It sends the update through the
 * scheduled-target or panel API, puts the returned or re-fetched target into Targets, then
 * rebuilds or refreshes the tree. Exposure templates are cached per equipment id in
 * _templatesByEquipmentId, which LoadTemplatesForEquipmentAsync fills. Template changes look
 * templates up only in that cache, so a change does nothing until templates for the target's
 * equipment have been loaded. Failures in the status, template and exposure handlers are caught,
 * logged and reported in an error toast.
 */
using Blazor.Model;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Model.Common;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.DropDowns;
using System.Linq;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
{
    // Handle status changes from ComboBox
    private async Task HandleStatusChanged(Guid targetId, ScheduledTargetStatus newStatus)
    {
        try
        {
            // The target is looked up in the cached Targets list, not fetched, so the update is
            // built from the values the tree currently shows.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            // An unknown id, or picking the status the target already has, sends no request.
            if (target == null || target.Status == newStatus)
                return;

            Logger.LogInformation("Updating status for target {TargetName} from {OldStatus} to {NewStatus}", 
                target.Name, target.Status, newStatus);

            // Send the status change together with the target's current details
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = targetId,
                Name = target.Name,
                Description = target.Description,
                Priority = target.Priority,
                Status = newStatus,
                ObjectType = target.ObjectType,
                PA = target.PA
            };

            // Only the status changes here; every other field in the DTO is copied from the cached
            // target.
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            
            // A null result leaves the cache and the tree untouched and shows no message.
            if (updatedTarget != null)
            {
                // Replace the cached target with the updated one
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    // The whole entry is replaced, so the list holds the server's version of every
                    // field, not just the status.
                    Targets[targetIndex] = updatedTarget;
                }
                else
                {
                    // fallback: update status on existing object
                    target.Status = updatedTarget.Status;
                }

                // Update tree node status
                var treeNode = FindTargetNodeById(targetId);
                // The visible node is patched directly so the tree shows the new status even
                // before the refresh below finishes.
                if (treeNode != null)
                {
                    treeNode.Status = updatedTarget.Status;
                }
                
                // Notify parent component that data has changed
                if (OnRefresh.HasDelegate)
                {
                    // When the parent handles refresh, this component does not reload its own
                    // data, which avoids loading twice.
                    await OnRefresh.InvokeAsync();
                }
                else
                {
                    // Fallback: refresh if no parent handler
                    await RefreshData();
                }
                
                // Logs the status the server returned, which is what the tree now shows.
                Logger.LogInformation("Successfully updated status for target {TargetName} to {NewStatus}", target.Name, updatedTarget.Status);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating status for target {TargetId}", targetId);
            // The toast includes the exception message so the user sees why the update failed.
            NotificationService.ShowToast(EToastType.Error, $"Failed to update target status: {ex.Message}", "Error", 5000);
        }
    }

    // Helper: find templates for a target by its EquipmentId
    private List<ExposureTemplateDto> GetTemplatesForTarget(Guid targetId)
    {
        // Templates are keyed by the target's equipment, so targets on the same equipment share
        // one cached list.
        var target = Targets.FirstOrDefault(t => t.Id == targetId);
        // A missing target or an unset equipment id (null or Guid.Empty) yields an empty list
        // rather than null, so callers can query it without a null check.
        if (target?.EquipmentId == null || target.EquipmentId == Guid.Empty)
            return new List<ExposureTemplateDto>();
        
        // Only templates already loaded by LoadTemplatesForEquipmentAsync are found; nothing is
        // fetched here.
        if (_templatesByEquipmentId.TryGetValue(target.EquipmentId, out var templates))
            return templates;
        
        // Equipment whose templates are not yet cached also gives an empty list.
        return new List<ExposureTemplateDto>();
    }

    // Ensure templates are loaded for the target's equipment
    private async Task LoadTemplatesForEquipmentAsync(Guid equipmentId)
    {
        // Each equipment id is fetched at most once per cache lifetime.
        if (_templatesByEquipmentId.ContainsKey(equipmentId))
            return;
        
        try
        {
            // Gets the templates for this equipment only.
            var templates = await ExposureTemplateService.GetTemplatesAsync(equipmentId: equipmentId);
            // A null result is not cached, so a later call for the same equipment tries again.
            if (templates != null)
            {
                _templatesByEquipmentId[equipmentId] = templates;
                // Re-renders so template dropdowns that were empty can show the newly loaded
                // options.
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            // A failed load is only logged and nothing is cached, so the next call retries.
            Logger.LogError(ex, "Error loading exposure templates for equipment {EquipmentId}", equipmentId);
        }
    }

    /// <summary>
    /// Panel goals are told apart from target-level goals by panelId: Guid.Empty means the goal
    /// belongs to the target itself.
    /// </summary>
    private async Task HandleExposureTemplateChange(Guid targetId, Guid panelId, string goalId, Guid newTemplateId)
    {
        try
        {
            // goalId comes in as text; a missing or non-Guid value is ignored.
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
                return;

            // Block no-op updates - but allow empty panelId for target-level goals
            if (newTemplateId == Guid.Empty)
                return;

            // A target that is no longer in Targets is ignored.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // Get templates from cached dictionary (loaded from target's equipmentId)
            var templates = GetTemplatesForTarget(targetId);
            // The new template must be one of the cached templates for the target's equipment; if
            // the cache is empty, the change is silently dropped.
            var newTemplate = templates.FirstOrDefault(t => t.Id == newTemplateId);
            if (newTemplate == null)
                return;

            // If this is a panel goal, call panel API; otherwise call target API
            if (panelId != Guid.Empty)
            {
                // Panel goals are saved through the panel API, which looks up the target and
                // template again itself.
                await HandlePanelGoalTemplateChange(targetId, panelId, goalGuid, newTemplateId);
            }
            else
            {
                // Handle target-level goal update
                var goalToUpdate = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
                // A goal id that does not belong to this target is ignored.
                if (goalToUpdate == null)
                    return;

                // Check for duplicates: another goal with the new template id
                bool duplicateExists = target.ImagingGoals.Any(g => g.Id != goalGuid && g.ExposureTemplateId == newTemplateId);
                // The goal being edited is left out of the check, so picking the template it
                // already uses does not count as a duplicate.
                if (duplicateExists)
                {
                    NotificationService.ShowToast(EToastType.Warning, $"Target already has a goal for {newTemplate.DisplayName}", "Duplicate Goal", 5000);
                    return;
                }

                // Build the update with the goal's new template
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
                    ImagingGoals = target.ImagingGoals.Select(g => new CreateImagingGoalDto
                    {
                        Id = g.Id,
                        ExposureTemplateId = g.Id == goalGuid ? newTemplateId : g.ExposureTemplateId,
                        GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                        CompletedExposures = g.CompletedExposures,
                        IsEnabled = g.IsEnabled
                    }).ToList()
                };

                // Every goal is sent, not just the changed one. GoalExposureCount is clamped to at
                // least 1, so a goal stored with 0 is sent as 1. Only the matching goal gets
                // newTemplateId.
                var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
                if (updatedTarget != null)
                {
                    var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                    if (targetIndex >= 0)
                    {
                        // If the target left Targets during the call, the result is not added
                        // back.
                        Targets[targetIndex] = updatedTarget;
                    }
                    // The tree is rebuilt from Targets, so the goal node shows the new template's
                    // name.
                    await BuildTreeData();
                    Logger.LogInformation("Successfully updated goal to use template {TemplateName}", newTemplate.DisplayName);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating template for goal {GoalId}", goalId);
            // Errors from either branch reach here unless the panel handler has already caught
            // them.
            NotificationService.ShowToast(EToastType.Error, $"Failed to update template: {ex.Message}", "Error", 5000);
        }
    }

    // Handle panel goal template change via panel API
    private async Task HandlePanelGoalTemplateChange(Guid targetId, Guid panelId, Guid goalId, Guid newTemplateId)
    {
        try
        {
            // A missing target, a target with no panels, or an unknown panel id all end in the
            // same silent return.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            var panel = target?.Panels?.FirstOrDefault(p => p.Id == panelId);
            if (panel == null)
                return;

            // Get templates from cached dictionary
            var templates = GetTemplatesForTarget(targetId);
            // Uses the same equipment template cache as the target-level path.
            var newTemplate = templates.FirstOrDefault(t => t.Id == newTemplateId);
            // The template is needed both for the duplicate message and to copy onto the updated
            // goal.
            if (newTemplate == null)
                return;

            // Current custom goals of the panel
            var currentGoals = panel.ImagingGoals?.Where(g => g.IsCustomGoal).ToList() ?? new List<PanelImagingGoalDto>();
            
            // Verify the goal exists
            var goalToUpdate = currentGoals.FirstOrDefault(g => g.Id == goalId);
            // Only custom goals are editable here, so an id that matches a panel's base goal is
            // ignored.
            if (goalToUpdate == null)
                return;

            // Check for duplicates: another goal with the new template id
            bool duplicateExists = currentGoals.Any(g => g.Id != goalId && g.ExposureTemplateId == newTemplateId);
            // As for target goals, only other custom goals on this panel count as duplicates.
            if (duplicateExists)
            {
                NotificationService.ShowToast(EToastType.Warning, $"Panel already has a custom goal for {newTemplate.DisplayName}", "Duplicate Goal", 5000);
                // Nothing is sent when a duplicate exists.
                return;
            }

            // Update the goal's template
            var updated = currentGoals.Select(g => new PanelImagingGoalDto
            {
                Id = g.Id,
                ExposureTemplateId = g.Id == goalId ? newTemplateId : g.ExposureTemplateId,
                ExposureTemplate = g.Id == goalId ? newTemplate : g.ExposureTemplate,
                GoalExposureCount = g.GoalExposureCount,
                CompletedExposures = g.CompletedExposures,
                ScheduledTimeMinutes = g.ScheduledTimeMinutes,
                IsEnabled = g.IsEnabled,
                IsCustomGoal = true
            }).ToList();

            // Send to backend
            await PanelApiService.UpdatePanelCustomGoalsAsync(panelId, updated);

            // Refresh target from backend
            var updatedTarget = await ScheduledTargetService.GetScheduledTargetByIdAsync(targetId);
            // The panel call's result is not used, so the target is fetched again to get the saved
            // goals.
            if (updatedTarget != null)
            {
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    // The stored entry is replaced only if the target is still in the list.
                    Targets[targetIndex] = updatedTarget;
                }
            }
            // The tree is rebuilt even when the re-fetch returned null, in which case it shows the
            // cached target as it was.
            await BuildTreeData();
            Logger.LogInformation("Successfully updated panel goal to use template {TemplateName}", newTemplate.DisplayName);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating panel goal template");
            // Shows the same error toast as the target-level path.
            NotificationService.ShowToast(EToastType.Error, $"Failed to update template: {ex.Message}", "Error", 5000);
        }
    }

    // Handle filter save from dropdown (LEGACY - FILTERS DISABLED, now managed via ExposureTemplate)

    private async Task HandleFilterSave(Guid targetId, Guid panelId, string goalId, ECameraFilter newFilter)
    {
        // LEGACY: Filter editing is disabled - filters are now managed via ExposureTemplate
        // Use the exposure templates dropdown instead
        Logger.LogWarning("Filter editing is disabled - filter is managed via ExposureTemplate");
        // Filter edits are not saved; the user is sent to the template dropdown instead.
        NotificationService.ShowToast(EToastType.Warning, $"Filter is now managed via Exposure Templates. Use the template dropdown to change.", "Cannot Edit", 5000);
        // The awaited completed task keeps the method async with nothing else to await.
        await Task.CompletedTask;
    }
    
    // Handle completed exposures save
    private async Task HandleCompletedExposuresSave(Guid targetId, string goalId, int newCompletedExposures)
    {
        try
        {
            // A missing target or an unparsable goal id ends the save without a message.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null || string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
                return;

            // Check if this is a panel goal
            foreach (var panel in target.Panels ?? Enumerable.Empty<ScheduledTargetPanelDto>())
            {
                // Panel goals are searched first, and the first panel holding the goal id wins.
                var panelGoal = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid);
                // Panel goals found here may be base or custom goals, unlike the template handler,
                // which only edits custom goals.
                if (panelGoal != null)
                {
                    Logger.LogInformation("Updating panel base goal completed exposures for {Filter} from {OldExposures} to {NewExposures}", 
                        panelGoal.Filter, panelGoal.CompletedExposures, newCompletedExposures);

                    // Update the panel base goal in memory first
                    panelGoal.CompletedExposures = newCompletedExposures;
                    
                    // Single API call to update panel goals
                    await PanelApiService.UpdatePanelGoalsAsync(panel.Id, panel.ImagingGoals.ToList());

                    // Refresh only this target
                    var refreshedTarget = await ScheduledTargetService.GetScheduledTargetByIdAsync(targetId);
                    // The target is re-fetched because the panel call returns nothing this method
                    // uses.
                    if (refreshedTarget != null)
                    {
                        var index = Targets.FindIndex(t => t.Id == targetId);
                        if (index >= 0)
                        {
                            // The fresh target replaces the cached one before the broader refresh
                            // runs.
                            Targets[index] = refreshedTarget;
                        }
                        // Runs only when the re-fetch returned a target; otherwise the in-memory
                        // change set earlier stays as it is.
                        await RefreshData();
                    }
                    // Returning here skips the target-level search for an id already handled as a
                    // panel goal.
                    return;
                }
            }

            // Not a panel goal, must be a target-level goal
            Logger.LogInformation("Searching for target-level goal ID: {GoalId} in target {TargetName}", goalGuid, target.Name);
            // Reached only when no panel holds the goal id.
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
            {
                Logger.LogWarning("Goal {GoalId} not found in target {TargetId}", goalGuid, targetId);
                // Lists every goal's filter and id to help explain why the lookup failed.
                Logger.LogWarning("Target {TargetName} has {GoalCount} imaging goals: {Goals}", 
                    target.Name, target.ImagingGoals.Count, 
                    string.Join(", ", target.ImagingGoals.Select(g => $"{g.Filter} (ID: {g.Id})")));
                return;
            }

            // Logs the old and new counts before the update is sent.
            Logger.LogInformation("Updating completed exposures for {Filter} from {OldExposures} to {NewExposures}", 
                goal.FilterName, goal.CompletedExposures, newCompletedExposures);

            // Update the target imaging goal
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
                // Just update the specific goal with new completed exposures
                ImagingGoals = target.ImagingGoals.Select(g => new CreateImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                    CompletedExposures = g.Id == goalGuid ? newCompletedExposures : g.CompletedExposures,
                    IsEnabled = g.IsEnabled
                }).ToList()
            };

            // Sends the whole goal list. For example, goals A (count 0, completed 3) and B, saving
            // 5 for A, sends A with GoalExposureCount 1 and CompletedExposures 5, and B with its
            // own values.
            var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
            if (updatedTarget != null)
            {
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    // The returned target replaces the cached one before RefreshData reloads the
                    // view.
                    Targets[targetIndex] = updatedTarget;
                }
                await RefreshData();
                // Logs the goal's filter name from the cached goal that was edited.
                Logger.LogInformation("Successfully updated completed exposures for {Filter}", goal.FilterName);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating completed exposures for goal {GoalId}", goalId);
            // Shows the error toast with the exception message, as the other handlers do.
            NotificationService.ShowToast(EToastType.Error, $"Failed to update completed exposures: {ex.Message}", "Error", 5000);
        }
    }
}
