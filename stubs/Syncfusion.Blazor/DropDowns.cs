// Stand-in for the Syncfusion.Blazor package, which no registry serves: the DropDowns namespace.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AspNetChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;

namespace Syncfusion.Blazor.DropDowns;

public enum VisualMode { Default, Box, CheckBox }

/// <summary>What a drop-down reports when its value is changed.</summary>
public class ChangeEventArgs<TValue, TItem>
{
    public TValue Value { get; set; } = default!;
    public TValue PreviousValue { get; set; } = default!;
    public TItem ItemData { get; set; } = default!;
    public TItem PreviousItemData { get; set; } = default!;
    public bool IsInteracted { get; set; }
}

/// <summary>What a drop-down reports when an item is chosen, before its value changes.</summary>
public class SelectEventArgs<TItem>
{
    public TItem ItemData { get; set; } = default!;
    public bool IsInteracted { get; set; }
    public bool Cancel { get; set; }
}

public class ListBoxKeyDownEventArgs
{
    public bool PreventDefaultAction { get; set; }
}

public class ActionBeginEventArgs
{
    public bool Cancel { get; set; }
}

/// <summary>Field settings, templates and events that tags hand to the list they sit in.</summary>
internal interface IListHost
{
    void SetFields(string? text, string? value);
}

internal interface IListTemplateHost<TItem>
{
    void SetTemplates(RenderFragment<TItem>? item, RenderFragment<TItem>? value, RenderFragment? footer);
}

internal interface IListEventHost<TValue, TItem>
{
    void SetEvents(EventCallback<ChangeEventArgs<TValue, TItem>> valueChange, EventCallback<SelectEventArgs<TItem>> select);
}

/// <summary>
/// A list of DataSource items shown by the field settings (Text, Value). One item is chosen; its Value field
/// (or the item itself when there is none) becomes Value, and ValueChange reports the chosen item.
/// </summary>
public abstract class SfListBase<TValue, TItem> : SfBaseComponent, IListHost, IListTemplateHost<TItem>, IListEventHost<TValue, TItem>
{
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public FilterType FilterType { get; set; }
    /// <summary>
    /// FloatLabelType is never read, so the placeholder never floats as a label the way it does in
    /// Syncfusion.
    /// </summary>
    [Parameter] public Syncfusion.Blazor.Inputs.FloatLabelType FloatLabelType { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? PopupHeight { get; set; }
    [Parameter] public string? PopupWidth { get; set; }
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public double ZIndex { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

    protected string? TextField;
    protected string? ValueField;
    protected RenderFragment<TItem>? ItemTemplateFromTag;
    protected RenderFragment<TItem>? ValueTemplate;
    protected RenderFragment? FooterTemplate;
    private EventCallback<ChangeEventArgs<TValue, TItem>> _tagValueChange;
    private EventCallback<SelectEventArgs<TItem>> _tagSelect;

    protected bool IsOpen;
    protected string FilterText = string.Empty;

    void IListHost.SetFields(string? text, string? value) { TextField = text; ValueField = value; }

    void IListTemplateHost<TItem>.SetTemplates(RenderFragment<TItem>? item, RenderFragment<TItem>? value, RenderFragment? footer)
    {
        ItemTemplateFromTag = item;
        ValueTemplate = value;
        FooterTemplate = footer;
    }

    void IListEventHost<TValue, TItem>.SetEvents(EventCallback<ChangeEventArgs<TValue, TItem>> valueChange, EventCallback<SelectEventArgs<TItem>> select)
    {
        _tagValueChange = valueChange;
        _tagSelect = select;
    }

    protected virtual RenderFragment<TItem>? ItemTemplateOrTag => ItemTemplateFromTag;

    protected IEnumerable<TItem> Items => DataSource ?? Enumerable.Empty<TItem>();

    protected string ItemText(TItem item) => DataField.Text(item, TextField ?? ValueField);

    protected object? ItemValue(TItem item)
    {
        if (string.IsNullOrEmpty(ValueField) || item == null || item.GetType().GetProperty(ValueField.Split('.')[0]) == null) return item;
        return DataField.Get(item, ValueField);
    }

    protected static T ConvertTo<T>(object? value)
    {
        if (value is T typed) return typed;
        if (value == null) return default!;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type == typeof(string)) return (T)(object)(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        if (type.IsEnum) return (T)Enum.Parse(type, value.ToString()!, true);
        if (type == typeof(Guid)) return (T)(object)Guid.Parse(value.ToString()!);
        return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    protected IEnumerable<TItem> FilteredItems()
    {
        if (string.IsNullOrWhiteSpace(FilterText)) return Items;
        // The Contains test is always tried first, so a StartsWith filter also keeps items that
        // merely contain the text. For example, typing "an" keeps "Banana", unlike Syncfusion,
        // where StartsWith keeps only items that begin with the typed text.
        return Items.Where(i => ItemText(i).Contains(FilterText.Trim(), StringComparison.CurrentCultureIgnoreCase)
            || (FilterType != FilterType.Contains && ItemText(i).StartsWith(FilterText.Trim(), StringComparison.CurrentCultureIgnoreCase)));
    }

    protected TItem? FindItem(TValue value) => Items.FirstOrDefault(i => Equals(ItemValue(i), value) || Equals(ConvertSafe(ItemValue(i)), value));

    private static TValue? ConvertSafe(object? value)
    {
        try { return ConvertTo<TValue>(value); } catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException) { return default; }
    }

    /// <summary>Makes the item the chosen one and raises the events.</summary>
    public async Task SelectItemAsync(TItem? item, bool interacted = true)
    {
        var select = new SelectEventArgs<TItem> { ItemData = item!, IsInteracted = interacted };
        await _tagSelect.InvokeAsync(select);
        if (select.Cancel) return;
        var previous = Value;
        var previousItem = FindItem(previous);
        var next = item == null ? default! : ConvertTo<TValue>(ItemValue(item));
        Value = next;
        IsOpen = false;
        FilterText = string.Empty;
        await ValueChanged.InvokeAsync(next);
        var args = new ChangeEventArgs<TValue, TItem> { Value = next, PreviousValue = previous, ItemData = item!, PreviousItemData = previousItem!, IsInteracted = interacted };
        await ValueChange.InvokeAsync(args);
        await _tagValueChange.InvokeAsync(args);
    }

    /// <summary>Draws the list again from its data source.</summary>
    public Task RefreshDataAsync()
    {
        StateHasChanged();
        return Task.CompletedTask;
    }

    protected virtual void RenderSelection(RenderTreeBuilder builder)
    {
        var item = FindItem(Value);
        var hasValue = item != null && !Equals(Value, default(TValue));
        if (hasValue && ValueTemplate != null) builder.AddContent(0, ValueTemplate(item!));
        else if (hasValue && ItemTemplateOrTag != null && string.IsNullOrEmpty(TextField)) builder.AddContent(1, ItemTemplateOrTag(item!));
        else if (hasValue) builder.AddContent(2, ItemText(item!));
        else if (!Equals(Value, default(TValue))) builder.AddContent(3, Value is TItem valueItem ? ItemText(valueItem) : Value?.ToString());
        else builder.AddContent(4, Placeholder);
    }

    protected virtual bool IsChosen(TItem item) => Equals(ItemValue(item), Value) || Equals(ConvertSafe(ItemValue(item)), Value);

    protected virtual Task ChooseAsync(TItem item) => SelectItemAsync(item);

    protected virtual bool ShowFilter => AllowFiltering;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-ddl", CssClass));
        builder.AddAttribute(2, "style", "position:relative;display:inline-block;" + (string.IsNullOrEmpty(Width) ? "" : "width:" + Width));
        AddAttributes(builder, 3);

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "e-input");
        builder.AddAttribute(7, "disabled", !Enabled);
        builder.AddAttribute(8, "style", "width:100%;text-align:left");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IsOpen = !IsOpen));
        builder.AddContent(10, (RenderFragment)RenderSelection);
        builder.CloseElement();

        if (ShowClearButton && Enabled && !Equals(Value, default(TValue)))
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "e-clear-icon");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItemAsync(default)));
            builder.AddContent(15, "×");
            builder.CloseElement();
        }

        if (IsOpen && Enabled)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "e-popup");
            builder.AddAttribute(22, "style", $"position:absolute;left:0;top:100%;background:Canvas;border:1px solid GrayText;overflow:auto;"
                + $"z-index:{(ZIndex > 0 ? ZIndex : 1000).ToString(CultureInfo.InvariantCulture)};max-height:{PopupHeight ?? "300px"};"
                + (string.IsNullOrEmpty(PopupWidth) ? "min-width:100%" : "width:" + PopupWidth));
            if (ShowFilter)
            {
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "class", "e-input e-filter");
                builder.AddAttribute(25, "placeholder", FilterPlaceholder);
                builder.AddAttribute(26, "value", FilterText);
                builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => FilterText = e.Value?.ToString() ?? string.Empty));
                builder.CloseElement();
            }
            builder.OpenElement(28, "ul");
            builder.AddAttribute(29, "role", "listbox");
            builder.AddAttribute(30, "style", "list-style:none;margin:0;padding:0");
            foreach (var item in FilteredItems())
            {
                builder.OpenElement(31, "li");
                builder.AddAttribute(32, "role", "option");
                builder.AddAttribute(33, "aria-selected", IsChosen(item) ? "true" : "false");
                builder.AddAttribute(34, "style", "cursor:pointer;padding:2px 6px" + (IsChosen(item) ? ";font-weight:bold" : ""));
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(item)));
                if (ItemTemplateOrTag != null) builder.AddContent(36, ItemTemplateOrTag(item));
                else builder.AddContent(37, ItemText(item));
                builder.CloseElement();
            }
            builder.CloseElement();
            if (FooterTemplate != null) builder.AddContent(38, FooterTemplate);
            builder.CloseElement();
        }
        builder.CloseElement();
        RenderChildTags(builder, 40, ChildContent);
    }

    protected virtual string? FilterPlaceholder => null;
}

/// <summary>A drop-down list.</summary>
public class SfDropDownList<TValue, TItem> : SfListBase<TValue, TItem>
{
    [Parameter] public string? FilterBarPlaceholder { get; set; }
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }

    protected override RenderFragment<TItem>? ItemTemplateOrTag => ItemTemplate ?? ItemTemplateFromTag;
    protected override string? FilterPlaceholder => FilterBarPlaceholder;
}

/// <summary>A drop-down list whose box is typed into to filter the items.</summary>
public class SfComboBox<TValue, TItem> : SfListBase<TValue, TItem>
{
    /// <summary>
    /// AllowCustom is never read. Only DataSource items can be chosen, unlike Syncfusion's combo
    /// box, which takes typed text as its value when AllowCustom is true.
    /// </summary>
    [Parameter] public bool AllowCustom { get; set; } = true;
    [Parameter] public EventCallback<object> Created { get; set; }

    /// <summary>
    /// Typing goes into a filter box inside the open popup, not into the combo box's own input as
    /// it does in Syncfusion.
    /// </summary>
    protected override bool ShowFilter => true;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) await Created.InvokeAsync(null);
    }
}

/// <summary>A list from which several items are chosen; Value holds the chosen items' Value fields.</summary>
public class SfMultiSelect<TValue, TItem> : SfListBase<TValue, TItem>
{
    /// <summary>
    /// Mode is never read, so chosen items always show as chips and CheckBox mode draws no check
    /// boxes, unlike Syncfusion.
    /// </summary>
    [Parameter] public VisualMode Mode { get; set; }

    private static Type ElementType => typeof(TValue).IsArray ? typeof(TValue).GetElementType()!
        : typeof(TValue).IsGenericType ? typeof(TValue).GetGenericArguments()[0] : typeof(object);

    private List<object?> ChosenValues => Value is IEnumerable values && Value is not string ? values.Cast<object?>().ToList() : new List<object?>();

    protected override bool IsChosen(TItem item) => ChosenValues.Any(v => Equals(v, ItemValue(item)));

    protected override async Task ChooseAsync(TItem item)
    {
        var chosen = ChosenValues;
        var value = ItemValue(item);
        var index = chosen.FindIndex(v => Equals(v, value));
        if (index >= 0) chosen.RemoveAt(index); else chosen.Add(value);
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ElementType))!;
        foreach (var v in chosen) list.Add(v);
        object next = typeof(TValue).IsArray ? list.GetType().GetMethod("ToArray")!.Invoke(list, null)! : list;
        var previous = Value;
        Value = (TValue)next;
        await ValueChanged.InvokeAsync(Value);
        // A multi-select choice raises only ValueChanged and ValueChange. Any select or tag event
        // handlers stored through SetEvents are not invoked here.
        await ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { Value = Value, PreviousValue = previous, ItemData = item, IsInteracted = true });
    }

    protected override void RenderSelection(RenderTreeBuilder builder)
    {
        var chosen = Items.Where(IsChosen).ToList();
        if (chosen.Count == 0) { builder.AddContent(0, Placeholder); return; }
        foreach (var item in chosen)
        {
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "e-chip");
            builder.AddContent(3, ItemText(item));
            builder.CloseElement();
            builder.AddContent(4, " ");
        }
    }
}

/// <summary>A list shown open; its items are drawn by the item template.</summary>
public class SfListBox<TValue, TItem> : SfListBase<TValue, TItem>
{
    internal EventCallback<ListBoxKeyDownEventArgs> ItemKeyDown;
    internal EventCallback<ActionBeginEventArgs> ActionBegin;

    /// <summary>
    /// Enabled is not read and no item is marked as chosen, unlike Syncfusion's list box, which
    /// marks selected items and can be disabled.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", JoinClass("e-listbox", CssClass));
        builder.AddAttribute(2, "role", "listbox");
        AddAttributes(builder, 3);
        foreach (var item in Items)
        {
            builder.OpenElement(4, "li");
            builder.AddAttribute(5, "tabindex", 0);
            // The args carry nothing about the key or the item, and a PreventDefaultAction set by
            // the handler is never read.
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, () => ItemKeyDown.InvokeAsync(new ListBoxKeyDownEventArgs())));
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                var args = new ActionBeginEventArgs();
                await ActionBegin.InvokeAsync(args);
                if (!args.Cancel) await SelectItemAsync(item);
            }));
            if (ItemTemplateOrTag != null) builder.AddContent(8, ItemTemplateOrTag(item));
            else builder.AddContent(9, ItemText(item));
            builder.CloseElement();
        }
        builder.CloseElement();
        RenderChildTags(builder, 10, ChildContent);
    }
}

/// <summary>Names the item properties that give each item's text and value.</summary>
public abstract class ListFieldSettingsBase : SfChildTag
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Value { get; set; }

    protected override void Register(SfBaseComponent owner) => (owner as IListHost)?.SetFields(Text, Value);
}

public class DropDownListFieldSettings : ListFieldSettingsBase { }
public class ComboBoxFieldSettings : ListFieldSettingsBase { }
public class MultiSelectFieldSettings : ListFieldSettingsBase { }
public class ListBoxFieldSettings : ListFieldSettingsBase { }

/// <summary>Templates that draw the items, the chosen value and the foot of the list.</summary>
public abstract class ListTemplatesBase<TItem> : SfChildTag
{
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }

    protected virtual RenderFragment<TItem>? ValueTemplateOrNull => null;
    protected virtual RenderFragment? FooterTemplateOrNull => null;

    protected override void Register(SfBaseComponent owner) =>
        (owner as IListTemplateHost<TItem>)?.SetTemplates(ItemTemplate, ValueTemplateOrNull, FooterTemplateOrNull);

    protected override void Unregister(SfBaseComponent owner) => (owner as IListTemplateHost<TItem>)?.SetTemplates(null, null, null);
}

public class DropDownListTemplates<TItem> : ListTemplatesBase<TItem>
{
    [Parameter] public RenderFragment<TItem>? ValueTemplate { get; set; }
    [Parameter] public RenderFragment? FooterTemplate { get; set; }

    protected override RenderFragment<TItem>? ValueTemplateOrNull => ValueTemplate;
    protected override RenderFragment? FooterTemplateOrNull => FooterTemplate;
}

public class ComboBoxTemplates<TItem> : ListTemplatesBase<TItem> { }
public class MultiSelectTemplates<TItem> : ListTemplatesBase<TItem> { }
public class ListBoxTemplates<TItem> : ListTemplatesBase<TItem> { }

/// <summary>The events of the drop-down list it sits in.</summary>
public class DropDownListEvents<TValue, TItem> : SfChildTag
{
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }
    [Parameter] public EventCallback<SelectEventArgs<TItem>> OnValueSelect { get; set; }

    protected override void Register(SfBaseComponent owner) => (owner as IListEventHost<TValue, TItem>)?.SetEvents(ValueChange, OnValueSelect);

    protected override void Unregister(SfBaseComponent owner) => (owner as IListEventHost<TValue, TItem>)?.SetEvents(default, default);
}

/// <summary>The events of the combo box it sits in.</summary>
public class ComboBoxEvents<TValue, TItem> : SfChildTag
{
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

    /// <summary>
    /// No select callback is passed, so a combo box tag can report value changes but not
    /// selections.
    /// </summary>
    protected override void Register(SfBaseComponent owner) => (owner as IListEventHost<TValue, TItem>)?.SetEvents(ValueChange, default);
}

/// <summary>The events of the list box it sits in.</summary>
public class ListBoxEvents<TValue, TItem> : SfChildTag
{
    [Parameter] public EventCallback<ListBoxKeyDownEventArgs> ListBoxItemKeyDown { get; set; }
    [Parameter] public EventCallback<ActionBeginEventArgs> OnActionBegin { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfListBox<TValue, TItem> box)
        {
            box.ItemKeyDown = ListBoxItemKeyDown;
            box.ActionBegin = OnActionBegin;
        }
    }
}
