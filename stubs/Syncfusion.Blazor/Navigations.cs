// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Navigations namespace.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Navigations;

/// <summary>
/// Mimics the Syncfusion navigation components as plain HTML built by hand, with child tags passing
/// themselves or their settings to the enclosing component through Register. The tree takes a flat
/// data list whose items point at their parent by key and draws one nested list per level,
/// recursing only into open nodes. Which nodes are open is kept in a dictionary by node key that
/// falls back to the item's Expanded field. The accordion keeps a set of open items and reports
/// their positions back through ExpandedIndicesChanged after each click. The breadcrumb links every
/// item but the last, and the app bar only wraps its content in a flex header.
/// </summary>
public enum ExpandMode { Single, Multiple }
public enum ExpandAction { Click, DblClick, None }
public enum AppBarColor { Light, Dark, Primary, Inherit }

/// <summary>Raised when an accordion item has opened.</summary>
public class ExpandedEventArgs
{
    public int Index { get; set; }
    public bool IsExpanded { get; set; }
}

/// <summary>Raised when an accordion item has closed.</summary>
public class CollapsedEventArgs
{
    public int Index { get; set; }
    public bool IsExpanded { get; set; }
}

/// <summary>The tree node an event is about.</summary>
public class NodeData
{
    public string? Id { get; set; }
    public string? Text { get; set; }
    public string? ParentID { get; set; }
    public bool Expanded { get; set; }
    public string? IsChecked { get; set; }
}

public class NodeExpandEventArgs
{
    public NodeData? NodeData { get; set; }
    public bool Cancel { get; set; }
}

/// <summary>Raised while a tree node is dragged and dropped; the plain tree does not move nodes.</summary>
public class DragAndDropEventArgs
{
    public NodeData? DraggedNodeData { get; set; }
    public NodeData? DroppedNodeData { get; set; }
    public bool Cancel { get; set; }
}

public class NodeCheckEventArgs
{
    public NodeData? NodeData { get; set; }
    public string? Action { get; set; }
    public bool Cancel { get; set; }
}

/// <summary>
/// A tree of the flat DataSource of its TreeViewFieldsSettings tag: ParentID links nodes, HasChildren and
/// Expanded say which show an expander and which start open; NodeTemplate draws a node.
/// </summary>
public class SfTreeView<TValue> : SfBaseComponent
{
    internal TreeViewFieldsSettings<TValue>? Fields;
    internal RenderFragment<TValue>? NodeTemplate;
    internal TreeViewEvents<TValue>? Events;

    /// <summary>
    /// AllowDragAndDrop, AllowMultiSelection, AutoCheck, ShowCheckBox and EnablePersistence are
    /// accepted but never read by this stub, so no check boxes or dragging appear. The library's
    /// tree draws check boxes when ShowCheckBox is set and lets nodes be dragged when
    /// AllowDragAndDrop is set.
    /// </summary>
    [Parameter] public bool AllowDragAndDrop { get; set; }
    [Parameter] public bool AllowMultiSelection { get; set; }
    [Parameter] public bool AutoCheck { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public ExpandAction ExpandOn { get; set; }
    [Parameter] public string? ID { get; set; }
    [Parameter] public bool ShowCheckBox { get; set; }

    private readonly Dictionary<string, bool> _expanded = new();

    private string Key(TValue node) => DataField.Text(node, Fields?.Id);
    private string? ParentKey(TValue node) => DataField.Get(node, Fields?.ParentID)?.ToString();

    private bool IsExpanded(TValue node)
    {
        if (_expanded.TryGetValue(Key(node), out var open)) return open;
        return Fields?.Expanded is { Length: > 0 } field && DataField.Get(node, field) is true;
    }

    private bool HasChildren(IReadOnlyList<TValue> all, TValue node) =>
        (Fields?.HasChildren is { Length: > 0 } field && DataField.Get(node, field) is true) || all.Any(n => ParentKey(n) == Key(node));

    private NodeData Describe(TValue node) => new()
    {
        Id = Key(node),
        Text = DataField.Text(node, Fields?.Text),
        ParentID = ParentKey(node),
        Expanded = IsExpanded(node)
    };

    private async Task ToggleAsync(TValue node)
    {
        var open = !IsExpanded(node);
        _expanded[Key(node)] = open;
        if (Events == null) return;
        var args = new NodeExpandEventArgs { NodeData = Describe(node) };
        if (open) await Events.NodeExpanded.InvokeAsync(args);
        else await Events.NodeCollapsed.InvokeAsync(args);
    }

    /// <summary>Opens every node that has children.</summary>
    public Task ExpandAllAsync() => SetAllAsync(true);

    /// <summary>Closes every node.</summary>
    public Task CollapseAllAsync() => SetAllAsync(false);

    private Task SetAllAsync(bool open) => InvokeAsync(() =>
    {
        foreach (var node in Fields?.DataSource ?? Enumerable.Empty<TValue>()) _expanded[Key(node)] = open;
        StateHasChanged();
    });

    private void RenderLevel(RenderTreeBuilder builder, IReadOnlyList<TValue> all, string? parent)
    {
        var level = all.Where(n => string.IsNullOrEmpty(parent) ? string.IsNullOrEmpty(ParentKey(n)) : ParentKey(n) == parent).ToList();
        if (level.Count == 0) return;
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "e-list-parent");
        builder.AddAttribute(2, "role", string.IsNullOrEmpty(parent) ? "tree" : "group");
        foreach (var node in level)
        {
            var key = Key(node);
            var expandable = HasChildren(all, node);
            var open = expandable && IsExpanded(node);
            builder.OpenElement(3, "li");
            builder.SetKey(key);
            builder.AddAttribute(4, "class", "e-list-item");
            builder.AddAttribute(5, "role", "treeitem");
            if (expandable) builder.AddAttribute(6, "aria-expanded", open ? "true" : "false");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "e-text-content");
            if (expandable)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", open ? "e-icons e-icon-collapsible" : "e-icons e-icon-expandable");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(node)));
                builder.AddContent(13, open ? "▾" : "▸");
                builder.CloseElement();
            }
            if (NodeTemplate != null) builder.AddContent(14, NodeTemplate(node));
            else builder.AddContent(15, DataField.Text(node, Fields?.Text));
            builder.CloseElement();
            if (open) RenderLevel(builder, all, key);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        if (!string.IsNullOrEmpty(ID)) builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "class", JoinClass("e-treeview", CssClass));
        AddAttributes(builder, 3);
        RenderChildTags(builder, 4, ChildContent);
        var all = Fields?.DataSource?.ToList() ?? new List<TValue>();
        builder.AddContent(10, b => RenderLevel(b, all, null));
        builder.CloseElement();
    }
}

/// <summary>The data and the names of the node properties of the tree it sits in.</summary>
public class TreeViewFieldsSettings<TValue> : SfChildTag
{
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    [Parameter] public string? Expanded { get; set; }
    [Parameter] public string? HasChildren { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? ParentID { get; set; }
    [Parameter] public string? Text { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfTreeView<TValue> tree) tree.Fields = this;
    }
}

/// <summary>How the tree it sits in draws a node.</summary>
public class TreeViewTemplates<TValue> : SfChildTag
{
    [Parameter] public RenderFragment<TValue>? NodeTemplate { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfTreeView<TValue> tree) tree.NodeTemplate = NodeTemplate;
    }
}

/// <summary>The node events of the tree it sits in.</summary>
public class TreeViewEvents<TValue> : SfChildTag
{
    /// <summary>
    /// This stub never raises NodeChecked because it draws no check boxes, whereas the library
    /// raises it when a node's check box changes.
    /// </summary>
    [Parameter] public EventCallback<NodeCheckEventArgs> NodeChecked { get; set; }
    [Parameter] public EventCallback<NodeExpandEventArgs> NodeCollapsed { get; set; }
    [Parameter] public EventCallback<NodeExpandEventArgs> NodeExpanded { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfTreeView<TValue> tree) tree.Events = this;
    }
}

/// <summary>Items that open and close; ExpandMode.Single keeps one open at a time.</summary>
public class SfAccordion : SfBaseComponent
{
    internal readonly List<AccordionItem> Items = new();
    internal AccordionEvents? Events;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public ExpandMode ExpandMode { get; set; } = ExpandMode.Single;
    [Parameter] public int[] ExpandedIndices { get; set; } = Array.Empty<int>();
    [Parameter] public EventCallback<int[]> ExpandedIndicesChanged { get; set; }

    private readonly HashSet<AccordionItem> _open = new();
    private readonly Dictionary<AccordionItem, bool> _lastGiven = new();

    internal void ItemGiven(AccordionItem item)
    {
        // An item's Expanded parameter opens or closes it when the parameter changes.
        if (!_lastGiven.TryGetValue(item, out var last) || last != item.Expanded)
        {
            _lastGiven[item] = item.Expanded;
            if (item.Expanded) _open.Add(item); else _open.Remove(item);
        }
    }

    protected override void OnParametersSet()
    {
        foreach (var index in ExpandedIndices)
        {
            if (index >= 0 && index < Items.Count) _open.Add(Items[index]);
        }
    }

    private async Task ToggleAsync(AccordionItem item)
    {
        var index = Items.IndexOf(item);
        if (_open.Remove(item))
        {
            if (Events != null) await Events.Collapsed.InvokeAsync(new CollapsedEventArgs { Index = index, IsExpanded = false });
        }
        else
        {
            if (ExpandMode == ExpandMode.Single) _open.Clear();
            _open.Add(item);
            if (Events != null) await Events.Expanded.InvokeAsync(new ExpandedEventArgs { Index = index, IsExpanded = true });
        }
        ExpandedIndices = Items.Select((it, i) => (it, i)).Where(p => _open.Contains(p.it)).Select(p => p.i).ToArray();
        await ExpandedIndicesChanged.InvokeAsync(ExpandedIndices);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-accordion", CssClass));
        AddAttributes(builder, 2);
        RenderChildTags(builder, 3, ChildContent);
        foreach (var item in Items)
        {
            var open = _open.Contains(item);
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", open ? "e-acrdn-item e-expand-state" : "e-acrdn-item");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "e-acrdn-header");
            builder.AddAttribute(14, "role", "button");
            builder.AddAttribute(15, "aria-expanded", open ? "true" : "false");
            builder.AddAttribute(16, "style", "cursor:pointer");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(item)));
            if (item.HeaderTemplate != null) builder.AddContent(18, item.HeaderTemplate);
            else builder.AddContent(19, item.Header);
            builder.CloseElement();
            if (open)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "e-acrdn-panel");
                builder.AddContent(22, item.ContentTemplate);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

public class AccordionItems : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>An item of the accordion it sits in.</summary>
public class AccordionItem : SfChildTag
{
    [Parameter] public RenderFragment? ContentTemplate { get; set; }
    [Parameter] public bool Expanded { get; set; }
    [Parameter] public string? Header { get; set; }
    [Parameter] public RenderFragment? HeaderTemplate { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is not SfAccordion accordion) return;
        if (!accordion.Items.Contains(this)) accordion.Items.Add(this);
        accordion.ItemGiven(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfAccordion)?.Items.Remove(this);
}

/// <summary>The events of the accordion it sits in.</summary>
public class AccordionEvents : SfChildTag
{
    [Parameter] public EventCallback<CollapsedEventArgs> Collapsed { get; set; }
    [Parameter] public EventCallback<ExpandedEventArgs> Expanded { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfAccordion accordion) accordion.Events = this;
    }
}

/// <summary>A trail of links.</summary>
public class SfBreadcrumb : SfBaseComponent
{
    internal readonly List<BreadcrumbItem> Items = new();

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", JoinClass("e-breadcrumb", CssClass));
        builder.AddAttribute(2, "aria-label", "breadcrumb");
        AddAttributes(builder, 3);
        RenderChildTags(builder, 4, ChildContent);
        builder.OpenElement(10, "ol");
        builder.AddAttribute(11, "style", "display:flex;gap:6px;list-style:none;margin:0;padding:0");
        for (var i = 0; i < Items.Count; i++)
        {
            var item = Items[i];
            builder.OpenElement(12, "li");
            if (i > 0) builder.AddContent(13, "/ ");
            if (!string.IsNullOrEmpty(item.IconCss))
            {
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", item.IconCss);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(item.Url) && i < Items.Count - 1)
            {
                builder.OpenElement(16, "a");
                builder.AddAttribute(17, "href", item.Url);
                builder.AddContent(18, item.Text);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(19, item.Text);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class BreadcrumbItems : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A link of the breadcrumb it sits in.</summary>
public class BreadcrumbItem : SfChildTag
{
    [Parameter] public string? IconCss { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Url { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfBreadcrumb breadcrumb && !breadcrumb.Items.Contains(this)) breadcrumb.Items.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfBreadcrumb)?.Items.Remove(this);
}

/// <summary>A bar across the top of a page holding its content.</summary>
public class SfAppBar : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// This stub ignores ColorMode, while the library's app bar takes its colour scheme from it.
    /// </summary>
    [Parameter] public AppBarColor ColorMode { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool IsSticky { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", JoinClass("e-appbar", CssClass));
        builder.AddAttribute(2, "style", "display:flex;align-items:center" + (IsSticky ? ";position:sticky;top:0" : ""));
        AddAttributes(builder, 3);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
