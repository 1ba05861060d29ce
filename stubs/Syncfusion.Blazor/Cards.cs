// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Cards namespace.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Cards;

/// <summary>A card holding its header and content.</summary>
public class SfCard : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-card", CssClass));
        AddAttributes(builder, 2);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>
/// Only child content is rendered. Syncfusion's CardHeader also takes Title and SubTitle
/// parameters, which this stub lacks.
/// </summary>
public class CardHeader : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-card-header", null));
        AddAttributes(builder, 2);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

public class CardContent : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-card-content", null));
        AddAttributes(builder, 2);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
