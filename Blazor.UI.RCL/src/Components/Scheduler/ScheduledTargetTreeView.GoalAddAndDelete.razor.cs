using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
{
    #region Goal Actions

    /// <summary>
    /// Moves a goal down in the sequence by swapping it with the next goal.
    /// 
    /// Process:
    /// 1. Validates the goal ID and locates the target containing it
    /// 2. Swaps the goal with the next goal in the list
    /// 3. Updates the scheduler target on the server
    /// 4. Refreshes the tree view to reflect the new goal ordering
    /// </summary>
    /// <param name="targetId">The GUID of the scheduler target containing the goal</param>
    /// <param name="goalId">The GUID of the goal to move down (as a string)</param>
    private async Task HandleMoveGoalDown(Guid targetId, string goalId)
    {
        // A missing or non-GUID goal ID only logs a warning. No toast is shown and the server is
        // not called.
        if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out Guid goalGuid))
        {
            Logger.LogWarning("Invalid goal ID for move down");
            return;
        }

        try
        {
            // Find the target
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                return;
            }

            // Find the goal in the target's imaging goals
            var enabledGoals = target.ImagingGoals.ToList();
            var currentIndex = enabledGoals.FindIndex(g => g.Id == goalGuid);

            // Stops when the goal is absent (index -1) or already last. With three goals, index 2
            // meets 2 >= 3 - 1 and nothing moves.
            if (currentIndex < 0 || currentIndex >= enabledGoals.Count - 1)
            {
                return;
            }

            // Swap the goals by updating their order
            var temp = enabledGoals[currentIndex];
            // Only list positions are swapped. No order field is set, so the order of ImagingGoals
            // in the update DTO is what carries the new sequence to the server.
            enabledGoals[currentIndex] = enabledGoals[currentIndex + 1];
            enabledGoals[currentIndex + 1] = temp;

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
                ImagingGoals = enabledGoals.Select(g => new CreateImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                    CompletedExposures = g.CompletedExposures,
                    IsEnabled = g.IsEnabled
                }).ToList()
            };

            // Update on server
            var updated = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

            // A null result leaves Targets and the tree as they were. No toast is shown in that
            // case either.
            if (updated != null)
            {
                // Update our local data
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    Targets[targetIndex] = updated;
                }

                // Refresh the tree
                await RefreshData();
            }
        }
        catch (Exception ex)
        {
            // The toast includes the exception message, unlike the delete paths, which show a
            // fixed text.
            Logger.LogError(ex, "Error moving goal down for goal {GoalId}", goalId);

            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to move goal down: {ex.Message}",
                "Error",
                5000);
        }
    }

    /// <summary>
    /// Deletes an imaging goal from a scheduler target.
    /// This method removes a goal from the scheduled target and updates the server.
    /// 
    /// Process:
    /// 1. Validates the goal ID and finds the target and goal details
    /// 2. Logs the deletion with goal description
    /// 3. Calls the API to update the target with the goal removed
    /// 4. Updates the UI to reflect the deletion
    /// </summary>
    /// <param name="targetId">The GUID of the scheduler target containing the goal</param>
    /// <param name="goalId">The GUID of the goal to delete (as a string)</param>
    private async Task DeleteGoal(Guid targetId, string goalId)
    {
        if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out Guid goalGuid))
        {
            Logger.LogWarning("Invalid goal ID for delete");
            return;
        }

        try
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                return;
            }

            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
            {
                return;
            }

            Logger.LogInformation($"Deleting imaging goal: {goal.FilterName} ({goal.ExposureTimeSeconds}s)");

            // Create update DTO with goal deleted
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = targetId,
                SchedulerTargetTemplateId = target.SchedulerTargetTemplateId,
                ImagingGoals = target.ImagingGoals
                    .Where(g => g.Id != goalGuid)
                    .Select(g => new CreateImagingGoalDto
                    {
                        Id = g.Id,
                        ExposureTemplateId = g.ExposureTemplateId,
                        GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                        CompletedExposures = g.CompletedExposures,
                        IsEnabled = g.IsEnabled
                    }).ToList()
            };

            // Update on server
            var updated = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

            if (updated != null)
            {
                // Update our local data
                var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                if (targetIndex >= 0)
                {
                    Targets[targetIndex] = updated;
                }

                // Rebuild tree in place.
                await BuildTreeData();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting goal {GoalId}", goalId);

            NotificationService.ShowToast(EToastType.Danger,
                "That imaging goal could not be deleted.",
                "Error",
                5000);
        }
    }

    /// <summary>
    /// Deletes a panel-specific imaging goal from a scheduler target panel.
    /// This removes the panel goal by updating the panel's custom goals.
    /// </summary>
    /// <param name="targetId">The GUID of the scheduler target containing the panel</param>
    /// <param name="panelId">The GUID of the panel containing the goal</param>
    /// <param name="goalId">The GUID of the panel goal to delete (as a string)</param>
    private async Task DeletePanelGoal(Guid targetId, Guid panelId, string goalId)
    {
        if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out Guid goalGuid))
        {
            Logger.LogWarning("Invalid goal ID for panel goal delete");
            return;
        }

        try
        {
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

            // Find the specific panel goal to delete
            var goalToDelete = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid);
            if (goalToDelete == null)
            {
                return;
            }

            // This logs with string interpolation, so FilterName and ExposureTimeSeconds go into
            // the message text instead of structured properties.
            Logger.LogInformation($"Deleting panel goal: {goalToDelete.FilterName} ({goalToDelete.ExposureTimeSeconds}s)");

            // Remove the goal and update the panel via API
            var updatedGoals = panel.ImagingGoals
                .Where(g => g.IsCustomGoal && g.Id != goalGuid)
                .ToList();

            // The list sent holds only custom goals minus the deleted one. Goals that are not
            // custom are never included, so this call carries just the panel's custom set.
            await PanelApiService.UpdatePanelCustomGoalsAsync(panelId, updatedGoals);

            // Reload the full target to hydrate panels with latest goals from DB
            var refreshed = await ScheduledTargetService.GetScheduledTargetByIdAsync(targetId);
            // The target is fetched again even though the panel update returns nothing here. A
            // null result keeps the old entry in Targets, and the tree is still rebuilt from it.
            if (refreshed != null)
            {
                var idx = Targets.FindIndex(t => t.Id == targetId);
                if (idx >= 0) Targets[idx] = refreshed;
            }

            // Rebuild tree in place.
            await BuildTreeData();

        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting panel goal {GoalId}", goalId);

            NotificationService.ShowToast(EToastType.Danger,
                "That imaging goal could not be deleted.",
                "Error",
                5000);
        }
    }

    /// <summary>
    /// Stores what is to be deleted in fields, because the dialog answers later through
    /// HandleGoalDeleteConfirm. It then builds the prompt and shows the dialog if it exists.
    /// </summary>
    private async Task ShowGoalDeleteConfirmation(TreeNodeData node)
    {
        _pendingDeleteTargetId = node.TargetId;
        // Target-level goals store Guid.Empty as the panel ID. Only the panel branch reads it.
        _pendingDeletePanelId = node.NodeType == TreeNodeType.PanelGoal ? node.PanelId : Guid.Empty;
        _pendingDeleteGoalId = node.GoalId;
        _pendingDeleteIsPanelGoal = node.NodeType == TreeNodeType.PanelGoal;

        // A blank filter falls back to a generic phrase, so the prompt never shows an empty name
        // like "'' 0s".
        var goalDescription = string.IsNullOrWhiteSpace(node.Filter)
            ? "this imaging goal"
            : $"{node.Filter} {node.ExposureTimeSeconds}s";

        _goalDeleteConfirmMessage = _pendingDeleteIsPanelGoal
            ? $"Delete panel imaging goal '{goalDescription}'? This cannot be undone."
            : $"Delete imaging goal '{goalDescription}'? This cannot be undone.";

        // If the dialog reference is not set, nothing is shown. The pending fields stay set until
        // the next confirm or clear.
        if (_goalDeleteConfirmDialog != null)
        {
            await _goalDeleteConfirmDialog.Show();
        }
    }

    /// <summary>
    /// Runs the deletion chosen in ShowGoalDeleteConfirmation. A cancel, a missing goal ID or an
    /// empty target ID only clears the pending state.
    /// </summary>
    private async Task HandleGoalDeleteConfirm(bool confirmed)
    {
        if (!confirmed
            || string.IsNullOrWhiteSpace(_pendingDeleteGoalId)
            || _pendingDeleteTargetId == Guid.Empty)
        {
            ClearPendingGoalDelete();
            return;
        }

        // The pending values are copied to locals before clearing, because ClearPendingGoalDelete
        // resets the fields. A repeated confirm then finds them empty and returns without deleting
        // twice.
        var targetId = _pendingDeleteTargetId;
        var panelId = _pendingDeletePanelId;
        var goalId = _pendingDeleteGoalId;
        var isPanelGoal = _pendingDeleteIsPanelGoal;

        ClearPendingGoalDelete();

        // The flag captured at confirmation decides the route. Panel goals are removed through the
        // panel API, and target goals through a full target update.
        if (isPanelGoal)
        {
            await DeletePanelGoal(targetId, panelId, goalId);
        }
        else
        {
            await DeleteGoal(targetId, goalId);
        }
    }

    /// <summary>
    /// Returns every pending-delete field to its empty state: Guid.Empty IDs, a null goal ID and
    /// the flag false.
    /// </summary>
    private void ClearPendingGoalDelete()
    {
        _goalDeleteConfirmMessage = string.Empty;
        _pendingDeleteTargetId = Guid.Empty;
        _pendingDeletePanelId = Guid.Empty;
        _pendingDeleteGoalId = null;
        _pendingDeleteIsPanelGoal = false;
    }

    /// <summary>
    /// Opens the Add Goal dialog for a scheduler target.
    /// 
    /// Process:
    /// 1. Loads available exposure templates for the target's equipment/observatory
    /// 2. Warns and stops if no exposure templates exist
    /// 3. Preselects the first exposure template and a default goal count
    /// 4. Opens the dialog for the user to confirm the new goal
    /// </summary>
    /// <param name="targetId">The GUID of the scheduler target to add goal to</param>
    private async Task AddGoal(Guid targetId)
    {
        try
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                return;
            }

            Logger.LogInformation($"Opening add goal dialog for target: {target.Name}");

            // Load exposure templates for this target's equipment/observatory. They are loaded
            // on every opening, so a target with another observatory or equipment is not offered
            // the templates of the target the dialog was last opened for.
            _exposureTemplates = await ExposureTemplateService.GetTemplatesAsync(target.ObservatoryId, target.EquipmentId);

            // Checked after loading so that the dialog never opens with nothing to select.
            // ConfirmAddGoal also needs a selected template ID.
            if (!_exposureTemplates.Any())
            {
                NotificationService.ShowToast(
                    EToastType.Warning,
                    "No exposure templates found. Please create templates first.",
                    "No Templates",
                    5000);
                return;
            }

            // Open dialog to select exposure template and parameters
            _addGoalTargetId = targetId;
            // A null panel ID tells ConfirmAddGoal to add the goal to the target rather than to a
            // panel.
            _addGoalPanelId = null;
            // The first template is preselected, which ensures _selectedExposureTemplateId has a
            // value because the list is known to be non-empty.
            _selectedExposureTemplateId = _exposureTemplates.FirstOrDefault()?.Id;
            // Each opening resets the count to 12. CloseAddGoalDialog does not reset it.
            _newGoalExposureCount = 12;
            _showAddGoalDialog = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error opening add goal dialog for target {targetId}");
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to open add goal dialog: {ex.Message}",
                "Error",
                5000);
        }
    }

    /// <summary>
    /// Clearing the target and template IDs makes a later ConfirmAddGoal return early until a
    /// dialog is opened again.
    /// </summary>
    private void CloseAddGoalDialog()
    {
        _showAddGoalDialog = false;
        _addGoalTargetId = null;
        _addGoalPanelId = null;
        _selectedExposureTemplateId = null;
    }

    /// <summary>
    /// Adds the goal chosen in the dialog, either to the panel in _addGoalPanelId or to the target.
    /// Without a target ID or a template ID it does nothing and the dialog stays open.
    /// </summary>
    private async Task ConfirmAddGoal()
    {
        if (!_addGoalTargetId.HasValue || !_selectedExposureTemplateId.HasValue)
        {
            return;
        }

        try
        {
            // The target is checked first, so a target removed since the dialog opened ends the
            // call with the dialog still open.
            var targetId = _addGoalTargetId.Value;
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                return;
            }

            // Check if this is for a panel or the target
            if (_addGoalPanelId.HasValue)
            {
                // Adding a panel-specific goal
                await AddPanelGoalWithTemplate(targetId, _addGoalPanelId.Value, _selectedExposureTemplateId.Value, _newGoalExposureCount);
            }
            else
            {
                // Create new imaging goal with selected exposure template
                var newGoal = new CreateImagingGoalDto
                {
                    ExposureTemplateId = _selectedExposureTemplateId.Value,
                    GoalExposureCount = _newGoalExposureCount,
                    CompletedExposures = 0,
                    IsEnabled = true
                };

                // Update target with new goal
                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = targetId,
                    SchedulerTargetTemplateId = target.SchedulerTargetTemplateId,
                    ImagingGoals = (target.ImagingGoals ?? new List<ImagingGoalDto>())
                        .Select(g => new CreateImagingGoalDto
                        {
                            Id = g.Id,
                            ExposureTemplateId = g.ExposureTemplateId,
                            GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                            CompletedExposures = g.CompletedExposures,
                            IsEnabled = g.IsEnabled
                        }).Concat(new[] { newGoal })
                        .ToList()
                };

                // Update on server
                var updated = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

                if (updated != null)
                {
                    // Update our local data
                    var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                    if (targetIndex >= 0)
                    {
                        Targets[targetIndex] = updated;
                    }
                }

                // This toast is shown after the update call whether or not it returned a target.
                NotificationService.ShowToast(
                    EToastType.Success,
                    $"Imaging goal added",
                    "Success",
                    5000);
            }

            // Both the panel and target branches reach this point. The dialog closes and the tree
            // is rebuilt only when no exception was thrown. On an exception the dialog stays open
            // with its selections.
            CloseAddGoalDialog();
            await BuildTreeData();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error adding goal");

            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to add goal: {ex.Message}",
                "Error",
                5000);
        }
    }

    /// <summary>
    /// Adds a new panel-specific imaging goal using the provided exposure template and goal count.
    /// This method is called from the Add Goal dialog after exposure template and count have been selected.
    /// </summary>
    /// <param name="targetId">The GUID of the scheduler target containing the panel</param>
    /// <param name="panelId">The GUID of the panel to add the goal to</param>
    /// <param name="exposureTemplateId">The GUID of the selected exposure template</param>
    /// <param name="goalExposureCount">The number of exposures user wants from the dialog</param>
    private async Task AddPanelGoalWithTemplate(Guid targetId, Guid panelId, Guid exposureTemplateId, int goalExposureCount)
    {
        // There is no try block here. Exceptions from the panel API or the reload go to the catch
        // in ConfirmAddGoal.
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

        // Get the selected exposure template
        var selectedTemplate = _exposureTemplates.FirstOrDefault(t => t.Id == exposureTemplateId);
        // The template is looked up in the cached list and attached to the new goal. An ID missing
        // from the cache makes the call return silently.
        if (selectedTemplate == null)
        {
            return;
        }

        // Create new panel imaging goal
        var newPanelGoal = new PanelImagingGoalDto
        {
            Id = Guid.NewGuid(),
            ExposureTemplateId = exposureTemplateId,
            ExposureTemplate = selectedTemplate,
            GoalExposureCount = goalExposureCount,
            CompletedExposures = 0,
            IsEnabled = true,
            IsCustomGoal = true
        };

        // Add to existing goals
        var updatedGoals = (panel.ImagingGoals ?? new List<PanelImagingGoalDto>())
            .Where(g => g.IsCustomGoal).ToList();
        // The new goal goes last, after the panel's existing custom goals. Goals that are not
        // custom are left out of the list sent.
        updatedGoals.Add(newPanelGoal);

        // Update panel via API
        await PanelApiService.UpdatePanelCustomGoalsAsync(panelId, updatedGoals);

        // Reload the full target to hydrate panels with latest goals from DB
        var refreshedTarget = await ScheduledTargetService.GetScheduledTargetByIdAsync(targetId);
        // A null reload keeps the old target entry. The success toast is still shown afterwards.
        if (refreshedTarget != null)
        {
            var targetIndex = Targets.FindIndex(t => t.Id == targetId);
            if (targetIndex >= 0)
            {
                Targets[targetIndex] = refreshedTarget;
            }
        }

        NotificationService.ShowToast(
            EToastType.Success,
            $"Panel goal added",
            "Success",
            5000);
    }

    /// <summary>
    /// Adds a new panel-specific imaging goal to an existing panel.
    /// This method opens the Add Goal dialog for adding a goal to a specific panel.
    /// </summary>
    /// <param name="targetId">The GUID of the scheduler target containing the panel</param>
    /// <param name="panelId">The GUID of the panel to add the goal to</param>
    private async Task AddPanelGoal(Guid targetId, Guid panelId)
    {
        try
        {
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

            // Same flow as AddGoal, except that a panel ID is set, which sends ConfirmAddGoal down
            // the panel branch.
            Logger.LogInformation($"Opening add goal dialog for Panel {panel.PanelNumber}");

            // Load exposure templates for this target's equipment/observatory, on every opening
            _exposureTemplates = await ExposureTemplateService.GetTemplatesAsync(target.ObservatoryId, target.EquipmentId);

            if (!_exposureTemplates.Any())
            {
                NotificationService.ShowToast(
                    EToastType.Warning,
                    "No exposure templates found. Please create templates first.",
                    "No Templates",
                    5000);
                return;
            }

            // Open dialog to select exposure template and parameters
            _addGoalTargetId = targetId;
            // A panel ID that is set routes ConfirmAddGoal to AddPanelGoalWithTemplate with the
            // same template and count.
            _addGoalPanelId = panelId;
            _selectedExposureTemplateId = _exposureTemplates.FirstOrDefault()?.Id;
            _newGoalExposureCount = 12;
            _showAddGoalDialog = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error opening add goal dialog for panel {panelId}");
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to open add goal dialog: {ex.Message}",
                "Error",
                5000);
        }
    }

    #endregion
}
