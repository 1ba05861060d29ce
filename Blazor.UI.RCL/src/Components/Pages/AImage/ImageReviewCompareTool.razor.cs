/*
 * Renders the frame-comparison panel: a heading, a toggle button and, when a reference frame
 * exists, a row of label chips. The parent owns the state: HasCompare enables the button and shows
 * the chips, IsActive picks the button's label, and a click only invokes OnToggleCompare so the
 * parent can flip IsActive.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class ImageReviewCompareTool : ApplicationComponentBase
{
    /// <summary>
    /// Used by all three chips, including the fixed one built as a raw markup string.
    /// </summary>
    private const string ChipCssClass = "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200";

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

    [Parameter]
    public string ButtonLabel { get; set; } = "Swipe compare";

    [Parameter]
    public string ActiveButtonLabel { get; set; } = "Hide swipe compare";

    [Parameter]
    public string PrimaryLabel { get; set; } = "Current";

    [Parameter]
    public string CompareLabel { get; set; } = "Reference";

    [Parameter]
    public bool HasCompare { get; set; }

    [Parameter]
    public bool IsActive { get; set; }

    [Parameter]
    public EventCallback OnToggleCompare { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rounded-[22px] border border-slate-200/80 bg-white/85 p-4 dark:border-slate-700/70 dark:bg-slate-900/70 xl:col-span-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-3");
        builder.AddMarkupContent(4, "<div class=\"text-sm font-semibold text-slate-900 dark:text-white\">Frame comparison</div>\n        ");

        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", "am-action-btn");
        // Blazor omits disabled when the value is false, so the button is clickable only when
        // HasCompare is true.
        builder.AddAttribute(8, "disabled", !HasCompare);
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleCompare));
        builder.AddMarkupContent(10, "<i class=\"e-icons e-copy\" aria-hidden=\"true\"></i>\n            ");
        builder.OpenElement(11, "span");
        // Added as text content, so either label parameter is HTML-encoded.
        builder.AddContent(12, IsActive ? ActiveButtonLabel : ButtonLabel);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Without a reference the chip row is left out rather than hidden, so changing HasCompare
        // adds or removes these elements; their sequence numbers 13..23 stay fixed either way.
        if (HasCompare)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "mt-3 flex flex-wrap gap-2 text-[11px]");

            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", ChipCssClass);
            builder.AddContent(17, PrimaryLabel);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n            ");

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", ChipCssClass);
            builder.AddContent(21, CompareLabel);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n            ");

            // Concatenated into markup rather than text, so the class constant goes in unencoded.
            builder.AddMarkupContent(23, "<span class=\"" + ChipCssClass + "\">Swipe compare ready</span>");

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
