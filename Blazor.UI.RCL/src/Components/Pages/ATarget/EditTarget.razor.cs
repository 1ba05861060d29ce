/*
 * Renders a non-modal Syncfusion dialog holding a validated form for adding or editing an
 * astronomical target, with all markup built by hand through RenderTreeBuilder. A parent holds a
 * reference to the component, sets the Target parameter and calls Show. Show copies Target into
 * the private TargetModel that the form binds to, then opens the dialog. Saving goes through the
 * footer button, which validates the EditContext itself, or through Enter, which uses
 * OnValidSubmit; both reach HandleValidSubmit. HandleValidSubmit creates or updates through the
 * target API service, writes the server result back into the caller's Target object, closes the
 * dialog and raises OnClose. Target types and working directories for the dropdowns are loaded
 * into the shared SessionData and reused by later instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

/// <summary>
///     Component for creating and editing targets
/// </summary>
public class EditTarget : ApplicationComponentBase
{
    /// <summary>
    /// Reference to the rendered SfDialog, captured in BuildRenderTree and null until the first
    /// render completes, so CloseDialog and ResizeHandler can act on it only after the component
    /// has rendered.
    /// </summary>
    private SfDialog? Dialog;
    /// <summary>
    /// Reference to the EditForm, captured in RenderForm; HandleSaveClick reads its EditContext to
    /// validate the footer-button path and does not save while it is still null.
    /// </summary>
    private EditForm? Form;

    /// <summary>
    /// Error reporting service that HandleValidSubmit uses when a create or update call throws.
    /// </summary>
    [Inject] public IErrorHandlerService _errorHandler { get; set; } = null!;
    /// <summary>
    /// Session cache holding target types and working directories; OnInitializedAsync fills it, and
    /// the dropdowns and Show read from it.
    /// </summary>
    [Inject] public SessionData _sessionData { get; set; } = null!;

    /// <summary>
    /// Sequence numbers passed to the builder should stay fixed and ascending within each method so
    /// the renderer can diff consecutive renders; each Render helper restarts at 0 because it
    /// builds its own fragment, and inserted elements need numbers that don't reuse ones already
    /// given to other content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "id", "dialog-container");
        builder.AddAttribute(3, "class", "relative flex justify-center");

        // The dialog is non-modal and is displayed inside the element matched by the
        // #x-target-list selector; its close icon is off, so the footer buttons run the closing
        // path.
        builder.OpenComponent<SfDialog>(4);
        builder.AddComponentParameter(5, "class", "rounded-none sm:rounded-lg sm:m-4");
        builder.AddComponentParameter(6, "Target", "#x-target-list");
        builder.AddComponentParameter(7, "IsModal", false);
        builder.AddComponentParameter(8, "AllowDragging", false);
        builder.AddComponentParameter(9, "AllowResizing", true);
        builder.AddComponentParameter(10, "ShowCloseIcon", false);
        builder.AddComponentParameter(11, "Width", "600px");
        builder.AddComponentParameter(12, "aria-label", IsEditMode ? "Edit Target" : "Add New Target");
        builder.AddComponentParameter(13, "role", "dialog");
        builder.AddComponentParameter(14, "Visible", IsDialogVisible);
        // Two-way binding: when the dialog changes its own visibility, this writes the value back
        // so the next render matches what the dialog already shows.
        builder.AddComponentParameter(15, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => IsDialogVisible = value));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderDialogBody);
        builder.AddComponentReferenceCapture(17, value => Dialog = (SfDialog)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDialogBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogEvents>(0);
        // Before opening, the dialog may grow to the full height of its container; after opening,
        // PreventFocus stops it from setting focus on its content.
        builder.AddComponentParameter(1, "OnOpen", EventCallback.Factory.Create<BeforeOpenEventArgs>(this, (BeforeOpenEventArgs args) => args.MaxHeight = "100%"));
        builder.AddComponentParameter(2, "Opened", EventCallback.Factory.Create<OpenEventArgs>(this, (OpenEventArgs args) => args.PreventFocus = true));
        builder.CloseComponent();

        // Header, form and footer are separate fragments, so the footer buttons are not inside the
        // EditForm element.
        builder.OpenComponent<DialogTemplates>(3);
        builder.AddAttribute(4, "Header", (RenderFragment)RenderHeader);
        builder.AddAttribute(5, "Content", (RenderFragment)RenderForm);
        builder.AddAttribute(6, "FooterTemplate", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// Title and subtitle switch wording on IsEditMode, the same test that picks Update or Save in
    /// the footer.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-3");
        builder.AddMarkupContent(2, "<span class=\"e-avatar shrink-0 bg-gray-100 dark:bg-gray-700 rounded-lg\"><i class=\"e-icons e-target text-xl text-gray-500 dark:text-gray-300\"></i></span>");
        builder.OpenElement(3, "div");
        builder.OpenElement(4, "p");
        builder.AddAttribute(5, "class", "font-semibold leading-normal mb-0.5");
        builder.AddContent(6, IsEditMode ? "Edit Target" : "Add New Target");
        builder.CloseElement();
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "text-xs leading-normal text-gray-500 dark:text-gray-400 text-wrap");
        builder.AddContent(9, IsEditMode ? "Update the target details" : "Add a new astronomical target");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Show assigns a new TargetModel instance each time, so EditForm builds a fresh EditContext on
    /// the next render and drops earlier validation messages.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", TargetModel);
        // Enter in a field reaches HandleValidSubmit through this callback only after
        // DataAnnotations validation passes.
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, () => HandleValidSubmit()));
        builder.AddComponentParameter(3, "class", "x-dialog-form grid grid-cols-1 gap-4 sm:gap-3 text-sm font-medium leading-normal text-gray-700 dark:text-gray-200");
        // The EditContext argument is ignored; the field fragment reads TargetModel directly.
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
        builder.AddComponentReferenceCapture(5, value => Form = (EditForm)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Every input passes Value, ValueChanged and ValueExpression together; the expression gives
    /// EditContext the field identity it needs to track edits and to place ValidationMessage output
    /// next to the right input.
    /// </summary>
    private void RenderFormFields(RenderTreeBuilder builder)
    {
        // Applies the data-annotation attributes on TargetDto to the EditContext; without it
        // Validate and OnValidSubmit would accept any input.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        // Lists all current validation errors above the fields.
        builder.OpenComponent<ValidationSummary>(1);
        builder.AddComponentParameter(2, "class", "mb-4 p-4 bg-red-50 dark:bg-red-900/20 text-red-600 dark:text-red-300 rounded-md");
        builder.CloseComponent();

        // Basic information
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "x-form-section");
        builder.AddMarkupContent(5, "<h6 class=\"x-form-section-title\"><span>Basic Information</span></h6>");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex flex-col gap-1 mb-3");
        builder.AddMarkupContent(8, "<label>Name <span class=\"text-red-600 dark:text-red-400 font-normal\">*</span></label>");
        builder.OpenComponent<SfTextBox>(9);
        builder.AddComponentParameter(10, "Type", InputType.Text);
        builder.AddComponentParameter(11, "Placeholder", "Enter target name");
        builder.AddComponentParameter(12, "aria-label", "enter target name");
        builder.AddComponentParameter(13, "role", "textbox");
        builder.AddComponentParameter(14, "Value", TargetModel.Name);
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => TargetModel.Name = value));
        builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => TargetModel.Name));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(17);
        builder.AddComponentParameter(18, "For", (Expression<Func<string>>)(() => TargetModel.Name));
        builder.AddComponentParameter(19, "class", "text-red-500 text-xs mt-1");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "grid grid-cols-1 sm:grid-cols-2 gap-4");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "flex flex-col gap-1");
        builder.AddMarkupContent(24, "<label>Right Ascension</label>");
        // Right ascension accepts 0 to 360 and is shown with six decimals, so 12.5 displays as
        // 12.500000; there is no ValidationMessage here, so any error for this field appears only
        // in the summary.
        builder.OpenComponent<SfNumericTextBox<double>>(25);
        builder.AddComponentParameter(26, "Format", "n6");
        builder.AddComponentParameter(27, "MinValue", "0");
        builder.AddComponentParameter(28, "MaxValue", "360");
        builder.AddComponentParameter(29, "Placeholder", "0.000000");
        builder.AddComponentParameter(30, "CssClass", "w-full");
        builder.AddComponentParameter(31, "aria-label", "right ascension");
        builder.AddComponentParameter(32, "Value", TargetModel.RightAscension);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<double>(this, (double value) => TargetModel.RightAscension = value));
        builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<double>>)(() => TargetModel.RightAscension));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "flex flex-col gap-1");
        builder.AddMarkupContent(37, "<label>Declination</label>");
        // Declination is limited to -90 through 90 and uses the same six-decimal format.
        builder.OpenComponent<SfNumericTextBox<double>>(38);
        builder.AddComponentParameter(39, "Format", "n6");
        builder.AddComponentParameter(40, "MinValue", "-90");
        builder.AddComponentParameter(41, "MaxValue", "90");
        builder.AddComponentParameter(42, "Placeholder", "0.000000");
        builder.AddComponentParameter(43, "CssClass", "w-full");
        builder.AddComponentParameter(44, "aria-label", "declination");
        builder.AddComponentParameter(45, "Value", TargetModel.Declination);
        builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<double>(this, (double value) => TargetModel.Declination = value));
        builder.AddComponentParameter(47, "ValueExpression", (Expression<Func<double>>)(() => TargetModel.Declination));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Classification and context
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "x-form-section");
        builder.AddMarkupContent(50, "<h6 class=\"x-form-section-title\"><span>Classification &amp; Context</span></h6>");

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "grid grid-cols-1 sm:grid-cols-2 gap-4");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "flex flex-col gap-1");
        builder.AddMarkupContent(55, "<label>Object Type</label>");
        // Item type and value type are both TargetTypeDto, so a selection stores the whole DTO on
        // TargetModel.Type rather than just its Id.
        builder.OpenComponent<SfDropDownList<TargetTypeDto, TargetTypeDto>>(56);
        // Reads the list that OnInitializedAsync loads into SessionData.
        builder.AddComponentParameter(57, "DataSource", (IEnumerable<TargetTypeDto>)_sessionData.TargetTypes);
        builder.AddComponentParameter(58, "Placeholder", "Select object type...");
        builder.AddComponentParameter(59, "AllowFiltering", true);
        builder.AddComponentParameter(60, "FilterBarPlaceholder", "Search object types");
        builder.AddComponentParameter(61, "CssClass", "w-full");
        builder.AddComponentParameter(62, "PopupHeight", "300px");
        builder.AddComponentParameter(63, "aria-label", "object type");
        builder.AddComponentParameter(64, "Value", TargetModel.Type);
        builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<TargetTypeDto>(this, (TargetTypeDto value) => TargetModel.Type = value));
        builder.AddComponentParameter(66, "ValueExpression", (Expression<Func<TargetTypeDto>>)(() => TargetModel.Type));
        // Shared field mapping: each item is keyed by Id and shown by DisplayText.
        builder.AddAttribute(67, "ChildContent", (RenderFragment)RenderDropDownFields);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "flex flex-col gap-1");
        builder.AddMarkupContent(70, "<label>Working Directory</label>");
        // Same pattern for working directories; for a new target Show preselects the first entry
        // of the session list.
        builder.OpenComponent<SfDropDownList<WorkingDirectoryDto, WorkingDirectoryDto>>(71);
        builder.AddComponentParameter(72, "DataSource", (IEnumerable<WorkingDirectoryDto>)_sessionData.WorkingDirectories);
        builder.AddComponentParameter(73, "Placeholder", "Select working directory...");
        builder.AddComponentParameter(74, "AllowFiltering", true);
        builder.AddComponentParameter(75, "FilterBarPlaceholder", "Search working directories");
        builder.AddComponentParameter(76, "CssClass", "w-full");
        builder.AddComponentParameter(77, "PopupHeight", "300px");
        builder.AddComponentParameter(78, "aria-label", "working directory");
        builder.AddComponentParameter(79, "Value", TargetModel.WorkingDirectory);
        builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<WorkingDirectoryDto>(this, (WorkingDirectoryDto value) => TargetModel.WorkingDirectory = value));
        builder.AddComponentParameter(81, "ValueExpression", (Expression<Func<WorkingDirectoryDto>>)(() => TargetModel.WorkingDirectory));
        builder.AddAttribute(82, "ChildContent", (RenderFragment)RenderDropDownFields);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Notes
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "x-form-section mb-0");
        builder.AddMarkupContent(85, "<h6 class=\"x-form-section-title\"><span>Notes</span></h6>");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "flex flex-col gap-1");
        builder.AddMarkupContent(88, "<label>Description</label>");
        // No ValidationMessage is attached here, so any error for Description shows only in the
        // ValidationSummary.
        builder.OpenComponent<SfTextArea>(89);
        builder.AddComponentParameter(90, "Placeholder", "Enter target description");
        builder.AddComponentParameter(91, "ResizeMode", Resize.Vertical);
        builder.AddComponentParameter(92, "Rows", "3");
        builder.AddComponentParameter(93, "CssClass", "w-full");
        builder.AddComponentParameter(94, "aria-label", "description");
        builder.AddComponentParameter(95, "Value", TargetModel.Description);
        builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => TargetModel.Description = value));
        builder.AddComponentParameter(97, "ValueExpression", (Expression<Func<string>>)(() => TargetModel.Description));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Hidden submit button so Enter submits the form
        builder.OpenElement(98, "button");
        builder.AddAttribute(99, "type", "submit");
        builder.AddAttribute(100, "class", "hidden");
        builder.AddEventPreventDefaultAttribute(101, "onclick", true);
        builder.CloseElement();
    }

    /// <summary>
    /// Used by both dropdowns, so both TargetTypeDto and WorkingDirectoryDto need Id and
    /// DisplayText properties for items to display and match.
    /// </summary>
    private void RenderDropDownFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DropDownListFieldSettings>(0);
        builder.AddComponentParameter(1, "Value", "Id");
        builder.AddComponentParameter(2, "Text", "DisplayText");
        builder.CloseComponent();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-end gap-2 sm:gap-1 py-2");

        builder.OpenComponent<SfButton>(2);
        builder.AddComponentParameter(3, "CssClass", "w-1/2 sm:w-fit !ml-0");
        // Discard closes without saving; because the form edits a copy, Target keeps its earlier
        // values.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cancel()));
        builder.AddComponentParameter(5, "Type", "button");
        builder.AddComponentParameter(6, "aria-label", "discard");
        builder.AddComponentParameter(7, "role", "button");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Discard")));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(9);
        builder.AddComponentParameter(10, "CssClass", "e-primary w-1/2 sm:w-fit");
        // Save runs HandleSaveClick, which validates before anything is sent.
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSaveClick()));
        builder.AddComponentParameter(12, "Type", "button");
        builder.AddComponentParameter(13, "aria-label", "save");
        builder.AddComponentParameter(14, "role", "button");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(0, IsEditMode ? "Update" : "Save")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Loads each dropdown list only when the session copy is null or empty, so later dialogs reuse
    /// it; if the API returns no items, the request is repeated on each initialization.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (_sessionData.TargetTypes == null || _sessionData.TargetTypes.Count == 0)
        {
            _sessionData.TargetTypes = (await TargetService.GetAllTargetTypesAsync()).ToList();
        }

        if (_sessionData.WorkingDirectories == null || _sessionData.WorkingDirectories.Count == 0)
        {
            _sessionData.WorkingDirectories = (await WorkingDirectoryService.GetAllAsync()).ToList();
        }
    }

    /// <summary>
    /// Target to edit. An object with a non-empty Id opens in edit mode; null or an empty Id means
    /// add mode, and after a successful create a non-null Target receives the new record's values.
    /// </summary>
    [Parameter] public TargetDto? Target { get; set; }
    /// <summary>
    /// Raised after a save or discard has hidden the dialog, so the parent can react.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Bound to the dialog's Visible parameter; Show sets it true and CloseDialog sets it false.
    /// </summary>
    private bool IsDialogVisible { get; set; }
    /// <summary>
    /// True while HandleValidSubmit awaits the API call, reset in its finally block.
    /// </summary>
    private bool IsLoading { get; set; }
    /// <summary>
    /// Example: a null Target gives false, a Target with Guid.Empty gives false (create), and any
    /// other Guid gives true (update).
    /// </summary>
    private bool IsEditMode => Target?.Id is Guid id && id != Guid.Empty;
    /// <summary>
    /// Set when loading or saving fails and cleared each time Show opens the dialog.
    /// </summary>
    private string? ErrorMessage { get; set; }

    /// <summary>
    ///     Shows the target editing dialog. Call this method to make the dialog visible.
    /// </summary>
    public async Task Show()
    {
        // An exception while building the model is logged and skips setting IsDialogVisible, so
        // the dialog does not open.
        try
        {
            // Initialize target model
            if (Target != null)
            {
                // Create a copy of the target to avoid modifying the original
                TargetModel = new TargetDto
                {
                    Id = Target.Id,
                    Name = Target.Name,
                    Description = Target.Description,
                    RightAscension = Target.RightAscension,
                    Declination = Target.Declination,
                    Type = Target.Type,
                    WorkingDirectory = Target.WorkingDirectory,
                    CreatedAt = Target.CreatedAt,
                    UpdatedAt = Target.UpdatedAt,
                    UserId = Target.UserId
                };
            }
            else
            {
                // New targets start empty apart from the working directory default below.
                TargetModel = new TargetDto();

                // With no working directories loaded the field stays unset and the dropdown shows
                // its placeholder.
                if (_sessionData.WorkingDirectories.Any())
                {
                    TargetModel.WorkingDirectory = _sessionData.WorkingDirectories.First();
                }
            }

            ErrorMessage = null;
            IsDialogVisible = true;
            // Show is called by a parent through a component reference, outside this component's
            // own event handlers, so a render must be requested explicitly for the new model and
            // visibility to appear.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error showing target dialog");
            ErrorMessage = "An error occurred while loading the target dialog.";
        }
    }

    /// <summary>
    /// Order matters: the flag is cleared first so the next render keeps the dialog hidden, then
    /// the Syncfusion dialog is hidden, and only then is the parent told through OnClose; Dialog
    /// must already have been captured by a render.
    /// </summary>
    private async Task CloseDialog()
    {
        IsDialogVisible = false;
        await Dialog!.HideAsync();
        await OnClose.InvokeAsync();
    }

    /// <summary>
    ///Handle save button click event
    /// </summary>
    private async Task HandleSaveClick()
    {
        // The footer Save button is type "button" and sits outside the EditForm, so this path
        // runs the form's validation itself before calling HandleValidSubmit. Enter in a field
        // submits through OnValidSubmit.
        try
        {
            Console.WriteLine("Save button clicked");
            // A missing form reference counts as invalid; Validate runs every registered
            // validator, shows their messages and returns false if any field fails.
            if (Form?.EditContext == null || !Form.EditContext.Validate())
            {
                return;
            }
            await HandleValidSubmit();
        }
        catch (Exception ex)
        {
            // Errors are written to the console and surfaced through ErrorMessage, and the dialog
            // stays open.
            Console.WriteLine("Error in HandleSaveClick: " + ex.Message);
            ErrorMessage = "An error occurred while saving. Please try again.";
        }
    }

    /// <summary>
    /// Shared by the Enter path and the footer Save path, both of which validate first. On success
    /// it closes the dialog; on a null result or an exception it sets ErrorMessage and leaves the
    /// dialog open so the user can retry.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        Console.WriteLine("Form submitted");
        try
        {
            IsLoading = true;

            // Mode is decided by the Id of the Target parameter, not by TargetModel.
            if (IsEditMode)
            {
                // Update existing target
                var result = await TargetService.UpdateTargetAsync(TargetModel);

                // A null result returns early without closing; the finally block still clears
                // IsLoading.
                if (result == null)
                {
                    ErrorMessage = "Failed to update target. The target may have been modified or deleted.";
                    return;
                }

                // Update the original target with changes
                TargetModel = result;

                // Copies the saved values back onto the caller's object so the parent sees them
                // without reloading; UpdatedAt is stamped with the local UTC time, not the value
                // the server returned.
                if (Target != null)
                {
                    Target.Name = TargetModel.Name;
                    Target.Description = TargetModel.Description;
                    Target.RightAscension = TargetModel.RightAscension;
                    Target.Declination = TargetModel.Declination;
                    Target.Type = TargetModel.Type;
                    Target.WorkingDirectory = TargetModel.WorkingDirectory;
                    Target.UpdatedAt = DateTime.UtcNow;
                }
            }
            else
            {
                // Create new target
                TargetModel.CreatedAt = DateTime.UtcNow;
                // The request carries the CreatedAt stamped just above; the returned DTO holds
                // what the service assigned, including the new Id.
                var result = await TargetService.CreateTargetAsync(TargetModel);

                if (result == null)
                {
                    ErrorMessage = "Failed to create target. Please try again.";
                    return;
                }

                // Update the original target ref with new data
                if (Target != null && result != null)
                {
                    // In add mode with a non-null Target (empty Id), the new Id is written here,
                    // so the same Target object opens in edit mode on the next Show.
                    Target.Id = result.Id;
                    Target.Name = result.Name;
                    Target.Description = result.Description;
                    Target.RightAscension = result.RightAscension;
                    Target.Declination = result.Declination;
                    Target.Type = result.Type;
                    Target.WorkingDirectory = result.WorkingDirectory;
                    Target.CreatedAt = result.CreatedAt;
                    Target.UpdatedAt = result.UpdatedAt;
                    Target.UserId = result.UserId;
                }
            }

            // Reached only after a successful create or update.
            await CloseDialog();
        }
        catch (Exception ex)
        {
            // Reports the exception through the shared error handler and keeps the dialog open
            // with a generic message.
            await _errorHandler.HandleErrorAsync("Error adding/saving target", "", ex, true, true);
            ErrorMessage = "An error occurred while saving the target. Please try again.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Discards edits: TargetModel is left as it is and rebuilt on the next Show.
    /// </summary>
    private async Task Cancel()
    {
        Console.WriteLine("Cancel button clicked");
        await CloseDialog();
    }

    /// <summary>
    /// Callable from JavaScript through an object reference to this component; it ignores any
    /// message other than resizeAction and does nothing before the dialog has been captured.
    /// </summary>
    [JSInvokable]
    public async Task ResizeHandler(string message, int windowWidth)
    {
        if (message == "resizeAction" && Dialog != null)
        {
            // Determine if we should switch between mobile and fullscreen mode
            bool isMobile = windowWidth <= 640;

            // Close the dialog and immediately reopen it with the appropriate mode
            await Dialog.HideAsync();
            // The flag is SfDialog's full-screen option: a width of 640 gives true and the dialog
            // reopens full screen, while 641 gives false and it reopens at its normal 600px width.
            await Dialog.ShowAsync(isMobile);
        }
    }

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;
    [Inject] private ILogger<EditTarget> Logger { get; set; } = default!;
    /// <summary>
    /// Working directory API, used only by OnInitializedAsync to fill the session list.
    /// </summary>
    [Inject] private IWorkingDirectoryApiService WorkingDirectoryService { get; set; } = default!;
    /// <summary>
    /// Target API, used by OnInitializedAsync for target types and by HandleValidSubmit for create
    /// and update.
    /// </summary>
    [Inject] private ITargetApiService TargetService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Form model edited by the dialog; it starts as an empty DTO so the form can render before
    /// Show runs, and Show replaces it with a copy of Target or a fresh DTO.
    /// </summary>
    private TargetDto TargetModel { get; set; } = new();
}
