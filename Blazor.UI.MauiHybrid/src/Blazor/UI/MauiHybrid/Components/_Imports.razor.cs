/*
 * Holds the folder-wide using directives and an injected localizer. It overrides no rendering, and
 * its Execute method does nothing.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.MauiHybrid.Components
{
    public class _Imports : ApplicationComponentBase
    {
        [Inject] IStringLocalizer<AppRes> localizer { get; set; } = default!;

        protected void Execute()
        {
        }
    }
}
