/*
 * Renders the storage settings page: a toolbar with a grid/list switch and an add button, a
 * collection showing the working directories held in session data, an edit dialog, and a yes/no
 * delete confirmation. On initialization it reads the saved view preference and then loads every
 * working directory from the API into the shared SessionData list, which either view receives as
 * its Storages parameter. Add and edit first set CurrentStorage and then call Show on the captured
 * edit dialog; closing that dialog reloads the list. Delete only records the target id and
 * message, and the API delete runs when the yes/no dialog closes with confirmation, followed by a
 * reload.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.Settings.General;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;


namespace Blazor.UI.RCL.Components.Pages.Settings.Storage;



[Authorize]
[Route("/settings/storages")]
public class StorageManager : ApplicationComponentBase
{
    [Inject]
    private SessionData _sessionData { get; set; }
    [Inject]
    public IErrorHandlerService _errorHandler { get; set; }
    [Inject]
    private IWorkingDirectoryApiService _workingDirectoryService { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private UserPreferenceService UserPreferenceService { get; set; }
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Passed to the EditStorage component on every render, so whatever this holds when Show is
    /// called is what the dialog works on; it starts as a new DTO with an empty SubPathElements
    /// collection, the same shape AddNewStorage resets it to.
    /// </summary>
    private WorkingDirectoryDto CurrentStorage = new()
    {
        SubPathElements = []
    };

    /// <summary>
    /// False until OnInitializedAsync reads the stored preference, whose fallback is true, so a
    /// render that happens before that read completes shows the list view.
    /// </summary>
    bool IsGridView = false;
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so AddNewStorage and EditStorage can
    /// call Show on it only after the page has rendered once.
    /// </summary>
    private EditStorage editDialog;
    private bool ShowEditDialog;


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so Blazor's diffing can match frames between
        // renders; gaps in the numbering are harmless.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, localizer["Storages"].Value)));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "am-settings-shell am-settings-surface");

        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "am-card am-card--soft am-settings-toolbar");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "am-settings-toolbar__heading");
        builder.OpenElement(10, "h2");
        builder.AddAttribute(11, "class", "am-settings-toolbar__title");
        builder.AddContent(12, localizer["Storages"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(14, "<p class=\"am-settings-toolbar__subtitle\">Define storage roots, archive locations, calibration file paths, and path structures for imports and processed images.</p>");
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "am-settings-toolbar__actions");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "am-settings-toolbar__toggle");
        builder.AddMarkupContent(20, "<span class=\"am-settings-toolbar__toggle-label\">View</span>\n                ");
        builder.OpenComponent<GridListSwitch>(21);
        builder.AddComponentParameter(22, "Checked", IsGridView);
        // The callback is created with this page as receiver, so setting IsGridView is followed by
        // a re-render that swaps the view component below.
        builder.AddComponentParameter(23, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { IsGridView = value; }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<SfButton>(25);
        builder.AddComponentParameter(26, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(27, "CssClass", "am-action-btn am-action-btn--primary");
        builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewStorage));
        builder.AddComponentParameter(29, "Type", "button");
        builder.AddComponentParameter(30, "aria-label", "add storage");
        builder.AddComponentParameter(31, "role", "button");
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(33, "\n                Add Storage\n            ")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "id", "x-storage-list");
        builder.AddAttribute(37, "class", "am-settings-collection");
        // Both branches hand the same session list and the same three handlers to their view; only
        // the component type and the sequence numbers differ.
        if (IsGridView)
        {
            builder.OpenComponent<StoragesGridView>(38);
            builder.AddComponentParameter(39, "Storages", _sessionData.WorkingDirectories);
            builder.AddComponentParameter(40, "OnEdit", EventCallback.Factory.Create<WorkingDirectoryDto>(this, EditStorage));
            builder.AddComponentParameter(41, "OnDelete", EventCallback.Factory.Create<WorkingDirectoryDto>(this, DeleteStorage));
            builder.AddComponentParameter(42, "OnResyncImages", EventCallback.Factory.Create<WorkingDirectoryDto>(this, OpenImageLibraryForStorageResync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<StoragesListView>(43);
            builder.AddComponentParameter(44, "Storages", _sessionData.WorkingDirectories);
            builder.AddComponentParameter(45, "OnEdit", EventCallback.Factory.Create<WorkingDirectoryDto>(this, EditStorage));
            builder.AddComponentParameter(46, "OnDelete", EventCallback.Factory.Create<WorkingDirectoryDto>(this, DeleteStorage));
            builder.AddComponentParameter(47, "OnResyncImages", EventCallback.Factory.Create<WorkingDirectoryDto>(this, OpenImageLibraryForStorageResync));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();

        // Rendered on every pass whichever view is active; it is opened through the captured
        // reference rather than by a render condition.
        builder.OpenComponent<EditStorage>(49);
        builder.AddComponentParameter(50, "WorkingDirectory", CurrentStorage);
        builder.AddComponentParameter(51, "OnClose", EventCallback.Factory.Create(this, HandleEditStorageDialogClose));
        builder.AddComponentReferenceCapture(52, value => editDialog = (EditStorage)value);
        builder.CloseComponent();

        // Targets the x-storage-list element declared above, and its text comes from yesNoContent,
        // which DeleteStorage fills before calling Show.
        builder.OpenComponent<DialogYesNo>(54);
        builder.AddComponentParameter(55, "Target", "#x-storage-list");
        builder.AddComponentParameter(56, "Content", yesNoContent);
        builder.AddComponentParameter(57, "OnClose", EventCallback.Factory.Create<bool>(this, OnYesNoDialogClose));
        builder.AddComponentReferenceCapture(58, value => dialogYesNo = (DialogYesNo)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Reads the preference stored under the key IsGridView, falling back to true when none is
        // stored.
        IsGridView = await UserPreferenceService.GetPreferenceAsync("IsGridView", true);
        await LoadStorages();
    }  

    private async Task LoadStorages()
    {
        try
        {
            // Materializes the API result into a List in session data, which both views read; if
            // the call throws, the previous list stays in place.
            _sessionData.WorkingDirectories = (await _workingDirectoryService.GetAllAsync()).ToList();
            
        }
        catch (Exception ex)
        {
            // Errors go to the shared handler instead of being rethrown, so initialization and
            // reloads carry on with whatever list is already loaded.
            await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]}  {localizer["Storages"]}", string.Empty, ex, true);
        }
    }

    private async Task AddNewStorage()
    {
        // A fresh DTO on each add, so values from an earlier edit do not carry into the new entry.
        CurrentStorage = new WorkingDirectoryDto
        {
            SubPathElements = []
        };
        ShowEditDialog = true;
        await editDialog.Show();
    }

    private async Task HandleEditStorageDialogClose()
    {
        // Runs on every close of the edit dialog, saved or not, so the list reflects the server
        // state before CurrentStorage is cleared.
        await LoadStorages();
        CurrentStorage = null;

    }

    private async Task EditStorage(WorkingDirectoryDto directory)
    {
        try
        {
            // Fetches the full record by Id; if the service returns null, the row object supplied
            // by the view is edited instead.
            var fullDirectory = await _workingDirectoryService.GetByIdAsync(directory.Id);

            CurrentStorage = fullDirectory ?? directory;
            ShowEditDialog = true;
            await editDialog.Show();
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]}  {localizer["Storage"]}", string.Empty, ex, true);
        }
    }


    private async Task DeleteStorage(WorkingDirectoryDto directory)
    {

        // The text is the localized question, the storage name in quotes, a question mark, then
        // the localized note; the dialog reads it as a parameter when the page next renders.
        yesNoContent = $"{localizer["StorageDeleteConfirmationQuestion"]} '{directory.Name}'? {localizer["StorageDeleteConfirmationNote"]}";
        // Remembered so OnYesNoDialogClose knows which storage to delete once the user answers.
        yesNoStorageId = directory.Id;
        dialogYesNo.Show();
    }

    private Task OpenImageLibraryForStorageResync(WorkingDirectoryDto directory)
    {
        // A null BasePath is treated as empty, which makes the link open the library workspace
        // without a storage filter.
        var basePath = directory.BasePath ?? string.Empty;
        // Example: a BasePath of D:\Images becomes storageBasePath=D%3A%5CImages after
        // Uri.EscapeDataString, so colons and backslashes survive as one query value.
        var destination = string.IsNullOrWhiteSpace(basePath)
            ? "/images-dashboard?workspace=library"
            : "/images-dashboard?workspace=library&storageBasePath=" + Uri.EscapeDataString(basePath);

        NavigationManager.NavigateTo(destination);
        // Navigation is synchronous; the completed Task lets the method fit the
        // EventCallback<WorkingDirectoryDto> signature.
        return Task.CompletedTask;
    }

    #region Dialog Yes No

    /// <summary>
    /// These fields carry state from DeleteStorage, which sets them, to OnYesNoDialogClose, which
    /// acts on them.
    /// </summary>
    private DialogYesNo dialogYesNo;
    private Guid? yesNoStorageId;
    private string yesNoContent;

    


    private async Task OnYesNoDialogClose(bool confirmed)
    {
        try
        {
            // Only a confirmed answer deletes and reloads; a cancelled dialog leaves both the
            // server data and the loaded list untouched.
            if (confirmed && yesNoStorageId != Guid.Empty)
            {
                await _workingDirectoryService.DeleteAsync(yesNoStorageId.Value);
                await LoadStorages();
            }
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Deleting"]}  {localizer["Storages"]}", string.Empty, ex, true);
        }
    }
    #endregion
}
