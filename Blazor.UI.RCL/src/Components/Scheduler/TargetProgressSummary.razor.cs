/*
 * Code-behind that takes one optional scheduled target and an injected localizer, and holds no
 * logic of its own.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class TargetProgressSummary : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    [Parameter]
    public ScheduledTargetDto? Target { get; set; }
}
