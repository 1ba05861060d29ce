using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// TreeView-based component for Scheduler with two-column layout (260px tree | timeline).
/// Uses custom CSS for column alignment instead of Syncfusion Diagram.
/// </summary>
public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
{
}
