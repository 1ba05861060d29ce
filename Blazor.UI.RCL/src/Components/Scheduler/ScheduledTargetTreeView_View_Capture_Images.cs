using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Methods to set the current profiles custom filters for dso node objects
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region   View Captured Images
    #endregion
}
