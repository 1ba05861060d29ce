/*
 * Renders a plate-solve summary card straight into the render tree. The header holds a fixed
 * eyebrow, a title and a status badge showing Label. Below it the card shows either a loading
 * line, or Message followed by a row of right ascension, declination and rotation readouts, all
 * taken from the component parameters.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class PlateSolveSummaryCard : ApplicationComponentBase {

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public bool? Succeeded { get; set; }

    [Parameter]
    public string Label { get; set; } = "Unknown";

    [Parameter]
    public string Message { get; set; } = "No plate solve details available yet.";

    [Parameter]
    public double? RightAscensionHours { get; set; }

    [Parameter]
    public double? DeclinationDegrees { get; set; }

    [Parameter]
    public double? RotationAngleDegrees { get; set; }

    /// <summary>
    /// Sequence numbers are literal constants tied to each call site so Blazor's diff can match
    /// frames between renders. Keep each one fixed and unique when adding or moving calls, rather
    /// than computing them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "image-library-diagnostic-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "image-library-diagnostic-card__header");
        builder.AddMarkupContent(4, "<div><div class=\"image-library-diagnostic-card__eyebrow\">Plate solve</div>\n            <h4 class=\"image-library-diagnostic-card__title\">WCS / coordinates</h4></div>\n        ");
        builder.OpenElement(5, "span");
        // Only Succeeded == true picks the emerald classes. False and null both get the slate
        // styling, so the badge colour alone doesn't tell a failed solve from an unknown one; the
        // Label text carries that difference.
        string badgeClass = Succeeded == true
            ? "inline-flex items-center rounded-full border border-emerald-400/30 bg-emerald-500/10 px-2.5 py-1 text-[11px] font-semibold text-emerald-200"
            : "inline-flex items-center rounded-full border border-slate-500/30 bg-slate-500/10 px-2.5 py-1 text-[11px] font-semibold text-slate-200";
        builder.AddAttribute(6, "class", badgeClass);
        builder.AddContent(7, Label);
        builder.CloseElement();
        builder.CloseElement();

        // While IsLoading is true, both the message and the stats row are left out, even if
        // coordinate values are already set.
        if (IsLoading) {
            builder.AddMarkupContent(8, "<div class=\"image-library-diagnostic-card__message\">Loading diagnostics...</div>");
        } else {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "image-library-diagnostic-card__message");
            builder.AddContent(11, Message);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n        ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "image-library-diagnostic-card__stats");

            builder.OpenElement(15, "span");
            builder.AddContent(16, "RA ");
            // Each readout prints "-" when its value is null. Otherwise RA uses four decimals with
            // an "h" suffix (5.5881 gives "5.5881h"), Dec uses four decimals with a degree sign,
            // and rotation uses two. The interpolation uses the current culture, so the decimal
            // separator follows it.
            builder.AddContent(17, RightAscensionHours.HasValue ? $"{RightAscensionHours.Value:F4}h" : "-");
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n            ");

            builder.OpenElement(19, "span");
            builder.AddContent(20, "Dec ");
            builder.AddContent(21, DeclinationDegrees.HasValue ? $"{DeclinationDegrees.Value:F4}°" : "-");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n            ");

            builder.OpenElement(23, "span");
            builder.AddContent(24, "Rot ");
            builder.AddContent(25, RotationAngleDegrees.HasValue ? $"{RotationAngleDegrees.Value:F2}°" : "-");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
