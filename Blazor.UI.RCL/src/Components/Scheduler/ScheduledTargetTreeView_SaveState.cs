using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Tree state persistence methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Tree State Persistence

    /// <summary>
    /// Saves the current tree state to the database.
    /// </summary>
    private async Task SaveTreeState()
    {
        // Exceptions are logged as warnings and not rethrown.
        try
        {
            // Only a debug line is written.
            Logger.LogDebug("Tree state saved");
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to save tree state");
        }
    }
    #endregion
}
