/*
 * Runs a modal dialog that creates or edits one storage working directory: a name, a base path,
 * three more storage paths and an ordered list of sub path segments. OnParametersSet copies the
 * incoming WorkingDirectory into WorkingDirectoryModel. Every edit works on that copy, which is
 * bound through one EditContext and checked by the injected FluentValidation validator. Segments
 * are free text, a placeholder from the session cache or a directory separator, and their sequence
 * comes from their Order numbers, not from list position. The footer Save button submits the form
 * by its id, and a valid submit updates or creates the record through the API service, then closes
 * the dialog and raises OnClose. The whole markup tree is built by hand in BuildRenderTree and its
 * helper fragments.
 */
using Blazor.Model.SessionData;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Settings;
using Microsoft.AspNetCore.Components.Forms;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Buttons;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Services.View.Logic.Interfaces;
using System.IO;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazored.FluentValidation;
using FluentValidation;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;
using KeyboardEventArgs = Microsoft.AspNetCore.Components.Web.KeyboardEventArgs;

#nullable disable

namespace Blazor.UI.RCL.Components.Pages.Settings.Storage;

/// <summary>
/// Show is the public way to make the dialog visible, and OnClose is raised after the dialog hides,
/// whether the user saved or cancelled.
/// </summary>
public class EditStorage : ApplicationComponentBase
{
    /// <summary>
    /// Receives save failures from HandleValidSubmit, together with a localized message made of the
    /// Error, Saving and Storage resources.
    /// </summary>
    [Inject] public IErrorHandlerService _errorHandler { get; set; }    
    /// <summary>
    /// Holds the placeholder list for the whole session. LoadPlaceholders fills it once when it is
    /// empty, and the add dropdown, the inline edit dropdown, the placeholder chips and the example
    /// preview all read it.
    /// </summary>
    [Inject] public SessionData _sessionData { get; set; }
    /// <summary>
    /// The record to edit, or null to create a new one. Only OnParametersSet and IsEditMode read
    /// it, and edits go to WorkingDirectoryModel, never back into this object.
    /// </summary>
    [Parameter]
    public WorkingDirectoryDto WorkingDirectory { get; set; }
    /// <summary>
    /// Raised by CloseDialog after the dialog has been hidden, on both the save path and the cancel
    /// path.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// The working copy that the form binds to and that SaveDirectory sends. OnParametersSet
    /// replaces it with a new object, so EnsureEditContext compares references to notice the
    /// change.
    /// </summary>
    private WorkingDirectoryDto WorkingDirectoryModel { get; set; } = new WorkingDirectoryDto();

    /// <summary>
    /// Bound to the main SfDialog's Visible parameter and kept current through VisibleChanged, so
    /// the next render keeps the dialog open or closed.
    /// </summary>
    private bool IsDialogVisible { get; set; }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree, so it stays null until the first render.
    /// ResizeHandler checks for that before using it.
    /// </summary>
    private SfDialog Dialog;

    /// <summary>
    /// Only picks the dialog title. Whether a save updates or creates depends on the working copy's
    /// Id in SaveDirectory.
    /// </summary>
    private bool IsEditMode => WorkingDirectory?.Id != null && WorkingDirectory.Id != Guid.Empty;

    /// <summary>
    /// The kind of segment the add panel offers. It decides which input RenderAddPathElement shows
    /// and what AddPathElement appends.
    /// </summary>
    private enum PathElementType
    {
        FreeText,
        Placeholder,
        Separator
    }

    /// <summary>
    /// Stored as a string and read back through SelectedPathElementType, so this field only ever
    /// holds one of the enum names.
    /// </summary>
    private string _selectedPathElementTypeValue = PathElementType.FreeText.ToString();

    /// <summary>
    /// The free text being typed. ValidateFreeText updates it on every input, and AddPathElement
    /// clears it after a successful add.
    /// </summary>
    private string _newPathSegment = string.Empty;
    /// <summary>
    /// UniqueName of the placeholder chosen in the add dropdown. An empty value disables that
    /// dropdown's add button.
    /// </summary>
    private string _selectedPlaceholder = string.Empty;
    /// <summary>
    /// A localized error message for the free text input. An empty string means the text is valid.
    /// </summary>
    private string _freeTextValidationError = string.Empty;
    /// <summary>
    /// The draft value of the element in inline edit. It reaches the element only through SaveEdit,
    /// so CancelEdit can drop it without side effects.
    /// </summary>
    private string _editingValue = string.Empty;
    /// <summary>
    /// Gives the EditForm's form element the id "storage-edit-form". The footer Save button names
    /// this id in its form attribute because the footer is rendered outside the form.
    /// </summary>
    private readonly Dictionary<string, object> _storageFormAttributes = new()
    {
        ["id"] = "storage-edit-form"
    };

    /// <summary>
    /// Parses the stored string back to the enum. Any value that does not parse falls back to
    /// FreeText.
    /// </summary>
    private PathElementType SelectedPathElementType
    {
        get
        {
            return Enum.TryParse(_selectedPathElementTypeValue, out PathElementType type)
                ? type
                : PathElementType.FreeText;
        }
    }

    /// <summary>
    /// Also true before the first keystroke, so the free text add button starts enabled and
    /// AddPathElement has to validate again on click.
    /// </summary>
    private bool IsFreeTextValid => string.IsNullOrEmpty(_freeTextValidationError);
    /// <summary>
    /// Handed to FluentValidationValidator in RenderFormFields, so the EditForm runs these rules
    /// before it calls OnValidSubmit.
    /// </summary>
    [Inject] private IValidator<WorkingDirectoryDto> _validator { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private ILogger<EditStorage> Logger { get; set; }
    /// <summary>
    /// Supplies the directory picker that BrowseStoragePathAsync opens.
    /// </summary>
    [Inject] private IFileInteropService FileInteropService { get; set; }
    [Inject] private IWorkingDirectoryApiService WorkingDirectoryApiService { get; set; }
    [Inject] private ITargetApiService TargetService { get; set; }
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Fills the placeholder cache first, then makes sure an EditContext exists for whatever model
    /// is current at that point.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadPlaceholders();
        EnsureEditContext();
    }

    /// <summary>
    /// Calls the API only while the session list is empty, so reopening the dialog reuses the
    /// cached list. An empty API result leaves the list empty, and the next load asks again. The
    /// default selection is the first placeholder's UniqueName, or an empty string when there are
    /// none.
    /// </summary>
    private async Task LoadPlaceholders()
    {
        if (_sessionData.Placeholders.Count == 0)
        {
            _sessionData.Placeholders = (await WorkingDirectoryApiService.GetPlaceholdersAsync()).ToList();
        }

        _selectedPlaceholder = _sessionData.Placeholders.FirstOrDefault()?.UniqueName ?? string.Empty;
        StateHasChanged();
    }

    /// <summary>
    /// Serves as the oninput handler of the free text box, and AddPathElement calls it again before
    /// adding. It stores the raw value first, so _newPathSegment always follows what is typed, even
    /// when the text is invalid.
    /// </summary>
    private void ValidateFreeText(ChangeEventArgs args)
    {
        string value = args.Value?.ToString() ?? string.Empty;
        _newPathSegment = value;
        // The blank check runs first, so text made only of spaces gets the not-empty message
        // instead of the invalid-characters message.
        if (string.IsNullOrWhiteSpace(value))
        {
            _freeTextValidationError = localizer["PathElementNotEmpty"];
        }
        else if (!Regex.IsMatch(value, @"^[a-zA-Z0-9_ -]+(?<![\s])$|^[a-zA-Z0-9_ -]*[a-zA-Z0-9_-]+[a-zA-Z0-9_ -]*$")
            || value.Contains('/')
            || value.Contains('\\'))
        {
            // Reached when the text contains anything other than ASCII letters, digits,
            // underscore, space and hyphen, or has no character besides spaces, or contains a
            // slash or backslash. For example "Raw Data_01" passes and "M31/Lights" ends up here.
            _freeTextValidationError = localizer["PathElementInvalidChars"];
        }
        else
        {
            _freeTextValidationError = string.Empty;
        }

        // Re-renders so the error line and the add button's disabled state follow each keystroke.
        StateHasChanged();
    }

    /// <summary>
    /// The one element currently in inline edit. RenderPathElementItem finds it by reference, and
    /// StartEdit replaces it, which drops any earlier unsaved draft.
    /// </summary>
    private Shared.Model.DTO.Settings.SubPathElementDto? _editingElement;

    /// <summary>
    /// When set, AddPathElement puts the new element at this Order instead of at the end, then
    /// resets it to null.
    /// </summary>
    private int? _insertBeforeIndex;

    /// <summary>
    /// Builds a fresh copy that includes new SubPathElementDto objects, so reordering and inline
    /// edits leave the parameter's elements alone. A null segment list becomes an empty list. This
    /// runs every time the parent supplies parameters, and each run replaces the working copy and,
    /// through EnsureEditContext, the EditContext.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (WorkingDirectory is not null)
        {
            WorkingDirectoryModel = new Shared.Model.DTO.Settings.WorkingDirectoryDto
            {
                Id = WorkingDirectory.Id,
                Name = WorkingDirectory.Name,
                SubPathElements = WorkingDirectory.SubPathElements?
                    .Select(e => new Shared.Model.DTO.Settings.SubPathElementDto
                    {
                        Id = e.Id,
                        PathSegment = e.PathSegment,
                        Order = e.Order,
                        WorkingDirectoryId = e.WorkingDirectoryId
                    })
                    .ToList() ?? new List<Shared.Model.DTO.Settings.SubPathElementDto>(),
                BasePath = WorkingDirectory.BasePath,
                ArchivePath = WorkingDirectory.ArchivePath,
                NotImportedPath = WorkingDirectory.NotImportedPath,
                CalibrationFilesPath = WorkingDirectory.CalibrationFilesPath
            };

            // Treats the loaded base path as the last auto-initialized one. Stored paths equal to
            // base path plus child folder then count as derived and follow later base path
            // changes. For example, with base "C:\Astro" and archive "C:\Astro\Archive", the
            // archive path moves along when the base changes.
            _lastAutoInitializedBasePath = WorkingDirectoryModel.BasePath;
        }
        else
        {
            // A new record has no derived paths, so InitializeStoragePathsFromBasePath will only
            // fill paths that are still empty.
            WorkingDirectoryModel = new Shared.Model.DTO.Settings.WorkingDirectoryDto();
            _lastAutoInitializedBasePath = null;
        }

        // Resets the add dropdown to the first cached placeholder, or to empty when the cache is
        // empty.
        _selectedPlaceholder = _sessionData.Placeholders.FirstOrDefault()?.UniqueName ?? string.Empty;
        EnsureEditContext();
    }

    /// <summary>
    /// Switching to Placeholder selects the first placeholder again, because AddPathElement clears
    /// the selection after each add and the add button would otherwise stay disabled.
    /// </summary>
    private void SelectPathElementType(PathElementType pathElementType)
    {
        _selectedPathElementTypeValue = pathElementType.ToString();
        if (pathElementType == PathElementType.Placeholder)
        {
            _selectedPlaceholder = _sessionData.Placeholders.FirstOrDefault()?.UniqueName ?? string.Empty;
        }
    }

    private void OnSelectedPlaceholderChanged(string value)
    {
        _selectedPlaceholder = value ?? string.Empty;
    }

    private void OnEditingPlaceholderChanged(string value)
    {
        _editingValue = value ?? string.Empty;
    }

    private void OnEditingTextInput(ChangeEventArgs args)
    {
        _editingValue = args.Value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// The selected kind gets the extra primary pill class, and the other two keep the plain pill
    /// styling.
    /// </summary>
    private string GetPathElementTypeButtonClass(PathElementType pathElementType)
    {
        return SelectedPathElementType == pathElementType
            ? "am-settings-pill am-settings-pill--primary storage-type-toggle"
            : "am-settings-pill storage-type-toggle";
    }

    /// <summary>
    /// True while an inline text input inside a list box item has focus. ListBoxItemKeyDown and
    /// OnActionBegin read it.
    /// </summary>
    private bool isEditing = false;

    /// <summary>
    /// Wired to onfocusin of the inline text input. onBlurTBinLB, below, is wired to its
    /// onfocusout.
    /// </summary>
    void keyPressTBinLB()
    {
        isEditing = true;
    }

    void onBlurTBinLB()
    {
        isEditing = false;
    }

    /// <summary>
    /// Sets PreventDefaultAction on the list box key event to true when no inline input has focus,
    /// and to false while one has focus.
    /// </summary>
    private void ListBoxItemKeyDown(ListBoxKeyDownEventArgs args)
    {
        args.PreventDefaultAction = !isEditing;
    }

    /// <summary>
    /// Cancels list box actions for as long as an inline text input has focus.
    /// </summary>
    public void OnActionBegin(ActionBeginEventArgs args)
    {
        args.Cancel = isEditing;
    }

    /// <summary>
    /// Only sets the flag and re-renders, and the SfDialog opens through its Visible parameter.
    /// Nothing is awaited, so the method finishes synchronously.
    /// </summary>
    public async Task Show()
    {
        IsDialogVisible = true;
        StateHasChanged();
    }

    // This is the handler for the modal resize
    [JSInvokable]
    public async Task ResizeHandler(string message, int windowWidth)
    {
        // Only the "resizeAction" message acts, and only once the dialog reference has been
        // captured. The dialog is hidden and shown again, and ShowAsync gets whether the window is
        // at most 640 pixels wide: 600 gives true, 800 gives false.
        if (message == "resizeAction" && Dialog != null)
        {
            bool isMobile = windowWidth <= 640;
            await Dialog.HideAsync();
            await Dialog.ShowAsync(isMobile);
        }
    }

    /// <summary>
    /// Clears the flag before hiding, so a render after HideAsync keeps the dialog closed. The
    /// parent is notified only after the dialog has been hidden.
    /// </summary>
    private async Task CloseDialog()
    {
        IsDialogVisible = false;
        await Dialog.HideAsync();
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// EditForm calls this only after validation passes, which happens when the footer Save button
    /// submits. If saving throws, CloseDialog is skipped, so the dialog stays open with its input
    /// intact while the error handler reports the failure.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        Console.WriteLine("Form submitted");
        try
        {
            await SaveDirectory();
            await CloseDialog();
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Saving"]}  {localizer["Storage"]}", "", ex, true);
        }
    }

    /// <summary>
    /// A working copy whose Id is not Guid.Empty is updated, and one whose Id is still Guid.Empty
    /// is created. The copy made in OnParametersSet carries the edited record's Id across.
    /// </summary>
    private async Task SaveDirectory()
    {
        if (WorkingDirectoryModel.Id != Guid.Empty)
        {
             await WorkingDirectoryApiService.UpdateAsync(WorkingDirectoryModel);
        }
        else
        {
            await WorkingDirectoryApiService.CreateAsync(WorkingDirectoryModel);
        }
    }

    /// <summary>
    /// Builds one segment from the selected kind. Nothing is added when the free text fails
    /// validation or no placeholder is selected, while a separator is always added. The inputs are
    /// reset only after a successful add.
    /// </summary>
    private void AddPathElement()
    {
        string? segmentToAdd = string.Empty;
        bool shouldAdd = false;

        switch (SelectedPathElementType)
        {
            case PathElementType.FreeText:
                // Validates the stored text again. Clicking add with an untouched empty box then
                // shows the not-empty message, because the error is still empty until the first
                // input.
                ValidateFreeText(new ChangeEventArgs { Value = _newPathSegment });
                if (IsFreeTextValid && !string.IsNullOrWhiteSpace(_newPathSegment))
                {
                    // Surrounding spaces are trimmed before storing: " Lights " becomes "Lights".
                    segmentToAdd = _newPathSegment.Trim();
                    shouldAdd = true;
                }
                break;
            case PathElementType.Placeholder:
                if (!string.IsNullOrEmpty(_selectedPlaceholder))
                {
                    segmentToAdd = _selectedPlaceholder;
                    shouldAdd = true;
                }
                break;
            case PathElementType.Separator:
                // Uses the directory separator of the platform this code runs on.
                // RenderPathElementItem compares segments to the same string to draw separator
                // chips.
                segmentToAdd = Path.DirectorySeparatorChar.ToString();
                shouldAdd = true;
                break;
        }

        if (shouldAdd)
        {
            // A record with no segment list gets one here, so the first add on a new record works.
            WorkingDirectoryModel.SubPathElements ??= new List<Shared.Model.DTO.Settings.SubPathElementDto>();

            // Appends after the highest Order, not after the count. Orders 1, 2 and 5 give 6, and
            // an empty list gives 1.
            int newOrder = WorkingDirectoryModel.SubPathElements.Any() 
                ? WorkingDirectoryModel.SubPathElements.Max(e => e.Order) + 1 
                : 1;

            // Makes room at the requested position by pushing later elements up one. With orders
            // 1, 2, 3 and an index of 2, the tentative 4 becomes 2, the old 2 and 3 become 3 and
            // 4, and the new element takes 2. An index above the tentative order is ignored and
            // the element is appended.
            if (_insertBeforeIndex.HasValue && _insertBeforeIndex.Value <= newOrder)
            {
                newOrder = _insertBeforeIndex.Value;
                foreach (var e in WorkingDirectoryModel.SubPathElements.Where(e => e.Order >= newOrder))
                {
                    e.Order++;
                }
            }

            var newElement = new Shared.Model.DTO.Settings.SubPathElementDto
            {
                PathSegment = segmentToAdd,
                Order = newOrder
            };

            WorkingDirectoryModel.SubPathElements.Add(newElement);
            
            // Re-sorts so that the list order matches Order right after an add.
            WorkingDirectoryModel.SubPathElements = WorkingDirectoryModel.SubPathElements
                .OrderBy(e => e.Order)
                .ToList();

            // Clearing _selectedPlaceholder disables the placeholder add button until the user
            // picks a placeholder again, and the insert position is used only once.
            _newPathSegment = string.Empty;
            _selectedPlaceholder = string.Empty;
            _freeTextValidationError = string.Empty;
            _insertBeforeIndex = null;
        }

        // Re-renders even when nothing was added, so a validation message set just above becomes
        // visible.
        StateHasChanged();
    }

    /// <summary>
    /// Removes the element, then renumbers the rest from 1 in their current order so that Order
    /// stays gap-free. Removing 2 from 1, 2, 3, 4 leaves 1, 3, 4, which becomes 1, 2, 3. Nothing
    /// happens when the element is not in the list.
    /// </summary>
    private void RemovePathElement(Shared.Model.DTO.Settings.SubPathElementDto element)
    {
        if (WorkingDirectoryModel.SubPathElements?.Remove(element) == true)
        {
            // Reorder remaining elements
            int order = 1;
            foreach (var e in WorkingDirectoryModel.SubPathElements.OrderBy(e => e.Order))
            {
                e.Order = order++;
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// Swaps Order with the nearest element that has a smaller Order. The list itself is not
    /// re-sorted, because the list box sorts its DataSource on every render. Moving the element
    /// with Order 3 up in 1, 2, 3 swaps it with 2, and the first element has no predecessor, so
    /// nothing happens.
    /// </summary>
    private void MoveElementUp(Shared.Model.DTO.Settings.SubPathElementDto element)
    {
        var previousElement = WorkingDirectoryModel.SubPathElements
            .Where(e => e.Order < element.Order)
            .OrderByDescending(e => e.Order)
            .FirstOrDefault();

        if (previousElement != null)
        {
            // Swap orders
            int tempOrder = previousElement.Order;
            previousElement.Order = element.Order;
            element.Order = tempOrder;

            StateHasChanged();
        }
    }

    /// <summary>
    /// The mirror of MoveElementUp: swaps Order with the nearest element that has a larger Order.
    /// Nothing happens for the last element.
    /// </summary>
    private void MoveElementDown(Shared.Model.DTO.Settings.SubPathElementDto element)
    {
        var nextElement = WorkingDirectoryModel.SubPathElements
            .Where(e => e.Order > element.Order)
            .OrderBy(e => e.Order)
            .FirstOrDefault();

        if (nextElement != null)
        {
            // Swap orders
            int tempOrder = nextElement.Order;
            nextElement.Order = element.Order;
            element.Order = tempOrder;

            StateHasChanged();
        }
    }

    /// <summary>
    /// Disables the up button of the first element. A null list gives false.
    /// </summary>
    private bool IsFirstPathElement(Shared.Model.DTO.Settings.SubPathElementDto element)
    {
        return WorkingDirectoryModel.SubPathElements?.OrderBy(e => e.Order).FirstOrDefault() == element;
    }

    /// <summary>
    /// Disables the down button of the last element. A null list gives false.
    /// </summary>
    private bool IsLastPathElement(Shared.Model.DTO.Settings.SubPathElementDto element)
    {
        return WorkingDirectoryModel.SubPathElements?.OrderBy(e => e.Order).LastOrDefault() == element;
    }

    /// <summary>
    /// Copies the current segment into the draft, so the inline editor starts from the stored
    /// value.
    /// </summary>
    private void StartEdit(Shared.Model.DTO.Settings.SubPathElementDto element)
    {
        _editingElement = element;
        _editingValue = element.PathSegment;
    }

    /// <summary>
    /// A blank draft is ignored and the editor stays open. Otherwise the draft is written into the
    /// element and edit mode ends. The check button and Enter in the inline text input both call
    /// this.
    /// </summary>
    private void SaveEdit()
    {
        if (_editingElement != null && !string.IsNullOrWhiteSpace(_editingValue))
        {
            _editingElement.PathSegment = _editingValue;
            _editingElement = null;
            _editingValue = string.Empty;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Leaves the element's PathSegment untouched, since only the separate draft is thrown away.
    /// </summary>
    private void CancelEdit()
    {
        _editingElement = null;
        _editingValue = string.Empty;
    }

    /// <summary>
    /// Called by the header Close button and the footer Cancel button. Nothing is saved, but
    /// OnClose is still raised through CloseDialog.
    /// </summary>
    private async Task Cancel()
    {
        Console.WriteLine("Cancel button clicked");
        await CloseDialog();
    }

    /// <summary>
    /// The trimmed base path that the derived paths were last computed from, or the base path
    /// loaded for editing. IsAutoInitializedPath compares against it to tell derived paths from
    /// paths the user typed.
    /// </summary>
    private string? _lastAutoInitializedBasePath;

    /// <summary>
    /// Names the four path fields, so one browse handler and one render helper can serve all of
    /// them.
    /// </summary>
    private enum StoragePathField
    {
        BasePath,
        ArchivePath,
        NotImportedPath,
        CalibrationFilesPath
    }

    /// <summary>
    /// Opens the picker at the field's current value only when that value names an existing
    /// directory. A blank result, such as a cancelled picker, returns before anything changes.
    /// </summary>
    private async Task BrowseStoragePathAsync(StoragePathField field)
    {
        string? currentValue = field switch
        {
            StoragePathField.BasePath => WorkingDirectoryModel.BasePath,
            StoragePathField.ArchivePath => WorkingDirectoryModel.ArchivePath,
            StoragePathField.NotImportedPath => WorkingDirectoryModel.NotImportedPath,
            StoragePathField.CalibrationFilesPath => WorkingDirectoryModel.CalibrationFilesPath,
            _ => null
        };

        var directory = await FileInteropService.PickDirectoryAsync(GetExistingStartingDirectory(currentValue));
        if (string.IsNullOrWhiteSpace(directory))
        {
            return;
        }

        // Writes the chosen path and notifies the EditContext, so that field's validation message
        // refreshes. The notification is skipped while no context exists.
        switch (field)
        {
            case StoragePathField.BasePath:
                WorkingDirectoryModel.BasePath = directory;
                _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => WorkingDirectoryModel.BasePath));
                // Choosing a base path also derives the other three paths from it.
                InitializeStoragePathsFromBasePath();
                break;
            case StoragePathField.ArchivePath:
                WorkingDirectoryModel.ArchivePath = directory;
                _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => WorkingDirectoryModel.ArchivePath));
                break;
            case StoragePathField.NotImportedPath:
                WorkingDirectoryModel.NotImportedPath = directory;
                _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => WorkingDirectoryModel.NotImportedPath));
                break;
            case StoragePathField.CalibrationFilesPath:
                WorkingDirectoryModel.CalibrationFilesPath = directory;
                _editContext?.NotifyFieldChanged(FieldIdentifier.Create(() => WorkingDirectoryModel.CalibrationFilesPath));
                break;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Called when the base path field loses focus and after the base path is browsed. A blank base
    /// path changes nothing, not even _lastAutoInitializedBasePath.
    /// </summary>
    private void InitializeStoragePathsFromBasePath()
    {
        var basePath = WorkingDirectoryModel.BasePath?.Trim();
        if (string.IsNullOrWhiteSpace(basePath))
        {
            return;
        }

        // For example, after the last base "C:\Astro", an archive path of "C:\Astro\Archive"
        // becomes "D:\Data\Archive" when the base is changed to "D:\Data", while a typed
        // "E:\Store" is kept as it is.
        var changed = false;
        changed |= TryInitializePath(WorkingDirectoryModel.ArchivePath, value => WorkingDirectoryModel.ArchivePath = value, "Archive");
        changed |= TryInitializePath(WorkingDirectoryModel.NotImportedPath, value => WorkingDirectoryModel.NotImportedPath = value, "NotImported");
        changed |= TryInitializePath(WorkingDirectoryModel.CalibrationFilesPath, value => WorkingDirectoryModel.CalibrationFilesPath = value, "Calibration");

        // Stored even when no path changed, so the next base change is compared with this base.
        _lastAutoInitializedBasePath = basePath;

        if (changed)
        {
            StateHasChanged();
        }

        // Overwrites a field only when it is empty or still equals the child path of the last
        // auto-initialized base. It returns true only when the value actually changes. It uses the
        // trimmed basePath captured from the enclosing method.
        bool TryInitializePath(string? currentValue, Action<string> setValue, string childFolder)
        {
            if (!string.IsNullOrWhiteSpace(currentValue) && !IsAutoInitializedPath(currentValue, childFolder))
            {
                return false;
            }

            var nextValue = BuildChildPath(basePath, childFolder);
            // Ignoring case keeps "c:\astro\Archive" and "C:\Astro\Archive" from counting as a
            // change.
            if (string.Equals(currentValue, nextValue, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            setValue(nextValue);
            return true;
        }
    }

    /// <summary>
    /// Returns false when no base has been recorded yet, so on a new record only empty fields get
    /// filled.
    /// </summary>
    private bool IsAutoInitializedPath(string? currentValue, string childFolder)
    {
        if (string.IsNullOrWhiteSpace(_lastAutoInitializedBasePath))
        {
            return false;
        }

        var autoValue = BuildChildPath(_lastAutoInitializedBasePath, childFolder);
        return string.Equals(currentValue, autoValue, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Joins the trimmed base and the child with Path.Combine. If that throws, the fallback strips
    /// trailing separators and joins with the platform separator, so "C:\Astro\" and "Archive" give
    /// "C:\Astro\Archive" on Windows.
    /// </summary>
    private static string BuildChildPath(string basePath, string childFolder)
    {
        try
        {
            return Path.Combine(basePath.Trim(), childFolder);
        }
        catch
        {
            return $"{basePath.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)}{Path.DirectorySeparatorChar}{childFolder}";
        }
    }

    /// <summary>
    /// Without example data the helper gets null for the placeholders. With example data it gets
    /// the session placeholder list.
    /// </summary>
    private string GeneratePathPreview(bool withExampleData)
    {
        return Blazor.UI.RCL.Helpers.WorkingDirectoryPreviewHelper.GenerateSafePathPreview(
            WorkingDirectoryModel,
            withExampleData,
            withExampleData ? _sessionData.Placeholders : null);
    }

    /// <summary>
    /// Returns an absolute path only for a directory that exists. A blank value, a template-looking
    /// value, a missing directory or a GetFullPath that throws all give null to the picker.
    /// </summary>
    private static string? GetExistingStartingDirectory(string? startingDirectory)
    {
        if (string.IsNullOrWhiteSpace(startingDirectory) || LooksLikeTemplatePath(startingDirectory))
        {
            return null;
        }

        try
        {
            var path = Path.GetFullPath(startingDirectory);
            return Directory.Exists(path) ? path : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// True for a pair of percent signs with at least one other character between them, or for any
    /// brace. "D:\%x%\Raw" matches, while "50%" and "%%" do not.
    /// </summary>
    private static bool LooksLikeTemplatePath(string value)
    {
        return Regex.IsMatch(value, @"%[^%]+%") || value.Contains('{') || value.Contains('}');
    }

    /// <summary>
    /// Shared by the EditForm and the field notifications in BrowseStoragePathAsync.
    /// </summary>
    private EditContext? _editContext;
    /// <summary>
    /// The model that _editContext was created for. EnsureEditContext compares the current working
    /// copy against it.
    /// </summary>
    private WorkingDirectoryDto? _editContextModel;
    /// <summary>
    /// Bound to the help SfDialog. The footer Help button sets it, and the help dialog's Close
    /// button clears it.
    /// </summary>
    private bool IsHelpDialogVisible;

    /// <summary>
    /// Creates a new EditContext only when the working copy is a different object, so field state
    /// and validation messages survive re-renders of the same model.
    /// </summary>
    private void EnsureEditContext()
    {
        if (!ReferenceEquals(_editContextModel, WorkingDirectoryModel))
        {
            _editContextModel = WorkingDirectoryModel;
            _editContext = new EditContext(WorkingDirectoryModel);
        }
    }

    /// <summary>
    /// Emitted as raw markup at the top of every render. The rules target the storage-path-list,
    /// storage-path-chip and storage-type-toggle classes set on the list box, chips and kind toggle
    /// buttons, and use !important to take precedence over the components' own styles.
    /// </summary>
    private const string StorageDialogStyles = """
        <style>
            .storage-path-list .e-list-item {
                height: auto !important;
                min-height: 0 !important;
                line-height: 1.4 !important;
                padding-block: 0.35rem !important;
            }

            .storage-path-list .e-list-item .e-list-text {
                line-height: 1.4 !important;
            }

            .storage-path-list .e-list-parent,
            .storage-path-list .e-list-item {
                background: transparent !important;
            }

            .storage-path-chip.e-chip,
            .storage-path-chip .e-chip-content {
                line-height: 1.4 !important;
            }

            .storage-type-toggle {
                min-height: 2.35rem;
                padding: 0.55rem 0.95rem;
                font-size: 0.88rem;
                font-weight: 700;
            }

            .storage-type-toggle:not(.am-settings-pill--primary):hover,
            .storage-type-toggle:not(.am-settings-pill--primary):focus-visible {
                border-color: color-mix(in srgb, var(--color-sf-primary) 26%, var(--am-card-border)) !important;
                background: color-mix(in srgb, var(--color-sf-primary) 7%, var(--am-card-bg-soft)) !important;
                color: var(--color-sf-primary) !important;
                outline: none;
            }
        </style>
        """;

    /// <summary>
    /// Class strings shared by the close buttons, the sections, the preview rows and the icon and
    /// add buttons.
    /// </summary>
    private const string CloseButtonClass = "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900";
    private const string SectionClass = "rounded-2xl border border-slate-200 p-4 dark:border-slate-800";
    private const string PreviewRowClass = "flex flex-wrap items-center gap-1 rounded-xl bg-gray-50 p-3 dark:bg-gray-800 break-all";
    private const string IconButtonClass = "am-action-btn am-action-btn--icon";
    private const string AddButtonClass = "am-action-btn am-action-btn--icon am-action-btn--primary shrink-0 self-center";

    /// <summary>
    /// Renders the styles, then the help dialog, then the main dialog inside a section. Sequence
    /// numbers are fixed per call site so Blazor's diff can match frames between renders. New
    /// frames need numbers that are unique within their builder, and existing numbers should stay
    /// as they are.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, StorageDialogStyles);
        RenderHelpDialog(builder);

        var dialogTitle = IsEditMode
            ? localizer["EditWithParam", localizer["Storage"]]
            : localizer["AddWithParam", localizer["Storage"]];

        builder.OpenElement(62, "section");
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "id", "dialog-container");
        // The main dialog has no close icon, dragging or resizing. Its header has its own Close
        // button wired to Cancel, so closing goes through CloseDialog and raises OnClose.
        builder.OpenComponent<SfDialog>(65);
        builder.AddComponentParameter(66, "CssClass", "am-dialog am-settings-dialog");
        builder.AddComponentParameter(67, "IsModal", true);
        builder.AddComponentParameter(68, "AllowDragging", false);
        builder.AddComponentParameter(69, "EnableResize", false);
        builder.AddComponentParameter(70, "ShowCloseIcon", false);
        builder.AddComponentParameter(71, "Width", "720px");
        builder.AddComponentParameter(72, "aria-label", dialogTitle);
        builder.AddComponentParameter(73, "role", "dialog");
        builder.AddComponentParameter(74, "Visible", IsDialogVisible);
        // Keeps IsDialogVisible in step when the dialog changes its own visibility.
        builder.AddComponentParameter(75, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { IsDialogVisible = value; }));
        builder.AddComponentParameter(76, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(77);
            dialogBuilder.AddComponentParameter(78, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(79, "div");
                headerBuilder.AddAttribute(80, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                headerBuilder.OpenElement(81, "div");
                headerBuilder.AddAttribute(82, "class", "min-w-0");
                headerBuilder.OpenElement(83, "h2");
                headerBuilder.AddAttribute(84, "class", "am-dialog-title am-settings-dialog__title mb-0");
                headerBuilder.AddContent(85, (string)dialogTitle);
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
                headerBuilder.OpenElement(87, "button");
                headerBuilder.AddAttribute(88, "type", "button");
                headerBuilder.AddAttribute(89, "class", CloseButtonClass);
                headerBuilder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                headerBuilder.AddContent(91, "Close");
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
            }));
            // The form body and the footer are separate method fragments. The footer reaches the
            // form only through the form id.
            dialogBuilder.AddComponentParameter(92, "Content", (RenderFragment)RenderStorageForm);
            dialogBuilder.AddComponentParameter(458, "FooterTemplate", (RenderFragment)RenderDialogFooter);
            dialogBuilder.CloseComponent();
        }));
        // Captures the dialog instance that CloseDialog and ResizeHandler call HideAsync and
        // ShowAsync on.
        builder.AddComponentReferenceCapture(482, value => Dialog = (SfDialog)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A separate modal whose visibility comes only from IsHelpDialogVisible. It shows fixed
    /// localized help text about purpose, paths and path structure.
    /// </summary>
    private void RenderHelpDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(1);
        builder.AddComponentParameter(2, "Width", "600px");
        builder.AddComponentParameter(3, "IsModal", true);
        builder.AddComponentParameter(4, "ShowCloseIcon", false);
        builder.AddComponentParameter(5, "CssClass", "am-dialog am-settings-dialog");
        builder.AddComponentParameter(6, "Visible", IsHelpDialogVisible);
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { IsHelpDialogVisible = value; }));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(9);
            dialogBuilder.AddComponentParameter(10, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(11, "div");
                headerBuilder.AddAttribute(12, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                headerBuilder.OpenElement(13, "div");
                headerBuilder.AddAttribute(14, "class", "flex items-center gap-2 min-w-0");
                headerBuilder.AddMarkupContent(15, "<i class=\"e-icons e-objects !text-blue-500\" dark:!text-blue-300></i>");
                headerBuilder.OpenElement(16, "h2");
                headerBuilder.AddAttribute(17, "class", "am-dialog-title am-settings-dialog__title mb-0");
                headerBuilder.AddContent(18, localizer["HelpWithParam", localizer["Storages"]]);
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
                headerBuilder.OpenElement(20, "button");
                headerBuilder.AddAttribute(21, "type", "button");
                headerBuilder.AddAttribute(22, "class", CloseButtonClass);
                headerBuilder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsHelpDialogVisible = false; }));
                headerBuilder.AddContent(24, "Close");
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
            }));
            dialogBuilder.AddComponentParameter(25, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(26, "div");
                contentBuilder.AddAttribute(27, "class", "space-y-6 pl-6");

                contentBuilder.OpenElement(28, "div");
                contentBuilder.OpenElement(29, "h3");
                contentBuilder.AddAttribute(30, "class", "font-medium mb-2");
                contentBuilder.AddContent(31, localizer["Purpose"]);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(33, "p");
                contentBuilder.AddAttribute(34, "class", "text-sm text-gray-600 dark:text-gray-300");
                contentBuilder.AddContent(35, localizer["StoragesHelpPurpose"]);
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(37, "div");
                contentBuilder.OpenElement(38, "h3");
                contentBuilder.AddAttribute(39, "class", "font-medium mb-2");
                contentBuilder.AddContent(40, localizer["Paths"]);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(42, "ul");
                contentBuilder.AddAttribute(43, "class", "list-disc list-inside text-sm text-gray-600 dark:text-gray-300 space-y-2");
                contentBuilder.OpenElement(44, "li");
                contentBuilder.AddContent(45, localizer["StoragesHelpPaths1"]);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(47, "li");
                contentBuilder.AddContent(48, localizer["StoragesHelpPaths2"]);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(50, "li");
                contentBuilder.AddContent(51, localizer["StoragesHelpPaths3"]);
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();

                contentBuilder.OpenElement(53, "div");
                contentBuilder.OpenElement(54, "h3");
                contentBuilder.AddAttribute(55, "class", "font-medium mb-2");
                contentBuilder.AddContent(56, localizer["PathStructure"]);
                contentBuilder.CloseElement();
                contentBuilder.OpenElement(58, "p");
                contentBuilder.AddAttribute(59, "class", "text-sm text-gray-600 dark:text-gray-300 mb-2");
                contentBuilder.AddContent(60, localizer["PathStructureHelp"]);
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();

                contentBuilder.CloseElement();
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Passes the EditContext rather than a model, so validation state lives in the context that
    /// EnsureEditContext keeps. The ChildContent ignores its context argument and reads the
    /// component's fields directly.
    /// </summary>
    private void RenderStorageForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "p-1 x-dialog-form am-dialog-form");
        builder.OpenComponent<EditForm>(95);
        builder.AddComponentParameter(96, "EditContext", _editContext);
        builder.AddComponentParameter(97, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddComponentParameter(98, "AdditionalAttributes", (IReadOnlyDictionary<string, object>)_storageFormAttributes);
        builder.AddComponentParameter(99, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the name and the four path fields, then the path structure section with its two
    /// previews, the segment list or an empty state, and the add panel, and attaches the validator
    /// at the end.
    /// </summary>
    private void RenderFormFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "space-y-4");

        builder.OpenElement(102, "section");
        builder.AddAttribute(103, "class", SectionClass);
        builder.AddMarkupContent(104, "<div class=\"text-sm font-semibold text-slate-950 dark:text-white\">Storage paths</div>");
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "mt-3 space-y-3");

        builder.OpenElement(107, "label");
        builder.AddAttribute(108, "class", "space-y-1");
        builder.OpenElement(109, "span");
        builder.AddAttribute(110, "class", "am-dialog-label");
        builder.AddContent(111, localizer["Name"]);
        builder.CloseElement();
        builder.OpenComponent<InputText>(113);
        builder.AddComponentParameter(114, "class", "am-native-control");
        builder.AddComponentParameter(115, "placeholder", "e.g. HardDrive 1TB on PC");
        // ValueExpression gives the field identity that the ValidationMessage below uses to show
        // the name's errors.
        builder.AddComponentParameter(116, "Value", WorkingDirectoryModel.Name);
        builder.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { WorkingDirectoryModel.Name = value; }));
        builder.AddComponentParameter(118, "ValueExpression", (Expression<Func<string>>)(() => WorkingDirectoryModel.Name));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(120);
        builder.AddComponentParameter(121, "For", (Expression<Func<string>>)(() => WorkingDirectoryModel.Name));
        builder.CloseComponent();
        builder.CloseElement();

        // Only the base path field gets a blur handler, so leaving it recomputes the archive,
        // not-imported and calibration paths.
        builder.AddContent(148, RenderStoragePathField(
            localizer["BasePath"],
            @"e.g. C:\Astro\Images",
            WorkingDirectoryModel.BasePath,
            value => WorkingDirectoryModel.BasePath = value,
            () => WorkingDirectoryModel.BasePath,
            StoragePathField.BasePath,
            InitializeStoragePathsFromBasePath));
        builder.AddContent(173, RenderStoragePathField(
            localizer["ArchivePath"],
            @"e.g. C:\Astro\Images\Archive",
            WorkingDirectoryModel.ArchivePath,
            value => WorkingDirectoryModel.ArchivePath = value,
            () => WorkingDirectoryModel.ArchivePath,
            StoragePathField.ArchivePath));
        builder.AddContent(198, RenderStoragePathField(
            localizer["NotImpPath"],
            @"e.g. C:\Astro\Images\NotImported",
            WorkingDirectoryModel.NotImportedPath,
            value => WorkingDirectoryModel.NotImportedPath = value,
            () => WorkingDirectoryModel.NotImportedPath,
            StoragePathField.NotImportedPath));
        builder.AddContent(220, RenderStoragePathField(
            "Calibration files path",
            @"e.g. C:\Astro\Images\Calibration",
            WorkingDirectoryModel.CalibrationFilesPath,
            value => WorkingDirectoryModel.CalibrationFilesPath = value,
            () => WorkingDirectoryModel.CalibrationFilesPath,
            StoragePathField.CalibrationFilesPath));

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(221, "section");
        builder.AddAttribute(222, "class", SectionClass);
        builder.OpenElement(223, "div");
        builder.AddAttribute(224, "class", "text-sm font-semibold text-slate-950 dark:text-white");
        builder.AddContent(225, localizer["PathStructure"]);
        builder.CloseElement();
        builder.OpenElement(227, "div");
        builder.AddAttribute(228, "class", "mt-3");

        builder.OpenComponent<SfTooltip>(229);
        builder.AddComponentParameter(230, "Content", (string)localizer["tltDefinePathStructure"]);
        builder.AddComponentParameter(231, "Position", Syncfusion.Blazor.Popups.Position.TopLeft);
        builder.AddComponentParameter(232, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.AddMarkupContent(233, "<div class=\"mb-3 flex items-center justify-between\"><div class=\"text-sm text-gray-600 dark:text-gray-300\">Preview and path element order</div></div>");
        }));
        builder.CloseComponent();

        builder.OpenElement(235, "div");
        builder.AddAttribute(236, "class", "am-card am-card--soft mb-4 p-4");
        builder.OpenComponent<SfTooltip>(237);
        builder.AddComponentParameter(238, "Content", "This is a preview of the final path structure.");
        builder.AddComponentParameter(239, "Position", Syncfusion.Blazor.Popups.Position.TopLeft);
        builder.AddComponentParameter(240, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenElement(241, "div");
            tooltipBuilder.AddAttribute(242, "class", "mb-3 flex items-center");
            tooltipBuilder.AddMarkupContent(243, "<i class=\"e-icons e-visible text-blue-500 mr-2\"></i>");
            tooltipBuilder.OpenElement(244, "div");
            tooltipBuilder.AddAttribute(245, "class", "text-sm font-medium");
            tooltipBuilder.AddContent(246, localizer["Preview"]);
            tooltipBuilder.CloseElement();
            tooltipBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "space-y-2");
        builder.OpenElement(250, "div");
        builder.AddAttribute(251, "class", PreviewRowClass);
        builder.OpenElement(252, "span");
        builder.AddAttribute(253, "class", "text-sm font-mono");
        // Both previews are generated again on every render, so they follow each add, move, edit
        // and removal.
        builder.AddContent(254, GeneratePathPreview(false));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(256, "div");
        builder.AddAttribute(257, "class", PreviewRowClass);
        builder.OpenElement(258, "span");
        builder.AddAttribute(259, "class", "text-sm font-mono");
        builder.AddContent(260, localizer["WithExampleData"]);
        builder.AddContent(261, ": ");
        builder.AddContent(262, GeneratePathPreview(true));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(264, "div");
        builder.AddAttribute(265, "class", "space-y-2 mb-4");
        builder.AddAttribute(266, "id", "path-elements-container");
        // The list box is rendered only when at least one segment exists. Otherwise a dashed
        // empty-state card is shown.
        if (WorkingDirectoryModel.SubPathElements?.Any() == true)
        {
            builder.OpenComponent<SfListBox<SubPathElementDto, SubPathElementDto>>(267);
            // A freshly sorted copy is passed on each render, so Order swaps from MoveElementUp
            // and MoveElementDown show without re-sorting the model list.
            builder.AddComponentParameter(268, "DataSource", WorkingDirectoryModel.SubPathElements.OrderBy(e => e.Order).ToList());
            builder.AddComponentParameter(269, "CssClass", "storage-path-list border-0");
            builder.AddComponentParameter(270, "ChildContent", (RenderFragment)(listBuilder =>
            {
                listBuilder.OpenComponent<ListBoxFieldSettings>(271);
                listBuilder.AddComponentParameter(272, "Value", "Id");
                listBuilder.AddComponentParameter(273, "Text", "PathSegment");
                listBuilder.CloseComponent();
                listBuilder.OpenComponent<ListBoxEvents<SubPathElementDto, SubPathElementDto>>(275);
                // Hooks the isEditing guards, so list box keys and actions give way while an
                // inline text input has focus.
                listBuilder.AddComponentParameter(276, "OnActionBegin", EventCallback.Factory.Create<ActionBeginEventArgs>(this, OnActionBegin));
                listBuilder.AddComponentParameter(277, "ListBoxItemKeyDown", EventCallback.Factory.Create<ListBoxKeyDownEventArgs>(this, ListBoxItemKeyDown));
                listBuilder.CloseComponent();
                listBuilder.OpenComponent<ListBoxTemplates<SubPathElementDto>>(279);
                listBuilder.AddComponentParameter(280, "ItemTemplate", (RenderFragment<SubPathElementDto>)RenderPathElementItem);
                listBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(364, "div");
            builder.AddAttribute(365, "class", "am-card am-card--soft border-dashed p-6 text-center text-gray-500 dark:text-gray-400");
            builder.AddMarkupContent(366, "<i class=\"e-icons e-circle-add text-2xl mb-2\"></i>");
            builder.OpenElement(367, "div");
            builder.AddContent(368, localizer["PathStructureNotDefinedYet"]);
            builder.CloseElement();
            builder.OpenElement(370, "div");
            builder.AddAttribute(371, "class", "text-xs mt-1");
            builder.AddContent(372, localizer["PathStructureAddFirstBelow"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        RenderAddPathElement(builder);

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Runs the injected FluentValidation rules against the form's EditContext. These are the
        // rules that gate OnValidSubmit.
        builder.OpenComponent<FluentValidationValidator>(456);
        builder.AddComponentParameter(457, "Validator", (IValidator)_validator);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one path row: a label, a bound text input, a browse button and that field's
    /// validation message. Numbering restarts at 0 because this is its own fragment. The value is
    /// captured when the fragment is built, which happens on each render.
    /// </summary>
    private RenderFragment RenderStoragePathField(string label, string placeholder, string value, Action<string> setValue,
        Expression<Func<string>> valueExpression, StoragePathField field, Action onBlur = null) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-1");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "am-dialog-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex items-center gap-2");
        builder.OpenComponent<InputText>(7);
        builder.AddComponentParameter(8, "class", "am-native-control");
        if (onBlur != null)
        {
            // Only the base path row passes a blur handler, which is added to the InputText as an
            // extra attribute.
            builder.AddComponentParameter(9, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, onBlur));
        }
        builder.AddComponentParameter(10, "placeholder", placeholder);
        builder.AddComponentParameter(11, "Value", value);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(13, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(14);
        builder.AddComponentParameter(15, "CssClass", IconButtonClass);
        builder.AddComponentParameter(16, "IconCss", "e-icons e-folder-open");
        builder.AddComponentParameter(17, "Type", "button");
        // Each row's browse button passes its own StoragePathField, so the picked directory lands
        // in the matching property.
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BrowseStoragePathAsync(field)));
        builder.AddComponentParameter(19, "title", localizer["Browse"]);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<ValidationMessage<string>>(20);
        builder.AddComponentParameter(21, "For", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// A segment that starts and ends with "%" counts as a placeholder, one that equals the
    /// platform separator counts as a separator, and any other is free text. A lone "%" counts as a
    /// placeholder as well. The left cell shows an editor or a chip, and the right cell shows the
    /// action buttons.
    /// </summary>
    private RenderFragment RenderPathElementItem(SubPathElementDto element) => builder =>
    {
        var isEditingElement = ReferenceEquals(element, _editingElement);
        var isPlaceholder = element.PathSegment.StartsWith("%") && element.PathSegment.EndsWith("%");
        var isSeparator = element.PathSegment == Path.DirectorySeparatorChar.ToString();

        builder.OpenElement(281, "div");
        builder.AddAttribute(282, "class", "grid w-full grid-cols-[minmax(0,1fr)_auto] items-center gap-2 rounded-xl px-2 py-1");
        builder.OpenElement(283, "div");
        builder.AddAttribute(284, "class", "min-w-0");
        if (isEditingElement)
        {
            builder.OpenElement(285, "div");
            builder.AddAttribute(286, "class", "flex items-center gap-2");
            // Placeholder segments are edited by choosing a different placeholder, which changes
            // only the draft until SaveEdit runs.
            if (isPlaceholder)
            {
                builder.OpenComponent<SfDropDownList<string, PathPlaceholderDto>>(287);
                builder.AddComponentParameter(288, "Value", _editingValue);
                builder.AddComponentParameter(289, "ValueChanged", EventCallback.Factory.Create<string>(this, OnEditingPlaceholderChanged));
                builder.AddComponentParameter(290, "DataSource", _sessionData.Placeholders);
                builder.AddComponentParameter(291, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog flex-1");
                builder.AddComponentParameter(292, "ChildContent", (RenderFragment)RenderPlaceholderFieldSettings);
                builder.CloseComponent();
            }
            else if (isSeparator)
            {
                builder.AddMarkupContent(296, "<div class=\"rounded-xl bg-orange-100 px-3 py-2 text-orange-800 dark:bg-orange-900 dark:text-orange-200\">Directory Separator (cannot be edited)</div>");
            }
            else
            {
                // Free text segments get a plain input. Focus events toggle isEditing, and Enter
                // saves the draft.
                builder.OpenElement(297, "input");
                builder.AddAttribute(298, "type", "text");
                builder.AddAttribute(299, "class", "am-native-control flex-1");
                builder.AddAttribute(300, "value", _editingValue);
                builder.AddAttribute(301, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEditingTextInput));
                builder.AddAttribute(302, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, keyPressTBinLB));
                builder.AddAttribute(303, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, onBlurTBinLB));
                builder.AddAttribute(304, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
                {
                    if (e.Key == "Enter")
                    {
                        SaveEdit();
                    }
                }));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (isPlaceholder)
        {
            // The chip shows the DisplayName of the cached placeholder whose UniqueName matches.
            // When none matches, the left cell stays empty.
            var placeholderDef = _sessionData.Placeholders.FirstOrDefault(p => p.UniqueName == element.PathSegment);
            if (placeholderDef != null)
            {
                builder.OpenComponent<SfChip>(305);
                builder.AddComponentParameter(306, "CssClass", "storage-path-chip m-0 bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200");
                builder.AddComponentParameter(307, "ChildContent", (RenderFragment)(chipBuilder => chipBuilder.AddContent(308, placeholderDef.DisplayName)));
                builder.CloseComponent();
            }
        }
        else if (isSeparator)
        {
            builder.OpenComponent<SfChip>(309);
            builder.AddComponentParameter(310, "CssClass", "storage-path-chip m-0 bg-orange-100 text-orange-800 dark:bg-orange-900 dark:text-orange-200");
            builder.AddComponentParameter(311, "ChildContent", (RenderFragment)(chipBuilder =>
            {
                chipBuilder.AddContent(312, element.PathSegment);
                chipBuilder.AddContent(313, " (");
                chipBuilder.AddContent(314, localizer["DirectorySeparator"]);
                chipBuilder.AddContent(315, ")");
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SfChip>(316);
            builder.AddComponentParameter(317, "CssClass", "storage-path-chip m-0 bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200");
            builder.AddComponentParameter(318, "ChildContent", (RenderFragment)(chipBuilder => chipBuilder.AddContent(319, element.PathSegment)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(321, "div");
        builder.AddAttribute(322, "class", "flex items-center justify-end gap-2");
        // In edit mode only save and cancel are shown. Otherwise separators get no edit button, up
        // and down are disabled at the ends, and delete is always offered.
        if (isEditingElement)
        {
            builder.AddContent(323, RenderIconButton(IconButtonClass, "<i class=\"e-icons e-check\"></i>", SaveEdit));
            builder.AddContent(330, RenderIconButton(IconButtonClass, "<i class=\"e-icons e-close\"></i>", CancelEdit));
        }
        else
        {
            if (!isSeparator)
            {
                builder.AddContent(336, RenderIconButton(IconButtonClass, "<i class=\"e-icons e-edit\"></i>", () => StartEdit(element)));
            }
            builder.AddContent(342, RenderIconButton(IconButtonClass, "<i class=\"e-icons e-arrow-up\"></i>", () => MoveElementUp(element), IsFirstPathElement(element)));
            builder.AddContent(350, RenderIconButton(IconButtonClass, "<i class=\"e-icons e-arrow-down\"></i>", () => MoveElementDown(element), IsLastPathElement(element)));
            builder.AddContent(358, RenderIconButton("am-action-btn am-action-btn--icon am-action-btn--danger", "<i class=\"e-icons e-trash\"></i>", () => RemovePathElement(element)));
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Disabled is set only when a value is given, so buttons without one keep the component's own
    /// default. The icon markup is inserted as raw HTML.
    /// </summary>
    private RenderFragment RenderIconButton(string cssClass, string iconMarkup, Action onClick, bool? disabled = null) => builder =>
    {
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", cssClass);
        builder.AddComponentParameter(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(3, "Type", "button");
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(4, "Disabled", disabled.Value);
        }
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddMarkupContent(6, iconMarkup)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Maps the dropdown value to UniqueName and the text to DisplayName. The stored segment is
    /// therefore the UniqueName, which is what the chip lookup matches on.
    /// </summary>
    private static void RenderPlaceholderFieldSettings(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DropDownListFieldSettings>(0);
        builder.AddComponentParameter(1, "Value", "UniqueName");
        builder.AddComponentParameter(2, "Text", "DisplayName");
        builder.CloseComponent();
    }

    /// <summary>
    /// Three toggle buttons choose the kind, and the panel below shows the input for the chosen
    /// kind.
    /// </summary>
    private void RenderAddPathElement(RenderTreeBuilder builder)
    {
        builder.OpenElement(374, "div");
        builder.AddAttribute(375, "class", "am-card am-card--soft p-4");
        builder.OpenElement(376, "div");
        builder.AddAttribute(377, "class", "mb-4 flex items-center");
        builder.AddMarkupContent(378, "<i class=\"e-icons e-plus-circle text-green-500 mr-2\"></i>");
        builder.OpenElement(379, "div");
        builder.AddAttribute(380, "class", "text-sm font-medium");
        builder.AddContent(381, localizer["PathElementAdd"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(383, "div");
        builder.AddAttribute(384, "class", "space-y-4");
        builder.OpenElement(385, "div");
        builder.AddAttribute(386, "class", "flex flex-wrap items-center gap-3");
        builder.OpenElement(387, "button");
        builder.AddAttribute(388, "type", "button");
        builder.AddAttribute(389, "class", GetPathElementTypeButtonClass(PathElementType.FreeText));
        builder.AddAttribute(390, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectPathElementType(PathElementType.FreeText); }));
        builder.AddContent(391, localizer["CustomText"]);
        builder.CloseElement();
        builder.OpenElement(393, "button");
        builder.AddAttribute(394, "type", "button");
        builder.AddAttribute(395, "class", GetPathElementTypeButtonClass(PathElementType.Placeholder));
        builder.AddAttribute(396, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectPathElementType(PathElementType.Placeholder); }));
        builder.AddContent(397, localizer["Placeholder"]);
        builder.CloseElement();
        builder.OpenElement(399, "button");
        builder.AddAttribute(400, "type", "button");
        builder.AddAttribute(401, "class", GetPathElementTypeButtonClass(PathElementType.Separator));
        builder.AddAttribute(402, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectPathElementType(PathElementType.Separator); }));
        builder.AddContent(403, localizer["DirectorySeparator"]);
        builder.CloseElement();
        builder.CloseElement();

        // Each keystroke is validated, and Enter adds the segment right away.
        if (SelectedPathElementType == PathElementType.FreeText)
        {
            builder.OpenElement(404, "div");
            builder.AddAttribute(405, "class", "flex items-center gap-2");
            builder.OpenElement(406, "input");
            builder.AddAttribute(407, "type", "text");
            builder.AddAttribute(408, "class", "am-native-control flex-1");
            builder.AddAttribute(409, "value", _newPathSegment);
            builder.AddAttribute(410, "placeholder", (string)localizer["CustomTextPlaceholder"]);
            builder.AddAttribute(411, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ValidateFreeText));
            builder.AddAttribute(412, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter")
                {
                    AddPathElement();
                }
            }));
            // An empty form attribute leaves the input without a form owner, so Enter only adds the
            // segment and does not submit the storage form.
            builder.AddAttribute(413, "form", "");
            builder.CloseElement();
            builder.OpenComponent<SfButton>(414);
            builder.AddComponentParameter(415, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(416, "CssClass", AddButtonClass);
            builder.AddComponentParameter(417, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPathElement));
            builder.AddComponentParameter(418, "Type", "button");
            // The add button is disabled while an error is shown. Before any input it is enabled,
            // and the click validates.
            builder.AddComponentParameter(419, "Disabled", !IsFreeTextValid);
            builder.CloseComponent();
            builder.CloseElement();

            // The error line appears only while a message is set. The allowed-characters hint
            // below it is always shown.
            if (!string.IsNullOrEmpty(_freeTextValidationError))
            {
                builder.OpenElement(420, "div");
                builder.AddAttribute(421, "class", "text-xs text-red-500 dark:text-red-400 flex items-center");
                builder.AddMarkupContent(422, "<i class=\"e-icons e-error mr-1\"></i>");
                builder.AddContent(423, _freeTextValidationError);
                builder.CloseElement();
            }

            builder.OpenElement(424, "div");
            builder.AddAttribute(425, "class", "text-xs text-gray-500 dark:text-gray-400 flex items-center");
            builder.AddMarkupContent(426, "<i class=\"e-icons e-info mr-1\"></i>");
            builder.AddContent(427, localizer["PathAllowedChars"]);
            builder.CloseElement();
        }
        else if (SelectedPathElementType == PathElementType.Placeholder)
        {
            builder.OpenElement(428, "div");
            builder.AddAttribute(429, "class", "flex items-center gap-2");
            // The dropdown and its add button appear only when the placeholder cache has entries.
            if (_sessionData.Placeholders.Any())
            {
                builder.OpenComponent<SfDropDownList<string, PathPlaceholderDto>>(430);
                builder.AddComponentParameter(431, "DataSource", _sessionData.Placeholders);
                builder.AddComponentParameter(432, "Value", _selectedPlaceholder);
                builder.AddComponentParameter(433, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedPlaceholderChanged));
                builder.AddComponentParameter(434, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog flex-grow");
                builder.AddComponentParameter(435, "ChildContent", (RenderFragment)RenderPlaceholderFieldSettings);
                builder.CloseComponent();
                builder.OpenComponent<SfButton>(440);
                builder.AddComponentParameter(441, "IconCss", "e-icons e-plus");
                builder.AddComponentParameter(442, "CssClass", AddButtonClass);
                builder.AddComponentParameter(443, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPathElement));
                builder.AddComponentParameter(444, "Type", "button");
                // Disabled while no placeholder is selected, for example right after an add has
                // cleared the selection.
                builder.AddComponentParameter(445, "Disabled", string.IsNullOrEmpty(_selectedPlaceholder));
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(446, "<div class=\"text-sm text-gray-500 dark:text-gray-400\">No placeholders are available yet.</div>");
            }
            builder.CloseElement();
        }
        else if (SelectedPathElementType == PathElementType.Separator)
        {
            // A separator needs no input, so its add button has no disabled state.
            builder.OpenElement(447, "div");
            builder.AddAttribute(448, "class", "flex items-center gap-2");
            builder.AddMarkupContent(449, "<span class=\"text-sm text-gray-500 dark:text-gray-400\">Add a directory separator element.</span>");
            builder.OpenComponent<SfButton>(450);
            builder.AddComponentParameter(451, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(452, "CssClass", AddButtonClass);
            builder.AddComponentParameter(453, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPathElement));
            builder.AddComponentParameter(454, "Type", "button");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Help opens the help dialog, and Cancel closes without saving. Save is a submit button tied
    /// to "storage-edit-form" by its form attribute, so it submits the EditForm from outside it,
    /// which runs validation and then HandleValidSubmit.
    /// </summary>
    private void RenderDialogFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(459, "div");
        builder.AddAttribute(460, "class", "flex items-center justify-between gap-3");
        builder.OpenComponent<SfButton>(461);
        builder.AddComponentParameter(462, "IconCss", "e-icons e-objects");
        builder.AddComponentParameter(463, "CssClass", "am-action-btn");
        builder.AddComponentParameter(464, "Type", "Button");
        builder.AddComponentParameter(465, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsHelpDialogVisible = true; }));
        builder.AddComponentParameter(466, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(467, "Help")));
        builder.CloseComponent();
        builder.OpenElement(469, "div");
        builder.AddAttribute(470, "class", "flex items-center gap-2");
        builder.OpenElement(471, "button");
        builder.AddAttribute(472, "type", "button");
        builder.AddAttribute(473, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
        builder.AddAttribute(474, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(475, localizer["Cancel"]);
        builder.CloseElement();
        builder.OpenElement(477, "button");
        builder.AddAttribute(478, "type", "submit");
        builder.AddAttribute(479, "form", "storage-edit-form");
        builder.AddAttribute(480, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
        builder.AddContent(481, localizer["Save"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
