using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.Charts;
using static Blazor.UI.RCL.Components.Scheduler.ScheduledTargetTreeView;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Past captured images view methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region View Past Captured Images
    #endregion
}
