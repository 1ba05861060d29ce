/*
 * Renders the field-curvature card: a header pill with the summary's curvature label, then a
 * loading line, a grid of heatmap cells, or a placeholder when no summary is supplied. Each entry
 * in Summary.Cells becomes a tinted tile. Its colours come from GetCellStyle and its text comes
 * from ReviewFieldHeatmapSummaryHelper, with HFR metric mode in both text calls. The card only
 * reads the summary it is given.
 */
using Blazor.UI.RCL.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class ReviewFieldHeatmapSummaryCard : ApplicationComponentBase {

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public ReviewFieldHeatmapSummary? Summary { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "image-library-diagnostic-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "image-library-diagnostic-card__header");
        builder.AddMarkupContent(4, "<div><div class=\"image-library-diagnostic-card__eyebrow\">Curvature</div>\n            <h4 class=\"image-library-diagnostic-card__title\">Field analysis</h4></div>\n        ");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "image-library-diagnostic-card__pill");
        // The pill shows "-" whenever Summary is null, and that includes while loading.
        builder.AddContent(7, Summary?.CurvatureLabel ?? "-");
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes priority over a set Summary, so the grid stays hidden while IsLoading is
        // true even if an earlier summary is still present.
        if (IsLoading) {
            builder.AddMarkupContent(8, "<div class=\"image-library-diagnostic-card__message\">Loading diagnostics...</div>");
        } else if (Summary != null) {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "image-library-diagnostic-card__message");
            builder.AddContent(11, Summary.CurvatureSummary);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n        ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "image-library-curvature-grid");
            // With role="img" and the aria-label, assistive technology can announce the grid as
            // one image described by CurvatureAriaLabel instead of reading each cell.
            builder.AddAttribute(15, "role", "img");
            builder.AddAttribute(16, "aria-label", Summary.CurvatureAriaLabel);

            // The same sequence numbers repeat on every iteration, and no key is set, so cell
            // elements are matched by position between renders.
            foreach (ReviewFieldHeatmapCellSummary cell in Summary.Cells) {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "image-library-curvature-grid__cell");
                builder.AddAttribute(19, "style", GetCellStyle(cell));
                builder.AddAttribute(20, "title", cell.Tooltip);

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "image-library-curvature-grid__label");
                builder.AddContent(23, cell.Label);
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n                    ");

                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "image-library-curvature-grid__value");
                // Both text lines pass HFR mode. Changing the mode here changes only the labels,
                // not the colours, because GetCellStyle reads Intensity and AverageHfr directly.
                builder.AddContent(27, ReviewFieldHeatmapSummaryHelper.GetPrimaryLabel(cell, ReviewFieldMetricMode.Hfr));
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n                    ");

                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "image-library-curvature-grid__meta");
                builder.AddContent(31, ReviewFieldHeatmapSummaryHelper.GetSecondaryLabel(cell, ReviewFieldMetricMode.Hfr));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        } else {
            builder.AddMarkupContent(32, "<div class=\"image-library-diagnostic-card__message\">No field analysis available yet.</div>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds an inline style from two factors in 0–1. Quality is Intensity clamped. Severity maps
    /// AverageHfr linearly from 2.4 (0) to 6.2 (1) and clamps it, with a missing HFR counting as 0.
    /// Quality moves the background hue from 152 down to 10 and the text hue from 156 down to 4,
    /// and it darkens the tile. Severity raises saturation and alpha and darkens slightly.
    /// </summary>
    private static string GetCellStyle(ReviewFieldHeatmapCellSummary cell) {
        double quality = Math.Clamp(cell.Intensity, 0d, 1d);
        // Intensity 0 with AverageHfr 6.2 gives severity 1 and background hsla(152, 84%, 51%,
        // 0.22). Intensity 1 with AverageHfr 2.4 gives severity 0 and hsla(10, 78%, 44%, 0.28).
        double severity = cell.AverageHfr.HasValue ? Math.Clamp((cell.AverageHfr.Value - 2.4) / 3.8, 0d, 1d) : 0d;
        double hue = 152 - (quality * 142);
        double saturation = 78 + (severity * 6);
        double lightness = 54 - (quality * 10) - (severity * 3);
        double alpha = 0.12 + (quality * 0.16) + (severity * 0.1);
        double valueHue = 156 - (quality * 152);
        string accent = $"hsl({valueHue:F0}, {Math.Max(42, saturation - 8):F0}%, {64 - (severity * 6):F0}%)";
        string label = $"hsla({valueHue:F0}, 52%, 92%, 0.92)";
        double valueLightness = 97 - (quality * 9) - (severity * 4);
        string value = $"hsl({valueHue:F0}, 84%, {valueLightness:F0}%)";
        // The strings that format two-decimal alphas go through FormattableString.Invariant, so
        // the decimal separator is a period as CSS requires. The other strings format only whole
        // numbers with F0.
        string meta = FormattableString.Invariant($"hsla({valueHue:F0}, 58%, 90%, {0.82 + (severity * 0.06):F2})");

        // The background is set directly. The accent, label, value and meta colours are exposed as
        // CSS custom properties for the stylesheet to apply to the cell's parts, and the
        // declarations are joined with single spaces.
        return string.Join(' ', FormattableString.Invariant($"background: hsla({hue:F0}, {saturation:F0}%, {lightness:F0}%, {alpha:F2});"),
                                "--field-heatmap-accent: " + accent + ";",
                                "--field-heatmap-label: " + label + ";",
                                "--field-heatmap-value: " + value + ";",
                                "--field-heatmap-meta: " + meta + ";");
    }
}
