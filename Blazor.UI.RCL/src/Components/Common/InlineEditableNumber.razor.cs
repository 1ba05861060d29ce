/*
 * Shows a non-nullable double as formatted text with prefix and suffix, and on click swaps in a
 * Syncfusion numeric text box with save and cancel buttons. StartEdit copies Value into editValue,
 * the text box edits only that copy, and SaveEdit sends it to OnSave. Value is never assigned
 * here, so the shown number changes only when the parent passes the saved value back. Min, Max,
 * Step and Format are forwarded to the text box, whose range defaults to 0 through 360 with spin
 * buttons off.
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

/// <summary>
/// Inline editor for numeric values with min/max/step/format and unit prefix/suffix.
/// </summary>
public class InlineEditableNumber : ApplicationComponentBase
{
    [Parameter] public double Value { get; set; }
    /// <summary>
    /// Min and Max reach only the editor; the display formats Value as given, even when it lies
    /// outside this range.
    /// </summary>
    [Parameter] public double Min { get; set; } = 0;
    [Parameter] public double Max { get; set; } = 360;
    [Parameter] public string Placeholder { get; set; } = "";
    [Parameter] public double Step { get; set; } = 0.01;
    [Parameter] public string Format { get; set; } = "F2";
    [Parameter] public string TextClass { get; set; } = "";
    [Parameter] public string Prefix { get; set; } = "";
    [Parameter] public string Suffix { get; set; } = "";
    /// <summary>
    /// Appended to the text box's fixed CSS classes to set its width.
    /// </summary>
    [Parameter] public string EditorWidthClass { get; set; } = "!w-24";
    [Parameter] public bool ShowSpinButton { get; set; } = false;
    [Parameter] public EventCallback<double> OnSave { get; set; }
    [Inject] private IStringLocalizer<InlineEditableNumber> localizer { get; set; } = default!;

    private bool IsEditing { get; set; } = false;
    /// <summary>
    /// Working copy of the number while editing; as a plain double, the value handed to OnSave is
    /// always a number.
    /// </summary>
    private double editValue;
    private bool isHovered = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-number relative");
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = true));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = false));

        if (IsEditing)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-1.5");
            // Keeps clicks inside the editor from reaching onclick handlers on ancestor elements.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            builder.OpenComponent<SfNumericTextBox<double>>(7);
            builder.AddComponentParameter(8, "Min", Min);
            builder.AddComponentParameter(9, "Max", Max);
            builder.AddComponentParameter(10, "Step", Step);
            builder.AddComponentParameter(11, "Format", Format);
            builder.AddComponentParameter(12, "ShowSpinButton", ShowSpinButton);
            builder.AddComponentParameter(13, "CssClass", "am-select-control am-select-control--compact " + EditorWidthClass);
            builder.AddComponentParameter(14, "Placeholder", Placeholder);
            builder.AddComponentParameter(15, "Value", editValue);
            // ValueChanged and ValueExpression bind the text box two-way to editValue, not to
            // Value.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<double>(this, value => editValue = value));
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<double>>)(() => editValue));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(18);
            builder.AddComponentParameter(19, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(20, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(22, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(23);
            builder.AddComponentParameter(24, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(25, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddComponentParameter(27, "aria-label", localizer["Cancel"]);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "inline-flex min-h-[1.55rem] cursor-pointer items-center gap-1 px-1 py-0 transition-colors hover:bg-transparent dark:hover:bg-transparent");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", TextClass);
            builder.AddContent(33, GetDisplayText());
            builder.CloseElement();

            if (isHovered)
            {
                builder.AddMarkupContent(34, "<span class=\"e-icons e-edit text-[10px] text-slate-300\"></span>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetDisplayText()
    {
        // Prefix and Suffix are always added, since there is no empty-value case. Value 12.5 with
        // Format "F2", Prefix "" and Suffix " m" gives "12.50 m" in the current culture's number
        // format.
        var formattedValue = Value.ToString(Format);
        return Prefix + formattedValue + Suffix;
    }

    private void StartEdit()
    {
        // Each edit starts from the current parameter, discarding whatever an earlier edit left in
        // editValue.
        editValue = Value;
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // Editing ends before OnSave is awaited, so the display shows Value until the parent
        // updates it; without a handler the edit is lost.
        IsEditing = false;
        if (OnSave.HasDelegate)
        {
            await OnSave.InvokeAsync(editValue);
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        // Cancel restores the working copy to Value, so nothing reaches OnSave.
        editValue = Value;
    }
}
