using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Schedule;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Toggle all targets enabled/disabled status.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Toggle All Targets
    #endregion
}
