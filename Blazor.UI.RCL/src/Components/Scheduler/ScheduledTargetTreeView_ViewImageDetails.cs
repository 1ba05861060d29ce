using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.SplitButtons;
using System.Buffers;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// DSO image details methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region DSO Details Handler

    /// <summary>
    /// Handles DSO details button click.
    /// Only async part is here; details application lives in ViewModel decorator.
    /// </summary>
    /// <param name="args">Event arguments</param>
    /// <param name="targetId">Target GUID</param>
    /// <param name="dsoName">DSO catalog name (M31, NGC7000, etc.)</param>
    private async Task HandleViewDsoDetailsClick(ItemClickEventArgs args, Guid targetId, string dsoName)
    {
        // Clicks not made by the user are ignored.
        if (args.IsInteracted is false)
        {
            // Nothing is opened for such clicks.
            return;
        }

        // dsoName is not used; the details are found by target id.
        await ViewDsoDetails(targetId);
    }

    #endregion
    #region Image Details Handler
    #endregion
}
