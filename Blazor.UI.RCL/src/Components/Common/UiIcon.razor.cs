/*
 * Draws a small outline icon as an inline SVG on a 24-by-24 grid, picking the inner shapes by
 * Name; names it does not know fall back to a filled dot. Size sets both width and height, and
 * strokes use currentColor so the icon takes the surrounding text color.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Common;

public partial class UiIcon : ApplicationComponentBase
{
    #region Injections
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    #endregion

    [Parameter]
    public string Name { get; set; } = "dot";

    [Parameter]
    public string Size { get; set; } = "16";

    [Parameter]
    public string StrokeWidth { get; set; } = "2";

    [Parameter]
    public string CssClass { get; set; } = "inline-block";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "width", Size);
        builder.AddAttribute(3, "height", Size);
        builder.AddAttribute(4, "viewBox", "0 0 24 24");
        builder.AddAttribute(5, "fill", "none");
        builder.AddAttribute(6, "stroke", "currentColor");
        // StrokeWidth is in viewBox units, so it scales with Size.
        builder.AddAttribute(7, "stroke-width", StrokeWidth);
        builder.AddAttribute(8, "stroke-linecap", "round");
        builder.AddAttribute(9, "stroke-linejoin", "round");
        builder.AddAttribute(10, "aria-hidden", "true");
        // Name only selects a case; the markup inserted is always one of the fixed strings in
        // GetIconMarkup, never the name itself.
        builder.AddMarkupContent(11, GetIconMarkup(Name));
        builder.CloseElement();
    }

    private static string GetIconMarkup(string name)
    {
        // Matching is exact and case-sensitive, so "Check" gets the default dot. That dot
        // overrides the outer stroke with fill currentColor and no stroke, so it renders solid.
        return name switch
        {
            "check" => "<path d=\"M20 6 9 17l-5-5\"></path>",
            "x" => "<path d=\"M18 6 6 18\"></path>\n<path d=\"m6 6 12 12\"></path>",
            "chevron-up" => "<path d=\"m18 15-6-6-6 6\"></path>",
            "chevron-down" => "<path d=\"m6 9 6 6 6-6\"></path>",
            "chevron-right" => "<path d=\"m9 18 6-6-6-6\"></path>",
            "arrow-up" => "<path d=\"M12 19V5\"></path>\n<path d=\"m5 12 7-7 7 7\"></path>",
            "arrow-down" => "<path d=\"M12 5v14\"></path>\n<path d=\"m19 12-7 7-7-7\"></path>",
            "plus" => "<path d=\"M12 5v14\"></path>\n<path d=\"M5 12h14\"></path>",
            "circle" => "<circle cx=\"12\" cy=\"12\" r=\"8\"></circle>",
            _ => "<circle cx=\"12\" cy=\"12\" r=\"6\" fill=\"currentColor\" stroke=\"none\"></circle>"
        };
    }
}
