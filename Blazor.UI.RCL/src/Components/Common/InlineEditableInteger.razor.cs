/*
 * Shows an int as text with a prefix and suffix, and swaps it for a numeric textbox with check and
 * close buttons on click. StartEdit copies Value into editValue. The textbox writes each change
 * back through its ValueChanged callback. SaveEdit passes editValue to OnSave, and CancelEdit
 * resets it. Min, Max, Step, Format and ShowSpinButton are forwarded only to the textbox. Value is
 * never changed here, so the displayed text updates only when the parent supplies a new Value.
 */
using System.Linq.Expressions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Common;

public class InlineEditableInteger : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<InlineEditableInteger> localizer { get; set; } = default!;

    [Parameter]
    public string Placeholder { get; set; } = "";

    /// <summary>
    /// The defaults give the textbox a range of 1 to 100. Value itself is not checked against this
    /// range, so a Value of 0 still displays as 0.
    /// </summary>
    [Parameter]
    public int Min { get; set; } = 1;

    [Parameter]
    public int Max { get; set; } = 100;

    [Parameter]
    public int Step { get; set; } = 1;

    [Parameter]
    public string Format { get; set; } = "N0";

    [Parameter]
    public string TextClass { get; set; } = "";

    [Parameter]
    public string Prefix { get; set; } = "";

    [Parameter]
    public string Suffix { get; set; } = "";

    [Parameter]
    public bool ShowSpinButton { get; set; } = true;

    [Parameter]
    public int Value { get; set; }

    [Parameter]
    public EventCallback<int> OnSave { get; set; }

    private bool IsEditing { get; set; } = false;
    private bool isHovered { get; set; } = false;
    private int editValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-integer relative");
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

        if (IsEditing)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-1.5");
            // Clicks inside the editor are stopped here so they do not bubble to elements that
            // contain this component.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            builder.OpenComponent<SfNumericTextBox<int>>(7);
            builder.AddComponentParameter(8, "Min", Min);
            builder.AddComponentParameter(9, "Max", Max);
            builder.AddComponentParameter(10, "Step", Step);
            builder.AddComponentParameter(11, "Format", Format);
            builder.AddComponentParameter(12, "ShowSpinButton", ShowSpinButton);
            builder.AddComponentParameter(13, "CssClass", "am-select-control am-select-control--compact !w-24");
            builder.AddComponentParameter(14, "Placeholder", Placeholder);
            builder.AddComponentParameter(15, "Value", editValue);
            // Every keystroke or spin writes straight into editValue. A Save therefore sends
            // whatever the box last reported.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { editValue = value; }));
            // Together with Value and ValueChanged, this completes the trio that @bind-Value would
            // generate, which lets the textbox identify the field it is bound to.
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<int>>)(() => editValue));
            builder.CloseComponent();

            builder.AddMarkupContent(18, "\n            ");
            builder.OpenComponent<SfButton>(19);
            builder.AddComponentParameter(20, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(21, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(23, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.AddMarkupContent(24, "\n            ");
            builder.OpenComponent<SfButton>(25);
            builder.AddComponentParameter(26, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(27, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddComponentParameter(29, "aria-label", localizer["Cancel"]);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "inline-flex min-h-[1.55rem] items-center gap-1 cursor-pointer px-1 py-0 transition-colors hover:bg-transparent dark:hover:bg-transparent");
            // Only the display div starts editing, so clicks inside the open editor never restart
            // it.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", TextClass);
            builder.AddContent(35, GetDisplayText());
            builder.CloseElement();

            if (isHovered)
            {
                builder.AddMarkupContent(36, "<span class=\"e-icons e-edit text-[10px] text-slate-300\"></span>");
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The text is built from Value with ToString, without Format or group separators. For example,
    /// Prefix "x", Value 1500 and Suffix " pcs" give "x1500 pcs".
    /// </summary>
    private string GetDisplayText()
    {
        var number = Value.ToString();
        return Prefix + number + Suffix;
    }

    private void StartEdit()
    {
        // Opening the editor always reloads from Value, which discards any unsaved number from an
        // earlier edit.
        editValue = Value;
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // Edit mode is turned off before the callback is awaited, so the text view returns even if
        // the parent's handler is slow or throws.
        IsEditing = false;
        if (OnSave.HasDelegate)
        {
            await OnSave.InvokeAsync(editValue);
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        // Resetting here keeps a cancelled number out of editValue, although StartEdit reloads it
        // anyway.
        editValue = Value;
    }
}
