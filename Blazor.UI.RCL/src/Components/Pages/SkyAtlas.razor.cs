/*
 * Shows the sky atlas as a full-page view whose layout depends on whether the app is running on a
 * mobile platform. OnInitializedAsync asks the platform service and stores the answer in
 * _isMobilePlatform. That flag drives the documentation button, the atlas's compact mode and its
 * height. Until the answer arrives the page renders with desktop settings, then re-renders once it
 * is known.
 */
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages
{
    [Route("/sky-atlas")]
    public class SkyAtlas : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        /// <summary>
        /// False until the platform check completes, so the first render uses the desktop layout.
        /// </summary>
        private bool _isMobilePlatform;

        [Microsoft.AspNetCore.Components.Inject]
        private Blazor.UI.RCL.Services.IPlatformDetectionService PlatformDetectionService { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private Blazor.Model.SessionData.SessionData SessionData { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "sky-atlas-page-shell");
            // The documentation button is left out on mobile platforms, and its md:block classes
            // also hide it on narrow screens elsewhere.
            if (!_isMobilePlatform)
            {
                __builder.OpenElement(2, "div");
                // The overlay wrapper ignores pointer events so it does not block the atlas
                // beneath it; the button turns them back on with pointer-events-auto.
                __builder.AddAttribute(3, "class", "pointer-events-none absolute right-3 top-3 z-20 hidden md:block");
                __builder.OpenComponent<Blazor.UI.RCL.Components.Common.DocumentationLinkButton>(4);
                __builder.AddComponentParameter(5, "Url", "https://docs.astro.example/web-app/sky-atlas/");
                __builder.AddComponentParameter(6, "Tooltip", "Open Sky Atlas documentation");
                __builder.AddComponentParameter(7, "Compact", true);
                __builder.AddComponentParameter(8, "Class", "pointer-events-auto");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent>(9);
            __builder.AddComponentParameter(10, "ShowGrid", true);
            __builder.AddComponentParameter(11, "ShowConstellations", false);
            __builder.AddComponentParameter(12, "Compact", _isMobilePlatform);
            // On mobile the atlas height follows the page shell, which the style block below
            // sizes.
            __builder.AddComponentParameter(13, "Height", GetSkyAtlasHeight());
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n\r\n\r\n");
            // On screens up to 768px the shell fills the dynamic viewport minus the top safe-area
            // inset and 10rem. The Android and iOS html classes override this with their own
            // offsets, and Android assumes a top inset of at least 24px.
            __builder.AddMarkupContent(15, "<style>\r\n.sky-atlas-page-shell {\r\n    position: relative;\r\n}\r\n\r\n@media (max-width: 768px) {\r\n    .sky-atlas-page-shell {\r\n        height: calc(100dvh - max(env(safe-area-inset-top, 0px), 0px) - 10rem);\r\n        min-height: calc(100dvh - max(env(safe-area-inset-top, 0px), 0px) - 10rem);\r\n        overflow: hidden;\r\n    }\r\n}\r\n\r\nhtml.maui-android .sky-atlas-page-shell {\n    height: calc(100dvh - max(env(safe-area-inset-top, 0px), 24px) - 10.4rem);\n    min-height: calc(100dvh - max(env(safe-area-inset-top, 0px), 24px) - 10.4rem);\n}\n\nhtml.maui-ios .sky-atlas-page-shell {\n    height: calc(100dvh - max(env(safe-area-inset-top, 0px), 0px) - 10.65rem);\n    min-height: calc(100dvh - max(env(safe-area-inset-top, 0px), 0px) - 10.65rem);\n}\n</style>");
        }

        protected override async Task OnInitializedAsync()
        {
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
            
        }

        /// <summary>
        /// Desktop gets the viewport height minus a fixed 120px; mobile returns "100%" so the atlas
        /// fills the shell.
        /// </summary>
        private string GetSkyAtlasHeight()
        {
            if (!_isMobilePlatform)
            {
                return "calc(100dvh - 120px)";
            }

            return "100%";
        }
    }
}
