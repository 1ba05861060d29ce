// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Buttons namespace.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons;

/// <summary>What a check box, switch or radio button reports when it is changed.</summary>
public class ChangeEventArgs<TChecked>
{
    public TChecked Checked { get; set; } = default!;
}

/// <summary>
/// Search is the only member here, while Syncfusion's IconName covers its whole icon set.
/// </summary>
public enum IconName { Search }

/// <summary>A plain button that raises OnClick.</summary>
public class SfButton : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Content { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool IsDisabled { get; set; }
    [Parameter] public string? IconCss { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Type { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", string.IsNullOrEmpty(Type) ? "button" : Type.ToLowerInvariant());
        builder.AddAttribute(2, "class", JoinClass(IsPrimary ? "e-btn e-primary" : "e-btn", CssClass));
        AddAttributes(builder, 3);
        if (!string.IsNullOrEmpty(Title)) builder.AddAttribute(4, "title", Title);
        builder.AddAttribute(5, "disabled", Disabled || IsDisabled);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick.InvokeAsync(e)));
        if (!string.IsNullOrEmpty(IconCss))
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "e-btn-icon " + IconCss);
            builder.CloseElement();
        }
        if (ChildContent != null) builder.AddContent(9, ChildContent);
        else builder.AddContent(10, Content);
        builder.CloseElement();
    }
}

/// <summary>Shared part of the check box, switch and radio button: a checked state bound two ways.</summary>
public abstract class SfCheckedBase<TChecked> : SfBaseComponent
{
    [Parameter] public TChecked Checked { get; set; } = default!;
    [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }
    [Parameter] public Expression<Func<TChecked>>? CheckedExpression { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TChecked>> ValueChange { get; set; }

    protected async Task SetCheckedAsync(TChecked value)
    {
        Checked = value;
        await CheckedChanged.InvokeAsync(value);
        await ValueChange.InvokeAsync(new ChangeEventArgs<TChecked> { Checked = value });
    }

    protected static bool IsOn(object? value) => value is true;

    protected static TChecked FromBool(bool value) => (TChecked)(object)value;

    protected void RenderInput(RenderTreeBuilder builder, string rootClass, string inputType, bool isChecked, Func<Task> onChange, string? name = null)
    {
        // An onchange the caller passed runs after the component's own handling.
        Attributes.TryGetValue("onchange", out var callerOnChange);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", JoinClass(rootClass, CssClass));
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", inputType);
        if (name != null) builder.AddAttribute(4, "name", name);
        AddAttributes(builder, 5);
        builder.AddAttribute(6, "checked", isChecked);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
        {
            await onChange();
            await InvokeHandlerAsync(callerOnChange, e);
        }));
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(8, "span");
            builder.AddContent(9, Label);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>A check box with two-way Checked (or Value) binding and a ValueChange event.</summary>
public class SfCheckBox<TChecked> : SfCheckedBase<TChecked>
{
    [Parameter] public bool Indeterminate { get; set; }
    [Parameter] public TChecked Value { get; set; } = default!;
    [Parameter] public EventCallback<TChecked> ValueChanged { get; set; }

    private bool BoundByValue => ValueChanged.HasDelegate && !CheckedChanged.HasDelegate;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Indeterminate only adds a CSS class and no click clears it. In Syncfusion, changing the
        // check box ends the indeterminate state.
        var isChecked = IsOn(BoundByValue ? Value : Checked);
        RenderInput(builder, Indeterminate ? "e-checkbox-wrapper e-indeterminate" : "e-checkbox-wrapper", "checkbox", isChecked, async () =>
        {
            var value = FromBool(!isChecked);
            if (BoundByValue)
            {
                Value = value;
                await ValueChanged.InvokeAsync(value);
            }
            await SetCheckedAsync(value);
        });
    }
}

/// <summary>An on/off switch with two-way Checked binding.</summary>
public class SfSwitch<TChecked> : SfCheckedBase<TChecked>
{
    [Parameter] public string? OffLabel { get; set; }
    [Parameter] public string? OnLabel { get; set; }
    [Parameter] public bool ShowTooltip { get; set; }
    [Parameter] public string? Title { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var isChecked = IsOn(Checked);
        var title = Title ?? (ShowTooltip ? (isChecked ? OnLabel : OffLabel) : null);
        if (title != null) Attributes["title"] = title;
        var label = Label;
        // OnLabel and OffLabel stand in for the label text beside the input. In Syncfusion they
        // are drawn inside the switch bar itself.
        if (label == null && (OnLabel != null || OffLabel != null)) Label = isChecked ? OnLabel : OffLabel;
        RenderInput(builder, "e-switch-wrapper", "checkbox", isChecked, () => SetCheckedAsync(FromBool(!isChecked)));
        Label = label;
    }
}

/// <summary>A radio button: Checked holds the group's chosen value; choosing this one sets it to Value.</summary>
public class SfRadioButton<TChecked> : SfCheckedBase<TChecked>
{
    [Parameter] public string? Name { get; set; }
    [Parameter] public TChecked Value { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var isChecked = EqualityComparer<TChecked>.Default.Equals(Checked, Value);
        RenderInput(builder, "e-radio-wrapper", "radio", isChecked, () => SetCheckedAsync(Value), Name);
    }
}

/// <summary>A chip list: its own content and the chips its ChipItems tag lists.</summary>
public class SfChip : SfBaseComponent
{
    internal readonly List<ChipItem> Items = new();

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-chip-list", CssClass));
        AddAttributes(builder, 2);
        RenderChildTags(builder, 3, ChildContent);
        // Each chip is just a span holding its text. Syncfusion chips also support selection,
        // deletion and icons, and none of that exists here.
        foreach (var item in Items)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "e-chip " + item.CssClass);
            builder.AddContent(12, item.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

public class ChipItems : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

public class ChipItem : SfChildTag
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Text { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfChip chip && !chip.Items.Contains(this)) chip.Items.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfChip)?.Items.Remove(this);
}

/// <summary>An icon from the icon font, by name.</summary>
public class SfIcon : SfBaseComponent
{
    [Parameter] public IconName Name { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", JoinClass("e-icons e-" + Name.ToString().ToLowerInvariant(), null));
        AddAttributes(builder, 2);
        builder.CloseElement();
    }
}
