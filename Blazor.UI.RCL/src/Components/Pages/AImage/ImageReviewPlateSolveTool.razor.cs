/*
 * Renders a plate-solve result card with a tinted panel and icon chosen from Succeeded, an
 * optional message, a spinner while IsBusy is set, and three coordinate cards for RA, Dec and PA.
 * It can also show an action button that passes clicks to OnPlateSolve. The component holds no
 * state: the parent supplies the result values, the busy and permission flags, and the handling of
 * the solve request.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class ImageReviewPlateSolveTool : ApplicationComponentBase
{
    /// <summary>
    /// Nullable so that "no result yet" (null) is distinct from a failure (false). The styling
    /// below treats both the same.
    /// </summary>
    [Parameter] public bool? Succeeded { get; set; }
    [Parameter] public string Message { get; set; }
    [Parameter] public double? RightAscensionHours { get; set; }
    [Parameter] public double? DeclinationDegrees { get; set; }
    [Parameter] public double? RotationAngleDegrees { get; set; }
    [Parameter] public bool IsBusy { get; set; }
    [Parameter] public bool CanPlateSolve { get; set; }
    [Parameter] public EventCallback OnPlateSolve { get; set; }
    [Parameter] public bool ShowPlateSolveAction { get; set; } = true;
    [Parameter] public string ActionLabel { get; set; } = "Re-platesolve";
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// On a bool?, `== true` is false for both null and false, so success styling appears only once
    /// a success is reported. Any other state uses the neutral slate palette.
    /// </summary>
    private string PanelCss => Succeeded == true
        ? "border-emerald-200 bg-emerald-50 text-emerald-900 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-100"
        : "border-slate-200 bg-white/85 text-slate-700 dark:border-slate-700 dark:bg-slate-900/70 dark:text-slate-200";

    /// <summary>
    /// Uses the same test as PanelCss, so the icon and the panel colours always switch together.
    /// </summary>
    private string IconCss => Succeeded == true
        ? "bi-check-circle-fill text-emerald-600 dark:text-emerald-300"
        : "bi-crosshair text-slate-500 dark:text-slate-300";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Builds "rounded-2xl border <PanelCss> px-4 py-3". The spaces around the concatenation
        // keep the class tokens separate.
        builder.AddAttribute(1, "class", "rounded-2xl border " + PanelCss + " px-4 py-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-start justify-between gap-3");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex min-w-0 items-start gap-3");
        builder.OpenElement(6, "i");
        // On success this yields "bi bi-check-circle-fill text-emerald-600 dark:text-emerald-300
        // mt-0.5 text-sm". The leading "bi " supplies the base icon-font class.
        builder.AddAttribute(7, "class", "bi " + IconCss + " mt-0.5 text-sm");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n            ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "min-w-0");
        builder.AddMarkupContent(11, "<div class=\"text-xs font-semibold uppercase tracking-[0.14em]\">Plate solve result</div>");

        // A null, empty or whitespace-only message adds no element, so the card has no blank gap.
        if (!string.IsNullOrWhiteSpace(Message))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "mt-1 text-xs leading-6");
            builder.AddContent(14, Message);
            builder.CloseElement();
        }

        // IsBusy also disables the action button further down, so the spinner and the disabled
        // button appear together.
        if (IsBusy)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mt-3 flex items-center gap-3 text-sm font-semibold");
            builder.OpenComponent<AstroSpinner>(17);
            builder.AddComponentParameter(18, "Size", AstroSpinner.SpinnerSize.Small);
            builder.AddComponentParameter(19, "ShowTitle", false);
            builder.AddComponentParameter(20, "Message", "");
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\n                        ");
            builder.AddMarkupContent(22, "<span>Plate solving in the background...</span>");
            builder.CloseElement();
        }

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "mt-3 grid gap-2 text-[11px] sm:grid-cols-3");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "image-import-platesolve-coordinate-card");
        builder.AddMarkupContent(27, "<div class=\"font-semibold uppercase tracking-[0.14em] opacity-70\">RA</div>\n                        ");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "mt-1 font-mono");
        // F4 gives four decimals, for example 5.5 renders as "5.5000h". Interpolation uses the
        // current culture, so the decimal separator can be a comma. A null value shows "-".
        builder.AddContent(30, RightAscensionHours.HasValue ? $"{RightAscensionHours.Value:F4}h" : "-");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n                    ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "image-import-platesolve-coordinate-card");
        builder.AddMarkupContent(34, "<div class=\"font-semibold uppercase tracking-[0.14em] opacity-70\">Dec</div>\n                        ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "mt-1 font-mono");
        // Same format as RA with a degree sign, for example -12.34567 renders as "-12.3457°".
        builder.AddContent(37, DeclinationDegrees.HasValue ? $"{DeclinationDegrees.Value:F4}°" : "-");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n                    ");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "image-import-platesolve-coordinate-card");
        builder.AddMarkupContent(41, "<div class=\"font-semibold uppercase tracking-[0.14em] opacity-70\">PA</div>\n                        ");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "mt-1 font-mono");
        // PA uses only two decimals, for example 87.456 renders as "87.46°".
        builder.AddContent(44, RotationAngleDegrees.HasValue ? $"{RotationAngleDegrees.Value:F2}°" : "-");
        builder.CloseElement();
        builder.CloseElement();

        // Closes, in order, the coordinate grid, the text column and the icon-plus-text row. This
        // puts the button beside that row inside the top flex container.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (ShowPlateSolveAction)
        {
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "class", "am-action-btn");
            // Disabled while busy or while CanPlateSolve is false. It is enabled only when IsBusy
            // is false and CanPlateSolve is true.
            builder.AddAttribute(48, "disabled", IsBusy || !CanPlateSolve);
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPlateSolve));
            builder.AddMarkupContent(50, "<i class=\"e-icons e-target\" aria-hidden=\"true\"></i>\n                ");
            builder.OpenElement(51, "span");
            // ActionLabel defaults to "Re-platesolve" and is written as plain text, not markup.
            builder.AddContent(52, ActionLabel);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the top flex row and then the outer tinted panel.
        builder.CloseElement();
        builder.CloseElement();
    }
}
