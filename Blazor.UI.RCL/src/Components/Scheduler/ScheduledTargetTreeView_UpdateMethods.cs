using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Database update methods for ScheduledTargetTreeView component in Blazor.UI.RCL.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Filter Update Methods

    /// <summary>
    /// Computes a deterministic GUID from a goal's filter identity (filterName + pinpointPanelId).
    /// Used to match goals across ExposureTemplate STI_ trees which regenerate TreeKeys on each load.
    /// </summary>
    private static Guid GetGoalFilterIdentity(ImagingGoalDto goal)
    {
        // The same name and panel id always give the same Guid; a null panel id gives an empty
        // segment.
        var identity = $"Goal|{goal.FilterName}|{goal.PinpointPanelId}";
        // MD5 produces 16 bytes, exactly what a Guid needs.
        var bytes = MD5.HashData(Encoding.UTF8.GetBytes(identity));
        // The bytes are used as they are, with no version bits set.
        return new Guid(bytes);
    }

    /// <summary>
    /// Computes a deterministic GUID from a panel goal's filter identity (filterName + pinpointPanelId).
    /// </summary>
    private static Guid GetGoalFilterIdentity(PanelImagingGoalDto goal)
    {
        // Uses the same format as the imaging goal overload, so results can be compared across
        // goal types.
        var identity = $"Goal|{goal.FilterName}|{goal.PinpointPanelId}";
        // Each call hashes the same UTF-8 bytes.
        var bytes = MD5.HashData(Encoding.UTF8.GetBytes(identity));
        // The 16 hash bytes become the Guid.
        return new Guid(bytes);
    }

    /// <summary>
    /// Computes a deterministic GUID for a filter name without a panel id,
    /// comparable with the result of GetGoalFilterIdentity.
    /// </summary>
    public static Guid NormalizeFilterIdentity(string goalIdString)
    {
        // The panel segment is always empty, giving for example "Goal|Red|".
        var identity = $"Goal|{goalIdString}|{""}";
        // Uses the same hashing as GetGoalFilterIdentity.
        var bytes = MD5.HashData(Encoding.UTF8.GetBytes(identity));
        // The 16 hash bytes become the Guid.
        return new Guid(bytes);
    }

    #endregion

    #region Update Methods

    /// <summary>
    /// Handles exposure time dropdown value changes for filter goals.
    /// Panel goals are delegated to the panel goal handler.
    /// </summary>
    private async Task HandleImagingGoalExposureTimeChanged(Guid targetId, Guid panelId, string goalId, int newExposureTime)
    {
        // Invalid ids return before any routing.
        if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            return;

        try
        {
            // A non-empty panelId sends the change to the panel handler.
            if (panelId != Guid.Empty)
            {
                // The panel handler does its own lookup and duplicate check.
                await HandlePanelGoalExposureTimeSave(targetId, panelId, goalId, newExposureTime);
                return;
            }

            // Only target-level goals are handled from here on.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // A missing goal returns silently.
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
                return;

            // Check for duplicate: filter + exposure combination
            // Only check imaging goals - panel goals can have same filter+exposure as target goals
            // Creating target goal duplicates at target level
            if (target.ImagingGoals.Any(g => g.Id != goalGuid &&
                                      GetGoalFilterIdentity(g) == GetGoalFilterIdentity(goal) &&
                                      g.ExposureTimeSeconds == newExposureTime))
            {
                // A duplicate stops the handler before the template warning.
                NotificationService.ShowToast(EToastType.Warning,
                    $"Target already has a goal for {goal.FilterName} with {newExposureTime}s exposure time", "Duplicate Goal");
                // No value is written.
                return;
            }

            // Exposure time editing is disabled for goals with templates
            Logger.LogWarning("Exposure time editing is disabled - exposure time is managed via ExposureTemplate");
            // This warning is reached only when there is no duplicate.
            NotificationService.ShowToast(EToastType.Warning,
                "Exposure time is now managed via Exposure Templates", "Cannot Edit");
        }
        catch (Exception ex)
        {
            // The string id is logged.
            Logger.LogError(ex, "Error updating exposure time for goal {GoalId}", goalId);
            // The exception message is shown to the user.
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update exposure time: {ex.Message}", "Error");
        }
    }

    /// <summary>
    /// Handles filter dropdown value changes for imaging goals.
    /// Panel goals are delegated to the panel goal handler.
    /// </summary>
    private async Task HandleImagingGoalFilterChange(Guid targetId, Guid panelId, string goalId, ECameraFilter newFilter)
    {
        // Invalid ids return silently.
        if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            return;

        try
        {
            // A non-empty panelId sends the change to the panel handler.
            if (panelId != Guid.Empty)
            {
                // The panel handler shows its own toasts.
                await HandlePanelGoalFilterChange(targetId, panelId, goalId, newFilter);
                return;
            }

            // This is logged only for target-level goals.
            Logger.LogDebug("HandleImagingGoalFilterChange called: goalId={GoalId}, newFilter={Filter}", goalGuid, newFilter);

            // A missing target returns silently.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
                return;

            // A missing goal returns silently.
            var goal = target.ImagingGoals.FirstOrDefault(g => g.Id == goalGuid);
            if (goal == null)
                return;

            // Check for duplicate: filter + exposure combination
            // Only check imaging goals - panel goals can have same filter+exposure as target goals
            // Creating target goal duplicates at target level
            if (target.ImagingGoals.Any(g => g.Id != goalGuid &&
                                      GetGoalFilterIdentity(g) == NormalizeFilterIdentity(newFilter.ToString()) &&
                                      g.ExposureTimeSeconds == goal.ExposureTimeSeconds))
            {
                // A duplicate stops the handler before the template warning.
                NotificationService.ShowToast(EToastType.Warning,
                    $"Target already has a goal for {newFilter} with {goal.ExposureTimeSeconds}s exposure time", "Duplicate Goal");
                // The filter is not changed.
                return;
            }

            // Filter editing is disabled for goals with templates
            // The filter is now determined by the ExposureTemplate and set server-side
            Logger.LogWarning("Filter editing is disabled - filter is managed via ExposureTemplate");
            // This warning is reached only when there is no duplicate.
            NotificationService.ShowToast(EToastType.Warning,
                "Filter is now managed via Exposure Templates", "Cannot Edit");
        }
        catch (Exception ex)
        {
            // goalGuid is assigned because parsing happened before the try block.
            Logger.LogError(ex, "Error updating filter for goal {GoalId}", goalGuid);
            // The exception message is shown to the user.
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update filter: {ex.Message}", "Error");
        }
    }
    #endregion
}
