/*
 * A component whose render override adds nothing, so it produces no markup; it only holds an
 * injected localizer for the shared application resources.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Common;

public class NotesEditor : ApplicationComponentBase {

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
    }

}
