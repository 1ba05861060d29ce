using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Grids;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Initialization methods for ScheduledTargetTreeView component in Blazor.UI.RCL.
/// Handles async setup, settings loading, and data initialization.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Async Operations

    /// <summary>
    /// Handles async disposal of the component, releasing resources and unsubscribing from events.
    /// </summary>
    /// <returns>Task representing the asynchronous disposal operation.</returns>
    public async ValueTask DisposeAsync()
    {
        // Save tree state before disposing
        await SaveTreeState();

        // Unsubscribe from events to prevent memory leaks
        ViewModel.OnViewFilterChanged -= OnViewFilterChanged;
        // Each handler subscribed elsewhere must be removed here, or the view model keeps this
        // component alive.
        ViewModel.OnPanelProcessed -= OnPanelProcessed;
        // Unsubscribing happens after the tree state save has been awaited.
        ViewModel.OnDemoModeChanged -= OnDemoModeChanged;
    }

    #endregion
}
