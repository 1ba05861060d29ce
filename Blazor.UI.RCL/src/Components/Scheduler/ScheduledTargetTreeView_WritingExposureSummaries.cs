using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Grids;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Exposure summaries recalculation methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Exposure Summaries Recalculation Methods
    #endregion
}
