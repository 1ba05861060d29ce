/*
 * Wraps caller-supplied display and edit templates in a click-to-edit shell. A click on the outer
 * div copies Value into editValue and shows EditTemplate with check and close buttons. The
 * template receives no value, so it can reach editValue only through SetEditValue and
 * GetEditValue. SaveEdit passes editValue to OnSave, and CancelEdit resets it to Value.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Common;

public class InlineEditableField<TValue> : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public RenderFragment? DisplayTemplate { get; set; }

    [Parameter]
    public RenderFragment? EditTemplate { get; set; }

    [Parameter]
    public EventCallback<TValue> OnSave { get; set; }

    private bool IsEditing { get; set; } = false;
    private bool isHovered { get; set; } = false;
    /// <summary>
    /// Holds the value being edited. StartEdit and CancelEdit load it from Value, and SetEditValue
    /// overwrites it.
    /// </summary>
    private TValue? editValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-field");
        // This handler sits on the outer div, so it also receives clicks while editing. StartEdit
        // therefore ignores calls when an edit is already open.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));
        builder.AddAttribute(3, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
        builder.AddAttribute(4, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

        if (IsEditing)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "inline-flex flex-wrap items-center gap-1 relative z-50");
            // Without this, a click on the check or close button would bubble to the outer
            // StartEdit handler and reopen the editor it just closed.
            builder.AddEventStopPropagationAttribute(7, "onclick", true);
            // A null template adds nothing, which leaves just the two buttons in edit mode.
            builder.AddContent(8, EditTemplate);

            builder.AddMarkupContent(9, "\n            ");
            builder.OpenComponent<SfButton>(10);
            builder.AddComponentParameter(11, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(12, "CssClass", "e-small e-round e-primary");
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(14, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.AddMarkupContent(15, "\n            ");
            builder.OpenComponent<SfButton>(16);
            builder.AddComponentParameter(17, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(18, "CssClass", "e-small e-round");
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddComponentParameter(20, "aria-label", localizer["Cancel"]);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "inline-flex items-center gap-1 cursor-pointer hover:bg-gray-100 dark:hover:bg-gray-700 rounded px-1 transition-colors");
            builder.AddContent(23, DisplayTemplate);
            if (isHovered)
            {
                builder.AddMarkupContent(24, "<span class=\"e-icons e-edit text-xs !text-white\"></span>");
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void StartEdit()
    {
        if (!IsEditing)
        {
            // The guard stops a repeated click from overwriting an in-progress editValue with
            // Value.
            editValue = Value;
            IsEditing = true;
        }
    }

    private async Task SaveEdit()
    {
        IsEditing = false;
        if (OnSave.HasDelegate)
        {
            // If Value was null and the template never called SetEditValue, the callback receives
            // the default value.
            await OnSave.InvokeAsync(editValue!);
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        editValue = Value;
    }

    /// <summary>
    /// Method to update the edit value from child components
    /// </summary>
    public void SetEditValue(TValue? value)
    {
        // This neither checks IsEditing nor re-renders the component. A value set outside an edit
        // is replaced by Value at the next StartEdit.
        editValue = value;
    }

    /// <summary>
    /// Method to get the current edit value
    /// </summary>
    public TValue? GetEditValue() => editValue;
}
