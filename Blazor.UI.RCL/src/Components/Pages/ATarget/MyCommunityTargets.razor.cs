/*
 * Placeholder page that immediately redirects to the Community hub filtered to the user's own
 * targets, showing only a static notice meanwhile.
 */
namespace Blazor.UI.RCL.Components.Pages.ATarget;

using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

[Route("/targets/community/my")]
public class MyCommunityTargets : ApplicationComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Pure static markup with one frame, so it depends on no state and appears only if rendering
    /// happens before the redirect completes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0,
            "<div class=\"mx-auto max-w-4xl p-4\">" +
            "<div class=\"rounded-2xl border border-gray-200 bg-white p-6 text-sm text-gray-500 shadow-sm dark:border-gray-700 dark:bg-gray-900 dark:text-gray-400\">" +
            "Redirecting to your targets inside the Community hub..." +
            "</div></div>");
    }

    protected override void OnInitialized()
    {
        // replace is true, so this route is dropped from history and going back does not
        // return here.
        NavigationManager.NavigateTo("/targets/community?mine=true", replace: true);
    }
}
