/*
 * Shows a numeric priority as a coloured round badge that turns into an inline number editor when
 * clicked. StartEdit copies Priority into editValue and sets IsEditing. BuildRenderTree then
 * renders an SfNumericTextBox bound to editValue, with save and cancel buttons, in place of the
 * badge. SaveEdit passes an in-range value to the parent through OnSave, and CancelEdit discards
 * it. Priority is never written here, so the badge shows a new number only after the parent passes
 * it back.
 */
using System.Linq.Expressions;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Editable priority display with pencil icon for inline editing
/// </summary>
public class InlineEditablePriority : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Value shown in the badge and the starting value of every edit; this component only reads it.
    /// </summary>
    [Parameter] public int Priority { get; set; }
    [Parameter] public string EditorWidthClass { get; set; } = "!w-24";
    [Parameter] public bool ShowSpinButton { get; set; } = true;
    /// <summary>
    /// Receives the edited value after a successful save; when no delegate is bound, saving only
    /// closes the editor.
    /// </summary>
    [Parameter] public EventCallback<int> OnSave { get; set; }
    [Parameter] public bool Compact { get; set; }

    private bool IsEditing { get; set; }
    private bool isHovered { get; set; }
    /// <summary>
    /// Working copy edited by the numeric box, kept apart from Priority so that cancelling can drop
    /// changes.
    /// </summary>
    private int editValue;

    /// <summary>
    /// Each sequence number is fixed per call site so Blazor's diffing can match nodes between
    /// renders; the editing and display branches use separate numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-priority relative");
        // The mouse-over and mouse-out handlers only flip isHovered; the display branch reads it
        // to decide whether to draw the pencil icon.
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

        if (IsEditing)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-1.5");
            // Stops clicks inside the editor from bubbling up to click handlers on ancestor
            // elements.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            builder.OpenComponent<SfNumericTextBox<int>>(7);
            builder.AddComponentParameter(8, "Min", 1);
            builder.AddComponentParameter(9, "Max", 99);
            builder.AddComponentParameter(10, "ShowSpinButton", ShowSpinButton);
            builder.AddComponentParameter(11, "CssClass", "am-select-control am-select-control--compact " + EditorWidthClass);
            builder.AddComponentParameter(12, "Placeholder", "1-99");
            builder.AddComponentParameter(13, "Value", editValue);
            // Value, ValueChanged and ValueExpression together form the same two-way binding to
            // editValue that @bind-Value would produce.
            builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { editValue = value; }));
            builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<int>>)(() => editValue));
            builder.CloseComponent();

            builder.AddMarkupContent(16, "\n            ");

            builder.OpenComponent<SfButton>(17);
            builder.AddComponentParameter(18, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(19, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(21, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.AddMarkupContent(22, "\n            ");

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
            builder.AddAttribute(29, "class", GetContainerClass());
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", GetBadgeClass());
            builder.AddAttribute(33, "style", "background-color: " + GetPriorityColor() + "; color: white;");
            builder.AddContent(34, Priority);
            builder.CloseElement();

            if (isHovered)
            {
                builder.AddMarkupContent(35, "<span class=\"e-icons e-edit text-xs text-slate-300\"></span>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void StartEdit()
    {
        // Seeding from Priority each time means a value left over from an earlier edit never
        // carries into the next one.
        editValue = Priority;
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // Out-of-range values such as 0 or 120 leave the editor open and skip OnSave, so the user
        // must correct the value or cancel.
        if (editValue >= 1 && editValue <= 99) // Validate priority range
        {
            // Edit mode closes before OnSave is awaited, and the badge keeps the old Priority
            // until the parent supplies a new one.
            IsEditing = false;
            if (OnSave.HasDelegate)
            {
                await OnSave.InvokeAsync(editValue);
            }
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        editValue = Priority; // Reset to original value
    }

    private string GetPriorityColor()
    {
        // Arms are tried top to bottom, so each one catches only values above the previous bound.
        // Priority 30 fails <= 10 and <= 25 and lands in the <= 75 arm, giving blue. Values below
        // 1 also fall into the first arm.
        return Priority switch
        {
            <= 10 => "#dc2626", // red for critical (1-10)
            <= 25 => "#ea580c", // orange for high (11-25)
            <= 75 => "#2563eb", // blue for normal (26-75)
            <= 90 => "#16a34a", // green for low (76-90)
            _ => "#6b7280" // gray for very low (91-99)
        };
    }

    private string GetContainerClass()
    {
        var baseClass = "inline-flex items-center gap-1 cursor-pointer transition-colors";
        var widthClass = Compact
            ? " px-0 py-0 hover:bg-transparent dark:hover:bg-transparent"
            : " px-1 py-0 hover:bg-transparent dark:hover:bg-transparent";
        return baseClass + widthClass;
    }

    private string GetBadgeClass()
    {
        // Compact gives a pill whose min-w lets it widen with its content; the default is a fixed
        // 6 by 6 circle.
        return Compact
            ? "inline-flex min-w-[1.25rem] h-5 items-center justify-center rounded-full px-1 text-[10px] font-semibold leading-none"
            : "w-6 h-6 rounded-full text-xs font-medium text-center py-1";
    }
}
