// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Lists namespace.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Lists;

/// <summary>A list of DataSource items drawn by the template of its ListViewTemplates tag, or by their Text field.</summary>
public class SfListView<TValue> : SfBaseComponent
{
    internal ListViewFieldSettings<TValue>? Fields;
    internal RenderFragment<TValue>? Template;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public bool EnableVirtualization { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-listview", CssClass));
        AddAttributes(builder, 2);
        RenderChildTags(builder, 3, ChildContent);
        builder.OpenElement(10, "ul");
        builder.AddAttribute(11, "class", "e-list-parent");
        builder.AddAttribute(12, "style", "list-style:none;margin:0;padding:0");
        foreach (var item in DataSource ?? Enumerable.Empty<TValue>())
        {
            builder.OpenElement(13, "li");
            var id = DataField.Get(item, Fields?.Id);
            builder.SetKey(id is null || ReferenceEquals(id, item) ? item : id);
            builder.AddAttribute(14, "class", "e-list-item");
            if (Template != null) builder.AddContent(15, Template(item));
            else builder.AddContent(16, DataField.Text(item, Fields?.Text));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>The names of the item properties that identify and name each item of the list it sits in.</summary>
public class ListViewFieldSettings<TValue> : SfChildTag
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Text { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfListView<TValue> list) list.Fields = this;
    }
}

/// <summary>How the list it sits in draws an item.</summary>
public class ListViewTemplates<TValue> : SfChildTag
{
    [Parameter] public RenderFragment<TValue>? Template { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfListView<TValue> list) list.Template = Template;
    }
}
