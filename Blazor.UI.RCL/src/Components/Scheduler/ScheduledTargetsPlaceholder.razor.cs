/*
 * Renders a fixed block of markup (an icon and two lines of text) as the placeholder for the
 * scheduled-targets section. It has no parameters, state or data loading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;




namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Placeholder for Scheduled Targets section in the Targets view.
    /// </summary>
    public class ScheduledTargetsPlaceholder : ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<AppRes>? localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence number 0 is the only frame, so the whole block is one markup node that
            // Blazor compares as a single unit between renders.
            builder.AddMarkupContent(0,
                "<div class=\"text-center text-gray-500 py-8\"><i class=\"e-icons e-list-unordered text-4xl mb-4\"></i>\r\n" +
                "    <p class=\"font-medium\">Scheduled Targets</p>\r\n" +
                "    <p class=\"text-sm\">This section will display the target list from the current Targets tab</p></div>");
        }
    }
}
