/*
 * Renders a modal dialog, built in code through a render tree rather than markup, that turns the
 * deep sky object passed in as SelectedDso into a target, an entry on one or more existing target
 * lists, or the first entry of a new target list. The user picks one of three action buttons,
 * which sets selectedAction. That string decides which form section renders, what the save button
 * says and which checks IsFormValid applies. Form values live in private fields bound two-way to
 * Syncfusion inputs. On save the fields are packed into one of the nested request classes and
 * handed to the matching parent callback, so apart from reading the user's target lists the dialog
 * itself stores nothing. Opening the dialog resets the form and loads the lists, and every close
 * path ends in HandleCancel, which tells the parent and clears the form.
 */
using System.Linq.Expressions;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Dialog component for adding deep sky objects to targets and target lists
/// </summary>
public class AddDsoDialog : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
    [Inject] private ITargetListApiService TargetListService { get; set; } = default!;
    /// <summary>
    /// Supplies the observatory and equipment choices for the target form; they are read on each
    /// render, not loaded by this component.
    /// </summary>
    [Inject] private SessionData SessionData { get; set; } = default!;

    // Component state
    private SfDialog dialog = default!;
    /// <summary>
    /// Set on every parameter update from the platform service; when true, filtering is turned off
    /// in the target list multi-select.
    /// </summary>
    private bool _isMobilePlatform = false;
    /// <summary>
    /// Whether the dialog counted as open (visible with a DSO) at the previous parameter update, so
    /// OnParametersSetAsync can tell the closed-to-open change apart from later updates.
    /// </summary>
    private bool _wasOpen = false;

    /// <summary>
    /// Paired with IsVisibleChanged for two-way binding; the VisibleChanged handler below also
    /// writes this property directly.
    /// </summary>
    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public EventCallback<bool> IsVisibleChanged { get; set; }

    /// <summary>
    /// The dialog only counts as open when this is non-null, and the save paths pass it on with a
    /// null-forgiving operator.
    /// </summary>
    [Parameter]
    public DeepSkyObjectDto? SelectedDso { get; set; }

    /// <summary>
    /// Receives the finished target request; an exception it throws is caught in HandleSave and
    /// shown as the error text instead of closing the dialog.
    /// </summary>
    [Parameter]
    public EventCallback<CreateTargetRequest> OnCreateTarget { get; set; }

    [Parameter]
    public EventCallback<CreateTargetListRequest> OnCreateTargetList { get; set; }

    [Parameter]
    public EventCallback<CreateNewTargetListRequest> OnCreateNewTargetList { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    private bool AllowMobileSafeFiltering => !_isMobilePlatform;

    /// <summary>
    /// Holds "", "target", "targetlist" or "newtargetlist"; with the empty string no form renders
    /// and IsFormValid returns false.
    /// </summary>
    private string selectedAction = "";
    private string errorMessage = "";
    private string successMessage = "";

    // Target form fields
    private string targetName = "";
    private Guid? selectedObservatoryId;
    private Guid? selectedEquipmentId;
    private string targetDescription = "";

    // Target list form fields
    private string targetListItemName = "";
    /// <summary>
    /// Ids bound to the multi-select; LoadTargetListsAsync may replace it with a one-item list
    /// holding the default list's id.
    /// </summary>
    private List<Guid> selectedTargetListIds = new();
    /// <summary>
    /// Priority shared by both target list forms; it starts at 50 and ResetForm puts it back to 50.
    /// </summary>
    private int targetListPriority = 50;
    private string targetListNotes = "";

    // New target list form fields
    private string newTargetListName = "";
    private string newTargetListDescription = "";

    // Available target lists
    private List<TargetListDto> availableTargetLists = new();

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match each frame and
    /// parameter across renders; they must not be computed or reused within one level.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        // Target takes a selector for the element the dialog is placed in; "body" places it
        // against the whole page.
        builder.AddComponentParameter(1, "Target", "body");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "Width", "500px");
        builder.AddComponentParameter(4, "Visible", IsVisible);
        // A close from the dialog itself, such as Escape, goes through HandleCancel, which raises
        // IsVisibleChanged and OnCancel.
        builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value =>
        {
            var wasVisible = IsVisible;
            IsVisible = value;
            // Only a visible-to-hidden change counts as a close: value false while IsVisible was
            // true runs HandleCancel, while a repeated false or a true just stores the value.
            if (wasVisible && !value)
            {
                await HandleCancel();
            }
        }));
        // Header, body and footer come from three methods that are re-run on every render, so they
        // always reflect the current field values.
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(0);
            dialogBuilder.AddComponentParameter(1, "Header", (RenderFragment)RenderHeader);
            dialogBuilder.AddComponentParameter(2, "Content", (RenderFragment)RenderContent);
            dialogBuilder.AddComponentParameter(3, "FooterTemplate", (RenderFragment)RenderFooter);
            dialogBuilder.CloseComponent();
        }));
        // Stores the dialog instance in the dialog field each time the component renders.
        builder.AddComponentReferenceCapture(7, reference => dialog = (SfDialog)reference);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-3");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "font-semibold leading-normal mb-0.5");
        // The DSO's display name is the argument of the localized text; without a selected DSO the
        // literal "Object" is used.
        builder.AddContent(5, localizer["AddObject", SelectedDso?.GetDisplayNameWithMatchingName(null) ?? "Object"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the error and success banners, then the three action buttons, then at most one form,
    /// chosen by selectedAction.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-4 p-4 bg-red-50 dark:bg-red-900/20 text-red-600 dark:text-red-300 rounded-md");
            builder.AddContent(2, errorMessage);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(successMessage))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mb-4 p-4 bg-green-50 dark:bg-green-900/20 text-green-600 dark:text-green-300 rounded-md");
            builder.AddContent(5, successMessage);
            builder.CloseElement();
        }

        // Each button gets its own sequence, and AddActionButton opens a region at it, so the
        // helper's inner numbers start over at zero without clashing with the caller's.
        AddActionButton(builder, 6, "target", "AddTarget");
        AddActionButton(builder, 7, "targetlist", "AddToTargetList");
        AddActionButton(builder, 8, "newtargetlist", "CreateTargetList");

        // Target form
        if (selectedAction == "target")
        {
            // Each form uses its own sequence range (10s, 50s, 80s), so switching action makes the
            // diff replace one form with another instead of patching unrelated frames.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "space-y-4");
            AddSectionHeading(builder, 12, "TargetDetails");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 15, "TargetName");
            AddTextBox(builder, 16, "Enter target name", targetName, value => targetName = value, () => targetName);
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "grid grid-cols-1 sm:grid-cols-2 gap-4");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 21, "Observatory");
            builder.OpenComponent<SfDropDownList<Guid?, ObservatoryDto>>(22);
            // The cast types the session collection as the dropdown's data source; with Value
            // bound to Guid?, the field settings map Id to the value and Name to the shown text.
            builder.AddComponentParameter(23, "DataSource", (IEnumerable<ObservatoryDto>)SessionData.Observatories);
            builder.AddComponentParameter(24, "Placeholder", "Select Observatory");
            builder.AddComponentParameter(25, "AllowFiltering", true);
            builder.AddComponentParameter(26, "Value", selectedObservatoryId);
            // ValueChanged and ValueExpression complete the two-way binding; the new id lands in
            // the field and the footer's Disabled check sees it on the next render.
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => selectedObservatoryId = value));
            builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<Guid?>>)(() => selectedObservatoryId));
            builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(0);
                fields.AddComponentParameter(1, "Value", "Id");
                fields.AddComponentParameter(2, "Text", "Name");
                fields.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 32, "Equipment");
            builder.OpenComponent<SfDropDownList<Guid?, EquipmentDto>>(33);
            builder.AddComponentParameter(34, "DataSource", (IEnumerable<EquipmentDto>)SessionData.Equipments);
            builder.AddComponentParameter(35, "Placeholder", "Select Equipment");
            builder.AddComponentParameter(36, "AllowFiltering", true);
            builder.AddComponentParameter(37, "Value", selectedEquipmentId);
            builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => selectedEquipmentId = value));
            builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<Guid?>>)(() => selectedEquipmentId));
            builder.AddComponentParameter(40, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(0);
                fields.AddComponentParameter(1, "Value", "Id");
                // Equipment items show their NameOfEquipment property as text, while the value is
                // still the Id.
                fields.AddComponentParameter(2, "Text", "NameOfEquipment");
                fields.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "flex flex-col gap-1");
            AddLabel(builder, 43, "Description");
            AddTextArea(builder, 44, "Optional description", "2", targetDescription, value => targetDescription = value, () => targetDescription);
            builder.CloseElement();

            builder.CloseElement();
        }

        // Existing target list form
        if (selectedAction == "targetlist")
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "space-y-4");
            AddSectionHeading(builder, 52, "TargetListDetails");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 55, "Name");
            AddTextBox(builder, 56, "Enter target list item name", targetListItemName, value => targetListItemName = value, () => targetListItemName);
            builder.CloseElement();

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 59, "TargetLists");
            builder.OpenComponent<SfMultiSelect<List<Guid>, TargetListDto>>(60);
            builder.AddComponentParameter(61, "DataSource", (IEnumerable<TargetListDto>)availableTargetLists);
            builder.AddComponentParameter(62, "Placeholder", "Select one or more target lists");
            // False on mobile platforms, so the multi-select there has no filter box.
            builder.AddComponentParameter(63, "AllowFiltering", AllowMobileSafeFiltering);
            // CheckBox mode lets several lists be ticked at once; all chosen ids go into
            // selectedTargetListIds.
            builder.AddComponentParameter(64, "Mode", VisualMode.CheckBox);
            builder.AddComponentParameter(65, "Value", selectedTargetListIds);
            builder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => selectedTargetListIds = value));
            builder.AddComponentParameter(67, "ValueExpression", (Expression<Func<List<Guid>>>)(() => selectedTargetListIds));
            builder.AddComponentParameter(68, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<MultiSelectFieldSettings>(0);
                fields.AddComponentParameter(1, "Value", "Id");
                fields.AddComponentParameter(2, "Text", "Name");
                fields.CloseComponent();
            }));
            builder.CloseComponent();
            if (availableTargetLists == null || !availableTargetLists.Any())
            {
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "text-sm text-gray-500 dark:text-gray-400 mt-1");
                builder.AddMarkupContent(71, "<i class=\"e-icons e-info\"></i> ");
                builder.AddContent(72, localizer["LoadingTargetLists"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Both list forms render the priority through the same helper, and both write to
            // targetListPriority.
            AddPriorityField(builder, 73);

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "flex flex-col gap-1");
            AddLabel(builder, 76, "Notes");
            AddTextArea(builder, 77, "Why is this object interesting?", "3", targetListNotes, value => targetListNotes = value, () => targetListNotes);
            builder.CloseElement();

            builder.CloseElement();
        }

        // New target list form
        if (selectedAction == "newtargetlist")
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "space-y-4");
            AddSectionHeading(builder, 82, "NewTargetListDetails");

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 85, "TargetListName");
            AddTextBox(builder, 86, "Enter target list name", newTargetListName, value => newTargetListName = value, () => newTargetListName);
            builder.CloseElement();

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "flex flex-col gap-1");
            AddLabel(builder, 89, "TargetListDescription");
            AddTextArea(builder, 90, "Describe what this target list is for", "2", newTargetListDescription, value => newTargetListDescription = value, () => newTargetListDescription);
            builder.CloseElement();

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "flex flex-col gap-1");
            AddRequiredLabel(builder, 93, "Name");
            // The new-list form reuses targetListItemName and targetListNotes from the
            // existing-list form, so values typed under one action are still there after switching
            // to the other.
            AddTextBox(builder, 94, "Enter target list item name", targetListItemName, value => targetListItemName = value, () => targetListItemName);
            builder.CloseElement();

            AddPriorityField(builder, 95);

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "flex flex-col gap-1");
            AddLabel(builder, 98, "Notes");
            AddTextArea(builder, 99, "Why is this object interesting?", "3", targetListNotes, value => targetListNotes = value, () => targetListNotes);
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-end gap-2 py-2");

        builder.OpenComponent<SfButton>(2);
        builder.AddComponentParameter(3, "CssClass", "w-fit");
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
        builder.AddComponentParameter(5, "Type", "button");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, localizer["Cancel"].Value)));
        builder.CloseComponent();

        // Both "targetlist" and the empty action fall through to the AddToTargetList label; with
        // no action chosen the button is disabled anyway.
        var saveText = selectedAction == "target"
            ? localizer["AddTarget"].Value
            : selectedAction == "newtargetlist"
                ? localizer["CreateTargetList"].Value
                : localizer["AddToTargetList"].Value;

        builder.OpenComponent<SfButton>(7);
        builder.AddComponentParameter(8, "CssClass", "e-primary w-fit");
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
        builder.AddComponentParameter(10, "Type", "button");
        // Recomputed on every render, so the button enables as soon as a binding callback fills
        // the fields IsFormValid checks.
        builder.AddComponentParameter(11, "Disabled", !IsFormValid());
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, saveText)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the heading in a region at the caller's sequence, so its inner numbers 0 to 2 are
    /// scoped to the region and can repeat in other helpers.
    /// </summary>
    private void AddSectionHeading(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h4");
        builder.AddAttribute(1, "class", "font-medium text-gray-900 dark:text-gray-100");
        builder.AddContent(2, localizer[textKey].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The chosen action's button gets the e-primary class to mark it; clicking runs SelectAction
    /// with the action string captured by the lambda.
    /// </summary>
    private void AddActionButton(RenderTreeBuilder builder, int sequence, string action, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", selectedAction == action ? "e-primary w-fit mb-2 mr-2" : "w-fit mb-2 mr-2");
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAction(action)));
        builder.AddComponentParameter(3, "Type", "button");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, localizer[textKey].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddLabel(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddContent(1, localizer[textKey].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Like AddLabel, but appends a space and a red localized "Required" marker inside the same
    /// label element.
    /// </summary>
    private void AddRequiredLabel(RenderTreeBuilder builder, int sequence, string textKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddContent(1, localizer[textKey].Value);
        builder.AddContent(2, " ");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "text-red-600 dark:text-red-400 font-normal");
        builder.AddContent(5, localizer["Required"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The caller passes the current value, a setter and an expression for the same field; these
    /// three must refer to one field or the binding shows one value and writes another.
    /// </summary>
    private void AddTextBox(RenderTreeBuilder builder, int sequence, string placeholder, string value,
        Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfTextBox>(0);
        builder.AddComponentParameter(1, "Placeholder", placeholder);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddComponentParameter(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same pattern as AddTextBox for a multi-line SfTextArea, with Rows passed as a string.
    /// </summary>
    private void AddTextArea(RenderTreeBuilder builder, int sequence, string placeholder, string rows, string value,
        Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfTextArea>(0);
        builder.AddComponentParameter(1, "Placeholder", placeholder);
        builder.AddComponentParameter(2, "Rows", rows);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddComponentParameter(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds TargetPriorityDropDown to targetListPriority through Value and ValueChanged only,
    /// without a ValueExpression.
    /// </summary>
    private void AddPriorityField(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid grid-cols-1 sm:grid-cols-2 gap-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-col gap-1");
        AddLabel(builder, 4, "Priority");
        builder.OpenComponent<TargetPriorityDropDown>(5);
        builder.AddComponentParameter(6, "Value", targetListPriority);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<int>(this, value => targetListPriority = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion

    /// <summary>
    /// Runs on every parameter update, but the form is reset and the lists reloaded only when the
    /// dialog opens with a DSO, so later parent re-renders keep what the user has typed or picked.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Queried on each parameter update, before the open check, so the filtering flag is
        // current for the render that follows.
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();

        var isOpen = IsVisible && SelectedDso != null;
        // Trace: the parent shows the dialog with a DSO while _wasOpen is false, so opening is
        // true and the form resets. Later updates with the same values give false, which keeps
        // what the user typed. Hiding the dialog or clearing SelectedDso sets _wasOpen false, so
        // the next show resets again.
        var opening = isOpen && !_wasOpen;
        _wasOpen = isOpen;

        if (opening)
        {
            ResetForm();
            // Runs after ResetForm, because the reset empties selectedTargetListIds and the load
            // then pre-selects the default list into that empty selection.
            await LoadTargetListsAsync();
        }
    }

    private async Task LoadTargetListsAsync()
    {
        try
        {
            var lists = await TargetListService.GetUserTargetListsAsync();
            // The collection is replaced only after the call returns; on failure the previous
            // lists stay in place.
            availableTargetLists = lists.ToList();

            // Pre-select default target list if available
            var defaultList = availableTargetLists.FirstOrDefault(tl => tl.IsDefault);
            if (defaultList != null && !selectedTargetListIds.Contains(defaultList.Id))
            {
                // Replaces rather than appends, so any other ids already in the selection are
                // dropped.
                selectedTargetListIds = new List<Guid> { defaultList.Id };
            }
        }
        catch (Exception ex)
        {
            // The exception message becomes the argument of the localized text, which then shows
            // in the error banner at the top of the content.
            errorMessage = localizer["FailedToLoadTargetLists", ex.Message];
        }
    }

    /// <summary>
    /// Switching action clears both banners but keeps every field, so the forms keep their values
    /// across switches.
    /// </summary>
    private void SelectAction(string action)
    {
        selectedAction = action;
        errorMessage = "";
        successMessage = "";

        // Pre-fill form fields based on selection
        if (SelectedDso != null)
        {
            // Only empty fields are pre-filled, so a name the user already typed is not
            // overwritten; the DSO's Identifier, or an empty string when it is null, becomes the
            // default name.
            if (action == "target" && string.IsNullOrEmpty(targetName))
            {
                targetName = SelectedDso.Identifier ?? "";
            }
            else if ((action == "targetlist" || action == "newtargetlist") && string.IsNullOrEmpty(targetListItemName))
            {
                targetListItemName = SelectedDso.Identifier ?? "";
            }
            else if (action == "newtargetlist" && string.IsNullOrEmpty(newTargetListName))
            {
                newTargetListName = SelectedDso.Identifier + " List";
            }
        }
    }

    /// <summary>
    /// Whitespace-only names fail. Description and notes are optional and never checked, and any
    /// other action value returns false.
    /// </summary>
    private bool IsFormValid()
    {
        if (selectedAction == "target")
        {
            return !string.IsNullOrWhiteSpace(targetName) &&
                   selectedObservatoryId.HasValue &&
                   selectedEquipmentId.HasValue;
        }
        else if (selectedAction == "targetlist")
        {
            return !string.IsNullOrWhiteSpace(targetListItemName) &&
                   selectedTargetListIds != null && selectedTargetListIds.Any();
        }
        else if (selectedAction == "newtargetlist")
        {
            return !string.IsNullOrWhiteSpace(newTargetListName) &&
                   !string.IsNullOrWhiteSpace(targetListItemName);
        }

        return false;
    }

    /// <summary>
    /// Builds the request for the current action, awaits the parent's callback, sets a localized
    /// success text, waits 1500 ms and closes through HandleCancel. The forced non-null reads rely
    /// on the save button being disabled while IsFormValid is false, and on SelectedDso being set
    /// while the dialog is open.
    /// </summary>
    private async Task HandleSave()
    {
        try
        {
            errorMessage = "";
            successMessage = "";

            if (selectedAction == "target")
            {
                var request = new CreateTargetRequest
                {
                    Name = targetName,
                    Description = targetDescription,
                    ObservatoryId = selectedObservatoryId!.Value,
                    EquipmentId = selectedEquipmentId!.Value,
                    DeepSkyObject = SelectedDso!
                };

                await OnCreateTarget.InvokeAsync(request);
                // The indexer returns a LocalizedString, which converts implicitly to its string
                // value here.
                successMessage = localizer["TargetCreatedSuccessfully"];
            }
            else if (selectedAction == "targetlist")
            {
                var request = new CreateTargetListRequest
                {
                    Name = targetListItemName,
                    Notes = targetListNotes,
                    Priority = targetListPriority,
                    TargetListIds = selectedTargetListIds,
                    DeepSkyObject = SelectedDso!
                };

                await OnCreateTargetList.InvokeAsync(request);
                // Read after the callback returns, from the same list object that went into the
                // request. For 3 lists the localized text gets 3 and "s"; for 1 list it gets 1 and
                // an empty suffix.
                var listsCount = selectedTargetListIds.Count;
                successMessage = localizer["AddedToTargetLists", listsCount, listsCount > 1 ? "s" : ""];
            }
            else if (selectedAction == "newtargetlist")
            {
                var request = new CreateNewTargetListRequest
                {
                    TargetListName = newTargetListName,
                    TargetListDescription = newTargetListDescription,
                    ItemName = targetListItemName,
                    Notes = targetListNotes,
                    Priority = targetListPriority,
                    DeepSkyObject = SelectedDso!
                };

                await OnCreateNewTargetList.InvokeAsync(request);
                successMessage = localizer["TargetListCreatedSuccessfully"];
            }

            // Auto-close after successful operation
            await Task.Delay(1500);
            // HandleCancel resets the form, which clears the success message along with every
            // other field.
            await HandleCancel();

        }
        catch (Exception ex)
        {
            // An exception from a parent callback skips the success text and the auto-close,
            // leaving the dialog open with this message and all fields kept.
            errorMessage = "Error: " + ex.Message;
        }
    }

    /// <summary>
    /// Every close path ends here: the Cancel button, the dialog's own VisibleChanged and a
    /// finished save. The parent is told first through IsVisibleChanged and OnCancel, and only then
    /// are the fields cleared.
    /// </summary>
    private async Task HandleCancel()
    {
        await IsVisibleChanged.InvokeAsync(false);
        await OnCancel.InvokeAsync();
        ResetForm();
    }

    /// <summary>
    /// Restores the action, both banners and every form field to their starting values, including
    /// priority 50 and a fresh empty id list; availableTargetLists is left as it is.
    /// </summary>
    private void ResetForm()
    {
        selectedAction = "";
        errorMessage = "";
        successMessage = "";

        // Reset all form fields
        targetName = "";
        selectedObservatoryId = null;
        selectedEquipmentId = null;
        targetDescription = "";

        targetListItemName = "";
        selectedTargetListIds = new List<Guid>();
        targetListPriority = 50;
        targetListNotes = "";

        newTargetListName = "";
        newTargetListDescription = "";
    }

    #region Data Transfer Objects

    /// <summary>
    /// Passed to OnCreateTarget; the observatory and equipment ids come from the dropdown values
    /// that IsFormValid requires to be set.
    /// </summary>
    public class CreateTargetRequest
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = default!;
        public Guid ObservatoryId { get; set; }
        public Guid EquipmentId { get; set; }
        public DeepSkyObjectDto DeepSkyObject { get; set; } = default!;
    }

    /// <summary>
    /// Passed to OnCreateTargetList; TargetListIds holds the same list instance that is bound to
    /// the multi-select.
    /// </summary>
    public class CreateTargetListRequest
    {
        public List<Guid> TargetListIds { get; set; } = new();
        public string Name { get; set; } = "";
        public string Notes { get; set; } = default!;
        public int Priority { get; set; }
        public DeepSkyObjectDto DeepSkyObject { get; set; } = default!;
    }

    /// <summary>
    /// Passed to OnCreateNewTargetList, carrying the new list's name and description together with
    /// the first item's name, notes and priority.
    /// </summary>
    public class CreateNewTargetListRequest
    {
        public string TargetListName { get; set; } = "";
        public string TargetListDescription { get; set; } = default!;
        public string ItemName { get; set; } = "";
        public string Notes { get; set; } = default!;
        public int Priority { get; set; }
        public DeepSkyObjectDto DeepSkyObject { get; set; } = default!;
    }

    #endregion
}
