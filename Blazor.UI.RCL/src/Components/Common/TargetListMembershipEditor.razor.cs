/*
 * Renders an editor listing the target lists a target belongs to, each with a remove button, plus
 * an inline panel that adds another list chosen from a dropdown. BuildRenderTree reads the two
 * list parameters and the private fields _showAddDialog and _selectedTargetListId. The button
 * handlers change those fields, or change SelectedTargetLists in place, and then raise
 * SelectedTargetListsChanged with that same list instance. ShowAddDialog opens the panel and
 * clears any earlier choice, and AddToTargetList then acts on the id chosen there.
 */
namespace Blazor.UI.RCL.Components.Common;

using System.Linq.Expressions;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;

/// <summary>
/// Component for editing target list membership (target can be in multiple target lists)
/// </summary>
public class TargetListMembershipEditor : ApplicationComponentBase
{

    [Inject]
    IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Selected target lists
    /// </summary>
    [Parameter]
    public List<TargetListDto> SelectedTargetLists { get; set; } = [];

    /// <summary>
    /// Raised after each add or remove with the changed list object itself rather than a copy,
    /// following Blazor's Parameter plus "Changed" callback pattern for two-way binding.
    /// </summary>
    [Parameter]
    public EventCallback<List<TargetListDto>> SelectedTargetListsChanged { get; set; }

    /// <summary>
    /// Available target lists to select from
    /// </summary>
    [Parameter]
    public List<TargetListDto> AvailableTargetLists { get; set; } = [];

    /// <summary>
    /// Available target lists filtered by what's already selected
    /// </summary>
    private List<TargetListDto> AvailableTargetListsForAdd
    {
        // Rebuilt on every read and matched by Id, so a list counts as selected even when it is a
        // different instance. For example, available A, B, C with A selected yields B, C.
        get
        {
            var selectedIds = SelectedTargetLists.Select(tl => tl.Id).ToHashSet();
            return AvailableTargetLists
                .Where(tl => !selectedIds.Contains(tl.Id))
                .ToList();
        }
    }

    /// <summary>
    /// Controls whether the inline add panel is rendered.
    /// </summary>
    private bool _showAddDialog = false;
    /// <summary>
    /// Holds the dropdown choice; while it is null the panel's Add button is disabled.
    /// </summary>
    private Guid? _selectedTargetListId = null;

    /// <summary>
    /// Sequence numbers are fixed literals because Blazor's diffing matches output by source
    /// position. The numbers inside the loop repeat for every row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "target-list-membership-editor");

        // Header with title and add button
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between mb-3");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "text-sm font-medium text-gray-700 dark:text-gray-300");
        builder.AddContent(6, localizer["TargetLists"].Value);
        builder.CloseElement();
        builder.OpenComponent<SfButton>(8);
        builder.AddComponentParameter(9, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(10, "CssClass", "e-small e-outline");
        builder.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddDialog));
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, localizer["Add"].Value)));
        builder.CloseComponent();
        builder.CloseElement();

        // Current memberships
        if (SelectedTargetLists?.Any() == true)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "space-y-2");
            foreach (var targetList in SelectedTargetLists)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "flex items-center justify-between p-2 bg-gray-50 dark:bg-gray-700 rounded border");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "text-sm");
                builder.AddContent(20, targetList.Name);
                builder.CloseElement();
                builder.OpenComponent<SfButton>(22);
                builder.AddComponentParameter(23, "IconCss", "e-icons e-trash");
                builder.AddComponentParameter(24, "CssClass", "e-small e-outline !text-red-500");
                builder.AddComponentParameter(25, "Type", "Button");
                // C# gives each foreach iteration its own variable, so each row's button removes
                // that row's own list.
                builder.AddComponentParameter(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFromTargetList(targetList)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "text-center py-4 text-gray-500 text-sm");
            builder.AddContent(29, localizer["NotInAnyTargetList"].Value);
            builder.CloseElement();
        }

        // Inline add panel
        if (_showAddDialog)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "mt-4 p-3 bg-blue-50 dark:bg-blue-900/20 rounded border");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "space-y-3");

            builder.OpenElement(34, "div");
            builder.OpenElement(35, "label");
            builder.AddAttribute(36, "class", "block text-sm font-medium mb-1");
            builder.AddContent(37, localizer["SelectTargetList"].Value);
            builder.CloseElement();
            builder.OpenComponent<SfDropDownList<Guid?, TargetListDto>>(39);
            // Lists that are already selected are left out of the data source, so the dropdown
            // cannot offer the same list twice.
            builder.AddComponentParameter(40, "DataSource", (IEnumerable<TargetListDto>)AvailableTargetListsForAdd);
            builder.AddComponentParameter(41, "Placeholder", localizer["SelectTargetList"].Value);
            builder.AddComponentParameter(42, "Value", _selectedTargetListId);
            // Created against this component, so choosing a value re-renders it and the Add
            // button's disabled state updates.
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedTargetListId = value));
            // Supplied alongside Value and ValueChanged, as components using the binding
            // convention expect.
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedTargetListId));
            builder.AddComponentParameter(45, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DropDownListFieldSettings>(46);
                // Maps the dropdown item's value to the Id property and its shown text to Name.
                content.AddComponentParameter(47, "Value", "Id");
                content.AddComponentParameter(48, "Text", "Name");
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "flex justify-end gap-2");
            builder.OpenComponent<SfButton>(52);
            builder.AddComponentParameter(53, "CssClass", "e-small");
            builder.AddComponentParameter(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAdd));
            builder.AddComponentParameter(55, "Type", "Button");
            builder.AddComponentParameter(56, "ChildContent", (RenderFragment)(content => content.AddContent(57, localizer["Cancel"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<SfButton>(59);
            builder.AddComponentParameter(60, "CssClass", "e-small e-primary");
            builder.AddComponentParameter(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToTargetList));
            builder.AddComponentParameter(62, "Type", "Button");
            // Enabled only once a list is chosen, mirroring the HasValue check in AddToTargetList.
            builder.AddComponentParameter(63, "Disabled", !_selectedTargetListId.HasValue);
            builder.AddComponentParameter(64, "ChildContent", (RenderFragment)(content => content.AddContent(65, localizer["Add"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void ShowAddDialog()
    {
        // Clearing the choice here keeps a pick from an earlier, cancelled opening from carrying
        // over.
        _showAddDialog = true;
        _selectedTargetListId = null;
    }

    private void CancelAdd()
    {
        _showAddDialog = false;
        _selectedTargetListId = null;
    }

    /// <summary>
    /// Looks the chosen id up in AvailableTargetLists. If the id is no longer there, nothing
    /// changes and the panel stays open. Otherwise the list is appended, the callback fires and
    /// CancelAdd closes the panel. Example: with A selected, picking B makes the list A, B, raises
    /// the callback and hides the panel.
    /// </summary>
    private async Task AddToTargetList()
    {
        if (_selectedTargetListId.HasValue)
        {
            // Searches the full available list rather than the filtered one; the dropdown itself
            // only offered unselected lists.
            var targetListToAdd = AvailableTargetLists.FirstOrDefault(tl => tl.Id == _selectedTargetListId.Value);
            if (targetListToAdd != null)
            {
                SelectedTargetLists.Add(targetListToAdd);
                await SelectedTargetListsChanged.InvokeAsync(SelectedTargetLists);
                CancelAdd();
            }
        }
    }

    private async Task RemoveFromTargetList(TargetListDto targetList)
    {
        // List.Remove drops the first element equal to the argument under TargetListDto's
        // equality. The argument is the instance taken from this same list during rendering.
        SelectedTargetLists.Remove(targetList);
        await SelectedTargetListsChanged.InvokeAsync(SelectedTargetLists);
    }
}
