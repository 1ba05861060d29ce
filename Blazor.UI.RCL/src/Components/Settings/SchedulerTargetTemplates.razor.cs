/*
 * Declares a component on ApplicationComponentBase whose only member of its own is an injected
 * localizer for AppRes resources.
 */
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Settings
{
    public class SchedulerTargetTemplates : ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
    }
}
