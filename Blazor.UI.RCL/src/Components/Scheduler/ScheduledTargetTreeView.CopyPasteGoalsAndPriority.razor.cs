/*
 * Implements copy and paste of imaging goals within the scheduled target tree, and saving a
 * target's priority and repeat count. The three copy methods each replace the shared _copiedGoals
 * list, which acts as a single clipboard. The two paste methods read that clipboard and write
 * either a panel's custom goals or a whole target's goals back through the API services. Pasting
 * skips goals whose filter-and-exposure combination is already present, sends the merged goal
 * list, puts the server's copy of the target into Targets and rebuilds the tree. Every write path
 * catches exceptions, logs them and shows an error toast instead of rethrowing.
 */
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.SplitButtons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Calendars;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class ScheduledTargetTreeView: ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Copies one target-level goal onto the clipboard. goalId arrives as a string, so an empty
        /// or unparsable value is rejected with a warning before any lookup happens.
        /// </summary>
        private void CopyGoal(Guid targetId, string? goalId)
        {
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            {
                Logger.LogWarning("Invalid goal ID for copy");
                return;
            }

            var target = Targets.FirstOrDefault(t => t.Id == targetId);

            // An unknown target, or a goal id not found on that target, ends the call with no log
            // or toast, and the clipboard keeps its previous contents.
            if (target == null)
            {
                return;
            }
            
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            
            if (goal != null)
            {
                // The clipboard is replaced, not appended to, so copying one goal discards
                // anything copied earlier.
                _copiedGoals = new List<ImagingGoalDto> { goal };
                Logger.LogInformation($"Copied imaging goal: {goal.FilterName} ({goal.ExposureTimeSeconds}s)");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success,
                    $"Copied: {goal.FilterName} - {goal.ExposureTimeSeconds}s", "Goal Copied");
                // StateHasChanged asks Blazor to re-render the component now that the clipboard
                // state has changed.
                StateHasChanged();
            }
        }
        /// <summary>
        /// Copies every target-level goal of a target. A target with no goals is treated like a
        /// missing one: a warning is logged and the clipboard is left untouched.
        /// </summary>
        private void CopyAllGoals(Guid targetId)
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null || !target.ImagingGoals.Any())
            {
                Logger.LogWarning($"Target not found or has no goals: {targetId}");
                return;
            }

            // A new list is built from the goals, so adding or removing goals on the target later
            // does not change what is on the clipboard.
            _copiedGoals = new List<ImagingGoalDto>(target.ImagingGoals);
            Logger.LogInformation($"Copied {_copiedGoals.Count} imaging goals from target: {target.Name}");
            NotificationService.ShowToast(Shared.Model.Common.EToastType.Success,
                $"Copied {_copiedGoals.Count} goals from {target.Name}", "Goals Copied");
            StateHasChanged();
        }
        /// <summary>
        /// Copies only a panel's own custom goals and ignores those it inherits from its target.
        /// Each PanelImagingGoalDto is converted into an ImagingGoalDto that keeps Id, template and
        /// count but zeroes CompletedExposures and ScheduledTimeMinutes. Because of this
        /// conversion, either PastePanelGoals or PasteAllGoals can consume the clipboard.
        /// </summary>
        private void CopyPanelGoals(Guid targetId, Guid panelId)
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                Logger.LogWarning($"Target not found: {targetId}");
                return;
            }

            var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
            // A missing panel, a null goal list or a panel with only inherited goals gives the
            // user a warning toast and leaves the clipboard unchanged.
            if (panel == null || panel.ImagingGoals == null || !panel.ImagingGoals.Any(g => g.IsCustomGoal))
            {
                Logger.LogWarning($"Panel not found or has no custom goals: {panelId}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, 
                    "Panel has no custom goals to copy", "No Goals");
                return;
            }

            // Only copy custom goals (not inherited ones)
            _copiedGoals = panel.ImagingGoals
                .Where(g => g.IsCustomGoal)
                .Select(g => new ImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    ExposureTemplate = g.ExposureTemplate,
                    GoalExposureCount = g.GoalExposureCount,
                    CompletedExposures = 0, // Reset progress
                    ScheduledTimeMinutes = 0, // Recalculated
                    IsEnabled = g.IsEnabled
                })
                .ToList();

            Logger.LogInformation($"Copied {_copiedGoals.Count} custom goals from Panel {panel.PanelNumber}");
            NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, 
                $"Copied {_copiedGoals.Count} custom goals from Panel {panel.PanelNumber}", "Goals Copied");
            StateHasChanged();
        }

        /// <summary>
        /// Adds the clipboard goals to a panel as custom goals. When the clipboard is null or
        /// empty, or the target or panel cannot be found, the method only logs a warning and
        /// returns.
        /// </summary>
        private async Task PastePanelGoals(Guid targetId, Guid panelId)
        {
            if (_copiedGoals == null || !_copiedGoals.Any())
            {
                Logger.LogWarning("No goals copied to paste");
                return;
            }

            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                Logger.LogWarning($"Target not found: {targetId}");
                return;
            }

            var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
            if (panel == null)
            {
                Logger.LogWarning($"Panel not found: {panelId}");
                return;
            }

            try
            {
                Logger.LogInformation($"Pasting {_copiedGoals.Count} goals to Panel {panel.PanelNumber}");
                
                // Get existing panel's CUSTOM goals only (don't copy inherited goals down)
                var existingCustomGoals = panel.ImagingGoals?.Where(g => g.IsCustomGoal).ToList() ?? new List<PanelImagingGoalDto>();
                // Duplicates are detected with the key GetGoalCombinationKey builds from a goal's
                // filter identity and exposure time. The check runs only against the panel's
                // existing custom goals. Example: the panel has a custom L goal at 300 s and the
                // clipboard holds L 300 s and R 300 s, so only R 300 s is added.
                var existingKeys = existingCustomGoals.Select(g => GetGoalCombinationKey(GetGoalFilterIdentity(g), g.ExposureTimeSeconds)).ToHashSet();
                
                // Filter out goals that already exist
                var goalsToAdd = _copiedGoals
                    .Where(g => !existingKeys.Contains(GetGoalCombinationKey(GetGoalFilterIdentity(g), g.ExposureTimeSeconds)))
                    .ToList();
                
                // When every clipboard goal matches an existing combination, the user sees a
                // warning toast and no API call is made.
                if (!goalsToAdd.Any())
                {
                    Logger.LogWarning($"All {_copiedGoals.Count} goals already exist in Panel {panel.PanelNumber}");
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, 
                        $"All {_copiedGoals.Count} goal combinations already exist in Panel {panel.PanelNumber}", "No Goals Added");
                    return;
                }
                
                // Create panel goals from copied template goals
                var newPanelGoals = goalsToAdd
                    .Select(g => new PanelImagingGoalDto
                    {
                        Id = Guid.NewGuid(),
                        ExposureTemplateId = g.ExposureTemplateId,
                        ExposureTemplate = g.ExposureTemplate,
                        GoalExposureCount = g.GoalExposureCount,
                        CompletedExposures = 0,
                        ScheduledTimeMinutes = 0,
                        IsEnabled = g.IsEnabled,
                        IsCustomGoal = true  // Mark as custom
                    })
                    .ToList();
                
                // Merge with ONLY existing custom goals (don't add inherited goals as custom)
                var allPanelGoals = existingCustomGoals.Concat(newPanelGoals).ToList();
                
                // Update panel custom goals via API
                await PanelApiService.UpdatePanelCustomGoalsAsync(panelId, allPanelGoals);
                
                // Refresh the target from server to get recalculated times
                var refreshedTarget = await ScheduledTargetService.GetScheduledTargetByIdAsync(targetId);
                // The pasted goals were given fresh ids and IsCustomGoal set to true. The request
                // carries the full custom set, existing plus new, so the panel's current custom
                // goals are part of it. A null refresh result leaves the old target in Targets,
                // but the success toast and tree rebuild still follow.
                if (refreshedTarget != null)
                {
                    var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                    // FindIndex returns -1 if the target is no longer in Targets. In that case the
                    // refreshed copy is discarded.
                    if (targetIndex >= 0)
                    {
                        Targets[targetIndex] = refreshedTarget;
                    }
                }
                
                Logger.LogInformation($"Successfully pasted {goalsToAdd.Count} goals to Panel {panel.PanelNumber}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, 
                    $"Added {goalsToAdd.Count} custom goals to Panel {panel.PanelNumber}", "Goals Pasted");
                
                // The tree is rebuilt only after Targets has been updated, so it is built from the
                // refreshed target.
                await BuildTreeData();
            }
            catch (Exception ex)
            {
                // Failures in the update, the refresh or the rebuild all land here. The panel
                // update may already have been saved on the server when a later step throws.
                Logger.LogError(ex, "Error pasting goals to panel");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, 
                    $"Failed to paste goals: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Appends the clipboard goals to a target's own goal list and saves the whole target. It
        /// uses the same guards as the panel paste: an empty clipboard or an unknown target only
        /// logs a warning.
        /// </summary>
        private async Task PasteAllGoals(Guid targetId)
        {
            if (_copiedGoals == null || !_copiedGoals.Any())
            {
                Logger.LogWarning("No goals copied to paste");
                return;
            }

            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                Logger.LogWarning($"Target not found: {targetId}");
                return;
            }

            try
            {
                Logger.LogInformation($"Pasting {_copiedGoals.Count} goals to target {target.Name}");
                
                // Get existing goal combinations (Filter + Exposure)
                var existingCombinations = target.ImagingGoals
                    .Select(g => $"{g.Filter}_{g.ExposureTimeSeconds}")
                    .ToHashSet();
                
                // Filter out goals that already exist
                var goalsToAdd = _copiedGoals
                    .Where(g => !existingCombinations.Contains($"{g.Filter}_{g.ExposureTimeSeconds}"))
                    .ToList();
                
                // Duplicates here use a plain string key built from Filter and exposure time, such
                // as "L_300". This key is built separately from the one used for panel pastes and
                // is compared against all of the target's goals. If nothing remains after
                // filtering, a warning toast is shown and nothing is saved.
                if (!goalsToAdd.Any())
                {
                    Logger.LogWarning($"All {_copiedGoals.Count} goals already exist in target {target.Name}");
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, 
                        $"All {_copiedGoals.Count} goal filters already exist in {target.Name}", "No Goals Added");
                    return;
                }
                
                // Create new goals from copied goals
                var newGoals = goalsToAdd.Select(g => new CreateImagingGoalDto
                {
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = g.GoalExposureCount,
                    CompletedExposures = 0,
                    IsEnabled = g.IsEnabled
                }).ToList();
                
                // Update target with only NEW goals added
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
                        ExposureTemplateId = g.ExposureTemplateId,
                        GoalExposureCount = Math.Max(1, g.GoalExposureCount),
                        CompletedExposures = g.CompletedExposures,
                        IsEnabled = g.IsEnabled
                    }).Concat(newGoals).ToList()
                };

                // The update sends every existing goal with its Id and completed count, followed
                // by the new goals. Existing goals have GoalExposureCount raised to at least 1, so
                // a stored 0 is sent as 1. The new goals have no Id and zero completed exposures.
                var result = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
                // A null result ends the method with no toast and no log entry.
                if (result != null)
                {
                    Logger.LogInformation($"Successfully pasted {goalsToAdd.Count} goals to target {target.Name}");
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, 
                        $"Added {goalsToAdd.Count} goals to {target.Name}", "Goals Pasted");
                    var targetIndex = Targets.FindIndex(t => t.Id == targetId);
                    if (targetIndex >= 0)
                    {
                        // The target returned by the server replaces the local one before
                        // BuildTreeData runs, so the tree shows the saved goals.
                        Targets[targetIndex] = result;
                    }

                    await BuildTreeData();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error pasting goals");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, 
                    $"Failed to paste goals: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Saves a new priority for a target. An unknown target returns without any message.
        /// </summary>
        private async Task HandlePrioritySave(Guid targetId, int newPriority)
        {
            try
            {
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target == null)
                {
                    return;
                }

                Logger.LogInformation($"Updating priority for target {target.Name} from {target.Priority} to {newPriority}");

                // Create update DTO with new priority
                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = targetId,
                    Name = target.Name,
                    Description = target.Description,
                    Priority = newPriority,
                    RepeatCount = target.RepeatCount,
                    ObjectType = target.ObjectType,
                    PA = target.PA
                };

                // The DTO copies the target's scalar fields with the new priority. ImagingGoals
                // and SchedulerTargetTemplateId are not set, so they keep whatever defaults
                // UpdateScheduledTargetDto gives them.
                var result = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
                if (result != null)
                {
                    // The local priority changes only after the server returns a non-null result,
                    // and RefreshData then runs. A null result leaves the local value and the tree
                    // as they were, without a message.
                    target.Priority = newPriority;
                    // Refresh all data to recalculate time estimates
                    await RefreshData();
                    
                    Logger.LogInformation($"Successfully updated priority for target {target.Name}");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error updating priority for target {targetId}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error,
                    $"Failed to update target priority: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Saves a target's repeat count, which the log messages call the goal multiplier. As with
        /// priority, an unknown target returns silently, and the update DTO sets only the scalar
        /// fields.
        /// </summary>
        private async Task HandleRepeatCountSave(Guid targetId, int newRepeatCount)
        {
            try
            {
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target == null)
                {
                    return;
                }

                Logger.LogInformation($"Updating goal multiplier for target {target.Name} from {target.RepeatCount} to {newRepeatCount}");

                // Create update DTO with new goal multiplier
                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = targetId,
                    Name = target.Name,
                    Description = target.Description,
                    Priority = target.Priority,
                    RepeatCount = newRepeatCount,
                    ObjectType = target.ObjectType,
                    PA = target.PA
                };

                var result = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);
                if (result != null)
                {
                    // Instead of a full reload, the new value is written to the local target, its
                    // tree node and each Panel node in _treeData whose TargetId matches.
                    // StateHasChanged then re-renders the component. Nodes of other types in
                    // _treeData are not touched by the loop.
                    target.RepeatCount = newRepeatCount;

                    var targetNode = FindTargetNodeById(targetId);
                    if (targetNode != null)
                    {
                        targetNode.RepeatCount = newRepeatCount;
                    }

                    foreach (var panelNode in _treeData.Where(n => n.NodeType == TreeNodeType.Panel && n.TargetId == targetId))
                    {
                        panelNode.RepeatCount = newRepeatCount;
                    }

                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                // If the update call itself throws, no local value has been changed yet, because
                // every assignment happens only after a non-null result.
                Logger.LogError(ex, $"Error updating goal multiplier for target {targetId}");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error,
                    $"Failed to update goal multiplier: {ex.Message}", "Error");
            }
        }
    }
}
