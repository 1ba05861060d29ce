/*
 * Renders an enum list that switches between a read-only row of chips and an edit panel with one
 * checkbox per entry of AvailableItems. Clicking the chips copies SelectedItems into the private
 * editValue list. Checkbox changes add to or remove from that list. The check button hands the
 * list to OnSave, and the close button rebuilds it from SelectedItems. SelectedItems is never
 * written here, so the chips change only when the parent passes a new list back.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// TEnum is limited to enum value types, so each item is labelled with ToString and matched by
/// value in Contains and Remove.
/// </summary>
public class InlineEditableEnumList<TEnum> : ApplicationComponentBase where TEnum : struct, System.Enum
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Parameter]
    public List<TEnum>? SelectedItems { get; set; }

    [Parameter]
    public EventCallback<List<TEnum>> OnSave { get; set; }

    [Parameter]
    public List<TEnum> AvailableItems { get; set; } = new();

    [Parameter]
    public string Placeholder { get; set; } = "Select items";

    /// <summary>
    /// Chooses which branch BuildRenderTree draws. Only StartEdit sets it to true, and SaveEdit and
    /// CancelEdit set it back to false.
    /// </summary>
    private bool IsEditing { get; set; } = false;
    private bool isHovered { get; set; } = false;
    /// <summary>
    /// Working copy that the checkboxes edit. StartEdit builds it with ToList, so toggling a
    /// checkbox leaves the parent's SelectedItems untouched until OnSave runs.
    /// </summary>
    private List<TEnum> editValue = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-enumlist relative");
        // The hover handlers are EventCallbacks bound to this component, so each enter or leave
        // re-renders it. That re-render is what shows or hides the pencil icon.
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

        if (IsEditing)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-start gap-2 rounded-2xl border border-slate-200 bg-white/95 p-3 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
            // Clicks inside the panel are stopped here so they do not bubble to elements that
            // contain this component.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "w-full");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex flex-wrap gap-2");
            // Sequence numbers repeat on each pass and the items carry no keys, so the diff
            // matches checkboxes by position. An empty AvailableItems leaves only the two buttons.
            foreach (var item in AvailableItems)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "flex items-center");
                builder.OpenComponent<SfCheckBox<bool>>(13);
                builder.AddComponentParameter(14, "Label", item.ToString());
                // Ticks are recomputed from editValue on every render. For example, editValue [A,
                // C] with AvailableItems [A, B, C] ticks A and C.
                builder.AddComponentParameter(15, "Checked", editValue.Contains(item));
                // Each loop pass captures its own item, so every checkbox toggles the value it is
                // labelled with.
                builder.AddComponentParameter(16, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, args => ToggleItem(item, args.Checked)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(17, "\n                ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "mt-2 flex justify-end gap-1");

            builder.OpenComponent<SfButton>(20);
            builder.AddComponentParameter(21, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(22, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(24, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.AddMarkupContent(25, "\n                    ");
            builder.OpenComponent<SfButton>(26);
            builder.AddComponentParameter(27, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(28, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddComponentParameter(30, "aria-label", localizer["Cancel"]);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "cursor-pointer rounded-xl p-1 transition-colors hover:bg-white/10 dark:hover:bg-slate-800/70");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "flex flex-wrap gap-1");
            // A null list and an empty list both fall through to the localized "None" chip.
            if (SelectedItems != null && SelectedItems.Any())
            {
                // Chips follow the order of SelectedItems, and a repeated value gets one chip per
                // occurrence.
                foreach (var selected in SelectedItems)
                {
                    builder.OpenElement(36, "span");
                    builder.AddAttribute(37, "class", "rounded-full border border-slate-200 bg-slate-100 px-2 py-1 text-xs text-slate-700 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-200");
                    builder.AddContent(38, selected.ToString());
                    builder.CloseElement();
                }
                if (isHovered)
                {
                    builder.AddMarkupContent(39, "<span class=\"e-icons e-edit self-center text-xs text-slate-300\"></span>");
                }
            }
            else
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "inline-flex items-center gap-1 rounded-full border border-slate-200 bg-slate-100 px-2 py-1 text-xs italic text-slate-500 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-400");
                builder.AddContent(42, (string)localizer["None"]);
                if (isHovered)
                {
                    builder.AddMarkupContent(43, "<span class=\"e-icons e-edit text-xs text-slate-300\"></span>");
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
        // A null SelectedItems starts the edit from an empty list, so ToggleItem can always add to
        // editValue.
        editValue = SelectedItems?.ToList() ?? new List<TEnum>();
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // Edit mode is turned off before the callback is awaited, so the display returns whatever
        // the callback does or throws.
        IsEditing = false;
        if (OnSave.HasDelegate)
        {
            // The working list itself is handed over. The next StartEdit replaces editValue with a
            // new list, so later edits do not reach the list the parent received.
            await OnSave.InvokeAsync(editValue ?? new List<TEnum>());
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        // Reset editValue to original SelectedItems
        editValue = SelectedItems?.ToList() ?? new List<TEnum>();
    }

    /// <summary>
    /// Adding skips a value that is already present. Remove drops only the first match, so a copied
    /// [A, A] becomes [A] when A is unchecked.
    /// </summary>
    private void ToggleItem(TEnum item, bool isChecked)
    {
        if (isChecked)
        {
            if (!editValue.Contains(item))
            {
                editValue.Add(item);
            }
        }
        else
        {
            editValue.Remove(item);
        }
    }
}
