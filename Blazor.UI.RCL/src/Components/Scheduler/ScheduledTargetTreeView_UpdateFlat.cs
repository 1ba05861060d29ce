using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Update filter exposure time methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Filter Update Methods

    /// <summary>
    /// Handles exposure time save for filter goals.
    /// </summary>
    private async Task HandleExposureTimeSave(Guid targetId, Guid goalId, string goalIdString, int newExposureTime)
    {
        // Invalid ids return silently, with no toast.
        if (string.IsNullOrEmpty(goalIdString) || !Guid.TryParse(goalIdString, out var goalGuid))
            return;

        // No value is written on this path.
        try
        {
            // Exposure time editing is disabled for goals with templates
            // The exposure time is now managed via ExposureTemplate
            Logger.LogWarning("Exposure time editing is disabled - exposure time is managed via ExposureTemplate");
            // Every valid id gets this warning.
            NotificationService.ShowToast(EToastType.Warning,
                "Exposure time is now managed via Exposure Templates", "Cannot Edit");
        }
        catch (Exception ex)
        {
            // The raw id string is logged.
            Logger.LogError(ex, "Error updating exposure time for goal {GoalId}", goalIdString);
            // The exception message is shown to the user.
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to update exposure time: {ex.Message}", "Error");
        }
    }
    #endregion
}
