/*
 * A common component that injects a localizer for the shared application resources and declares no
 * parameters or rendering of its own.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.RichTextEditor;

namespace Blazor.UI.RCL.Components.Common;

public class RichTextEditor : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    
}
