/*
 * Renders a label and its value as two adjacent spans. The label is followed by a colon, and each
 * span gets fixed Tailwind-style classes plus any extra classes the caller passes in.
 */
namespace Blazor.UI.RCL.Components.Common
{
    public class CardLabelValue : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        /// <summary>
        /// Appended after a space to the label span's built-in classes; the empty default leaves
        /// just a trailing space.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public string LabelCssClass { get; set; } = string.Empty;

        [Microsoft.AspNetCore.Components.Parameter]
        public string ValueCssClass { get; set; } = string.Empty;

        [Microsoft.AspNetCore.Components.Parameter]
        public string Label { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public string Value { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer {get;set;}

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Keep sequence numbers 0–7 constant and ascending so Blazor's diffing matches frames
            // across renders.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "font-bold text-sm text-gray-700 dark:text-gray-200 !break-normal " + LabelCssClass);
            builder.AddContent(2, Label);
            // The colon is separate content, so it appears even when Label is null.
            builder.AddContent(3, ":");
            builder.CloseElement();
            // Adds whitespace between the two inline spans.
            builder.AddMarkupContent(4, "\r\n");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "text-sm text-gray-700 dark:text-gray-200 !break-normal " + ValueCssClass);
            builder.AddContent(7, Value);
            builder.CloseElement();
        }
    }
}
