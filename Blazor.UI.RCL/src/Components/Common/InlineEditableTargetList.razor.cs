/*
 * Shows the name of the target list whose Id equals TargetListId and, when clicked, swaps it for a
 * dropdown of AvailableLists. The dropdown binds the chosen list's Id into editValue. SaveEdit
 * sends that Id to the parent through OnSave unless it is Guid.Empty, and CancelEdit drops it.
 * TargetListId is only read here, so the shown name changes only after the parent passes a new Id.
 * Hovering toggles isHovered, which adds a pencil icon.
 */
using System.Linq.Expressions;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Editable target list display with dropdown for inline editing
/// </summary>
public class InlineEditableTargetList : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
    /// <summary>
    /// Used both to find the displayed name and as the starting selection of each edit.
    /// </summary>
    [Parameter] public Guid TargetListId { get; set; }
    /// <summary>
    /// Searched by Id for the display text and bound as the dropdown's data source.
    /// </summary>
    [Parameter] public List<TargetListDto> AvailableLists { get; set; } = new();
    [Parameter] public EventCallback<Guid> OnSave { get; set; }

    private bool IsEditing { get; set; }
    private bool isHovered { get; set; }
    /// <summary>
    /// Working selection; Guid.Empty here means nothing is chosen and blocks saving.
    /// </summary>
    private Guid editValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inline-editable-targetlist relative");
        builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
        builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

        if (IsEditing)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-2 rounded-2xl border border-slate-200 bg-white/95 p-2 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
            // Stops clicks inside the editor panel from bubbling up to click handlers on ancestor
            // elements.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            builder.OpenComponent<SfDropDownList<Guid, TargetListDto>>(7);
            builder.AddComponentParameter(8, "DataSource", (IEnumerable<TargetListDto>)AvailableLists);
            builder.AddComponentParameter(9, "Width", "150px");
            builder.AddComponentParameter(10, "CssClass", "am-select-control am-select-control--compact");
            builder.AddComponentParameter(11, "Placeholder", localizer["SelectTargetList"].Value);
            // Value, ValueChanged and ValueExpression replicate @bind-Value on editValue.
            builder.AddComponentParameter(12, "Value", editValue);
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { editValue = value; }));
            builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<Guid>>)(() => editValue));
            // The field settings map each TargetListDto's Id to the bound value and its Name to
            // the visible text, which is why the value type is Guid.
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<DropDownListFieldSettings>(16);
                fieldBuilder.AddComponentParameter(17, "Value", "Id");
                fieldBuilder.AddComponentParameter(18, "Text", "Name");
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(19, "\n            ");

            builder.OpenComponent<SfButton>(20);
            builder.AddComponentParameter(21, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(22, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
            builder.AddComponentParameter(24, "aria-label", localizer["Save"]);
            builder.CloseComponent();

            builder.AddMarkupContent(25, "\n            ");

            builder.OpenComponent<SfButton>(26);
            builder.AddComponentParameter(27, "IconCss", "e-icons e-close");
            builder.AddComponentParameter(28, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            builder.AddComponentParameter(30, "aria-label", localizer["Cancel"]);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "inline-flex cursor-pointer items-center gap-1 rounded-xl px-2 py-1 transition-colors hover:bg-white/10 dark:hover:bg-slate-800/70");
            // Clicking the name area opens the editor through StartEdit.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "text-sm font-medium");
            builder.AddContent(36, GetListName());
            builder.CloseElement();

            if (isHovered)
            {
                builder.AddMarkupContent(37, "<span class=\"e-icons e-edit text-xs text-slate-300\"></span>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void StartEdit()
    {
        editValue = TargetListId;
        IsEditing = true;
    }

    private async Task SaveEdit()
    {
        // Guid.Empty keeps the editor open and skips OnSave. For example, if TargetListId was
        // empty and the user saves without choosing a list, nothing is sent.
        if (editValue != Guid.Empty)
        {
            // Edit mode closes before the callback is awaited.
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
        // Resets the working selection to TargetListId, as StartEdit does.
        editValue = TargetListId;
    }

    private string GetListName()
    {
        // Returns the first matching list's Name. When no list matches, such as an Id absent from
        // AvailableLists, the fixed text Unknown is shown instead.
        return AvailableLists.FirstOrDefault(l => l.Id == TargetListId)?.Name ?? "Unknown";
    }
}
