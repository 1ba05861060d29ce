/*
 * Shows a list of selected Guid IDs as text tags, and on click switches to a Syncfusion checkbox
 * multiselect with save and cancel buttons. Each ID is matched against AvailableItems by reading,
 * through reflection, the properties named by ValueField and TextField. StartEdit copies
 * SelectedIds into the private editValue list, the multiselect edits only that copy, and SaveEdit
 * passes it to OnSave. SelectedIds is never written here, so the tags change only when the parent
 * passes a new list back in.
 */
using System.Linq.Expressions;
using System.Reflection;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Inline editor backed by SfMultiSelect for collections of items.
/// Displays selected items as tags, click to edit.
/// </summary>
public class InlineEditableMultiSelect<TItem> : ApplicationComponentBase
{
    // Selected IDs (List)
    [Parameter] public List<Guid>? SelectedIds { get; set; }
    [Parameter] public EventCallback<List<Guid>?> OnSave { get; set; }

    // Data source for the multiselect dropdown
    [Parameter] public List<TItem> AvailableItems { get; set; } = new();

    // Field names
    [Parameter] public string ValueField { get; set; } = "Id";
    [Parameter] public string TextField { get; set; } = "Name";

    // Display
    [Parameter] public string Placeholder { get; set; } = "Select items";
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    private bool IsEditing { get; set; } = false;
    /// <summary>
    /// Working copy bound to the multiselect while editing; StartEdit and CancelEdit refill it from
    /// SelectedIds, so an abandoned edit never reaches the parent.
    /// </summary>
    private List<Guid> editValue = new();
    /// <summary>
    /// Set by the mouseover and mouseout handlers on the outer div; only display mode reads it, to
    /// show the pencil icon.
    /// </summary>
    private bool isHovered = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-multiselect relative");
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = true));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = false));

        if (IsEditing)
        {
            // Editing mode
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-2 rounded-2xl border border-slate-200 bg-white/95 p-2 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
            // Stops clicks inside the editor panel, on the dropdown or the buttons, from bubbling
            // to onclick handlers on ancestor elements.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            // The value type is List<Guid>, so the TItem property named by ValueField must hold
            // Guid values for checked items to map back to IDs.
            builder.OpenComponent<SfMultiSelect<List<Guid>, TItem>>(7);
            builder.AddComponentParameter(8, "DataSource", (IEnumerable<TItem>)AvailableItems);
            builder.AddComponentParameter(9, "Width", "250px");
            builder.AddComponentParameter(10, "CssClass", "am-select-control am-select-control--compact");
            builder.AddComponentParameter(11, "Placeholder", Placeholder);
            builder.AddComponentParameter(12, "Mode", VisualMode.CheckBox);
            builder.AddComponentParameter(13, "Value", editValue);
            // ValueChanged stores each new selection in editValue and ValueExpression names that
            // same field, binding the multiselect two-way to the working copy rather than to
            // SelectedIds.
            builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => editValue = value));
            builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<List<Guid>>>)(() => editValue));
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<MultiSelectFieldSettings>(17);
                fieldBuilder.AddComponentParameter(18, "Value", ValueField);
                fieldBuilder.AddComponentParameter(19, "Text", TextField);
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(20);
            builder.AddComponentParameter(21, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(22, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(24, "aria-label", localizer["Save"]);
            builder.CloseComponent();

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
            // Display mode
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "cursor-pointer rounded-xl p-1 transition-colors hover:bg-white/10 dark:hover:bg-slate-800/70");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "flex flex-wrap gap-1");

            // A null or empty SelectedIds renders one localized "None" chip instead of tags, and
            // the pencil icon then sits inside that chip.
            if (SelectedIds != null && SelectedIds.Any())
            {
                // Tags follow the order of SelectedIds, and an ID with no matching item is
                // skipped. For example, IDs [a, x] where x is absent from AvailableItems render
                // only the tag for a.
                foreach (var id in SelectedIds)
                {
                    var item = GetItemById(id);
                    if (item != null)
                    {
                        builder.OpenElement(35, "span");
                        builder.AddAttribute(36, "class", "rounded-full border border-slate-200 bg-slate-100 px-2 py-1 text-xs text-slate-700 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-200");
                        builder.AddContent(37, GetItemText(item));
                        builder.CloseElement();
                    }
                }

                if (isHovered)
                {
                    builder.AddMarkupContent(38, "<span class=\"e-icons e-edit self-center text-xs text-slate-300\"></span>");
                }
            }
            else
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "inline-flex items-center gap-1 rounded-full border border-slate-200 bg-slate-100 px-2 py-1 text-xs italic text-slate-500 dark:border-slate-700 dark:bg-slate-800 dark:text-slate-400");
                builder.AddContent(41, localizer["None"].Value);
                if (isHovered)
                {
                    builder.AddMarkupContent(42, "<span class=\"e-icons e-edit text-xs text-slate-300\"></span>");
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
        // ToList builds a new list, so checking items in the editor leaves the parent's list
        // untouched; a null SelectedIds starts the editor empty.
        editValue = SelectedIds?.ToList() ?? new List<Guid>();
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // Editing ends before the callback runs, so the display re-renders from the old
        // SelectedIds until the parent updates that parameter in response to OnSave.
        IsEditing = false;
        if (OnSave.HasDelegate)
        {
            // The handler never receives null; an emptied selection arrives as an empty list. With
            // no OnSave handler the edit is dropped.
            await OnSave.InvokeAsync(editValue ?? new List<Guid>());
        }
    }

    private void CancelEdit()
    {
        IsEditing = false;
        // Value stays unchanged
        editValue = SelectedIds?.ToList() ?? new List<Guid>();
    }

    // Helper to get item by ID
    private TItem? GetItemById(Guid id)
    {
        // GetItemById runs once per selected ID, so each tag costs a linear scan of
        // AvailableItems. A missing ValueField property leaves prop null, and then nothing
        // matches. Only values that box to Guid can match.
        var prop = typeof(TItem).GetProperty(ValueField);
        return AvailableItems.FirstOrDefault(item =>
        {
            var val = prop?.GetValue(item);
            return val is Guid guid && guid == id;
        });
    }

    // Helper to get item text
    private string GetItemText(TItem item)
    {
        // Returns an empty string when TItem has no property named TextField or its value is null;
        // otherwise the tag text is the value's ToString result.
        var prop = typeof(TItem).GetProperty(TextField);
        return prop?.GetValue(item)?.ToString() ?? "";
    }
}
