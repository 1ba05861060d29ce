/*
 * Renders an AstroSpinner in one of two modes. As a full-screen gradient overlay, it shows a title
 * plus both LoadingText and SubText. Inline, it shows a small spinner with LoadingText alone.
 * OnInitialized fills a blank LoadingText with the localized "LoadingRightNow" text before the
 * first render, so both modes show a message.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Common {
    public class LoadingSpinner : ApplicationComponentBase {
        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        [Parameter] public string LoadingText { get; set; }
        [Parameter] public string SubText { get; set; }
        [Parameter] public bool IsOverlay { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // The overlay branch uses sequence numbers 0 to 8 and the inline branch 9 to 14, so
            // the two trees never share numbers.
            if (IsOverlay) {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "fixed inset-0 z-80 flex items-center justify-center");
                builder.AddAttribute(2, "style", "background: linear-gradient(135deg, #1e1b4b 0%, #312e81 50%, #3730a3 100%);");
                builder.OpenComponent<AstroSpinner>(3);
                builder.AddComponentParameter(4, "Title", "AstroManager");
                builder.AddComponentParameter(5, "Subtitle", LoadingText);
                builder.AddComponentParameter(6, "Message", SubText);
                builder.AddComponentParameter(7, "ShowTitle", true);
                builder.AddComponentParameter(8, "Size", AstroSpinner.SpinnerSize.Large);
                builder.CloseComponent();
                builder.CloseElement();
                // Returning here keeps the inline spinner from being added after the overlay.
                return;
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex items-center justify-center p-4");
            builder.OpenComponent<AstroSpinner>(11);
            builder.AddComponentParameter(12, "ShowTitle", false);
            // Inline mode shows only LoadingText; SubText is ignored.
            builder.AddComponentParameter(13, "Message", LoadingText);
            builder.AddComponentParameter(14, "Size", AstroSpinner.SpinnerSize.Small);
            builder.CloseComponent();
            builder.CloseElement();
        }
        
        protected override void OnInitialized() {
            // Runs once at initialization, so a LoadingText the parent later resets to empty is
            // not filled again.
            if (string.IsNullOrEmpty(LoadingText)) {
                LoadingText = localizer["LoadingRightNow"];
            }
        }
    }
}
