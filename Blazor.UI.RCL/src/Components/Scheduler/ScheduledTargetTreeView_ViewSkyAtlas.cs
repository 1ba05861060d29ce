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
    /// Opens the sky atlas for the target.
    /// </summary>
    /// <param name="targetId">Target GUID</param>
    private async Task ViewSkyAtlasAsync(Guid targetId)
    {
        // This simply awaits ViewSkyAtlas for the given target.
        await ViewInSkyAtlas(targetId);
    }
    #endregion
    #region Image Details Handler
    #endregion
}
