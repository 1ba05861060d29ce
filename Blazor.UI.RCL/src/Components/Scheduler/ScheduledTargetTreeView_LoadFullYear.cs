using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Full-year imaging opportunity calculation methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Full-Year Calculation

    /// <summary>
    /// Handles the event for loading full-year imaging opportunity calculations for a specific target.
    /// Checks cache availability before initiating calculations.
    /// </summary>
    /// <param name="targetId">Unique identifier of the target to calculate imaging opportunities for.</param>
    /// <returns>Task representing the asynchronous operation.</returns>
    /// <remarks>
    /// Updates the UI to reflect calculation status and opens the ImagingOpportunities dialog upon completion.
    /// Notifies parent component that calculation has started via OnCalculating callback.
    /// </remarks>
    private async Task HandleLoadFullYear(Guid targetId)
    {
        // Every failure, including a failed cache check, is turned into an error toast.
        try
        {
            // An unknown target does nothing and shows no message.
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            // The rest of the method runs only for a target present locally.
            if (target != null)
            {
                // Check if cache is already available
                var hasCache = await ViewModel.HasFullYearCacheAsync(targetId);

                // hasCache is compared with true so that any value other than true takes the
                // calculation path.
                if (hasCache == true)
                {
                    // Cache already exists, load and open dialog directly
                    Logger.LogDebug("Cache already available for target {TargetName}, opening dialog", target.Name);
                    // The cached path skips OnCalculating, so no spinner is shown.
                    NotificationService.ShowToast(EToastType.Success,
                        $"Using cached data for {target.Name}");
                    // The dialog is opened synchronously here.
                    ViewImagingOpportunities(targetId);
                }
                else
                {
                    // No cache, trigger calculation and notify parent
                    Logger.LogInformation("No cache for target {TargetName}, starting full-year calculation", target.Name);
                    // The toast is shown before the parent is notified.
                    NotificationService.ShowToast(EToastType.Info,
                        $"Calculating full year imaging opportunities for {target.Name}... This may take a while.");

                    // Notify parent that calculation started (shows spinner, disables UI)
                    if (OnCalculating.HasDelegate)
                        await OnCalculating.InvokeAsync();

                    // forceReload is false, so data already stored is not recalculated.
                    await ViewModel.LoadAndSaveFullYearImagingWindowsAsync(target, forceReload: false);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with the target id.
            Logger.LogError(ex, "Error loading full-year imaging opportunities for target {TargetId}", targetId);
            // The exception message is shown to the user.
            NotificationService.ShowToast(EToastType.Danger,
                $"Failed to load full-year imaging opportunities: {ex.Message}", "Error");
        }
    }

    #endregion
}
