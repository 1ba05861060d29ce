/*
 * Shows a list of strings as chips that turn into a Syncfusion multiselect for inline editing.
 * StartEdit copies SelectedItems into editValue, and the multiselect edits that copy. SaveEdit
 * passes the copy to the parent through OnSave, while CancelEdit rebuilds it from SelectedItems.
 * SelectedItems is only read here, so the chips change only after the parent supplies an updated
 * list. Hovering toggles isHovered, which adds a pencil icon.
 */
using System.Linq.Expressions;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Editable string list with multiselect dropdown
/// </summary>
public class InlineEditableStringList : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// May be null; the display then shows the localized None chip, and edits start from an empty
    /// list.
    /// </summary>
    [Parameter] public List<string> SelectedItems { get; set; }
    /// <summary>
    /// Choices offered by the multiselect; the chips are drawn from SelectedItems alone and do not
    /// consult this list.
    /// </summary>
    [Parameter] public List<string> AvailableItems { get; set; } = new();
    [Parameter] public string Placeholder { get; set; } = "Select items";
    /// <summary>
    /// Invoked with a non-null list on every save whenever a delegate is bound.
    /// </summary>
    [Parameter] public EventCallback<List<string>> OnSave { get; set; }

    private bool IsEditing { get; set; }
    private bool isHovered { get; set; }
    /// <summary>
    /// Kept separate so that changes made in the multiselect never touch the parent's SelectedItems
    /// object.
    /// </summary>
    private List<string> editValue = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-stringlist relative");
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

        if (IsEditing)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "inline-flex flex-wrap items-center gap-1 relative z-50");
            // Keeps clicks on the dropdown and buttons from reaching click handlers on ancestor
            // elements.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            builder.OpenComponent<SfMultiSelect<List<string>, string>>(7);
            builder.AddComponentParameter(8, "DataSource", (IEnumerable<string>)AvailableItems);
            builder.AddComponentParameter(9, "Width", "250px");
            builder.AddComponentParameter(10, "CssClass", "e-small");
            builder.AddComponentParameter(11, "Placeholder", Placeholder);
            builder.AddComponentParameter(12, "Mode", VisualMode.Box);
            // Value, ValueChanged and ValueExpression replicate @bind-Value on editValue; each
            // ValueChanged replaces the whole list reference.
            builder.AddComponentParameter(13, "Value", editValue);
            builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<List<string>>(this, value => { editValue = value; }));
            builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<List<string>>>)(() => editValue));
            builder.CloseComponent();

            builder.AddMarkupContent(16, "\r\n            ");

            builder.OpenComponent<SfButton>(17);
            builder.AddComponentParameter(18, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(19, "CssClass", "e-small e-round e-primary");
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(21, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.AddMarkupContent(22, "\r\n            ");

            builder.OpenComponent<SfButton>(23);
            builder.AddComponentParameter(24, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(25, "CssClass", "e-small e-round");
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddComponentParameter(27, "aria-label", localizer["Cancel"]);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "cursor-pointer hover:bg-gray-50 dark:hover:bg-gray-800 rounded p-1 transition-colors");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "flex flex-wrap gap-1");

            // A null list and an empty list both take the placeholder branch.
            if (SelectedItems != null && SelectedItems.Any())
            {
                foreach (var item in SelectedItems)
                {
                    // Every item reuses the same sequence numbers, which is how Blazor expects
                    // elements emitted by a loop.
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "px-2 py-1 bg-gray-100 dark:bg-gray-700 text-gray-700 dark:text-gray-300 rounded text-xs");
                    builder.AddContent(35, item);
                    builder.CloseElement();
                }

                // Here the pencil follows the last chip, whereas in the empty branch it sits
                // inside the None chip.
                if (isHovered)
                {
                    builder.AddMarkupContent(36, "<span class=\"e-icons e-edit text-xs !text-white self-center\"></span>");
                }
            }
            else
            {
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "px-2 py-1 bg-gray-100 dark:bg-gray-700 text-gray-500 dark:text-gray-400 rounded text-xs italic inline-flex items-center gap-1");
                builder.AddContent(39, localizer["None"].Value);
                if (isHovered)
                {
                    builder.AddMarkupContent(40, "<span class=\"e-icons e-edit text-xs !text-white\"></span>");
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void StartEdit()
    {
        // ToList makes a fresh copy, so the editor never shares the parent's list, even before any
        // change; a null list becomes an empty one.
        editValue = SelectedItems?.ToList() ?? new List<string>();
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // No validation is done: an empty selection is saved as an empty list, and edit mode
        // always closes before the callback is awaited.
        IsEditing = false;
        if (OnSave.HasDelegate)
        {
            // The fallback covers editValue having been set to null through ValueChanged.
            await OnSave.InvokeAsync(editValue ?? new List<string>());
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        // Rebuilds the working copy the same way StartEdit does, dropping any selections made
        // during this edit.
        editValue = SelectedItems?.ToList() ?? new List<string>();
    }
}
