/*
 * Blazor settings page where a signed-in user lists, creates, edits and deletes moon avoidance
 * profiles, and edits the mapping of filters to profiles in a modal dialog. The render tree is
 * built by hand: a toolbar, a grid or list view of the profiles, an edit dialog, the
 * filter-mapping dialog and a yes/no delete dialog. Profiles and filter assignments are loaded at
 * initialization. Each successful profile create, update or delete, and each assignment save,
 * reloads the profile list or adopts the server's assignments, then refreshes the moon avoidance
 * data held in session data. Assignment edits work on a cloned draft list, so Cancel can drop them
 * without touching the loaded assignments.
 */
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.Settings.General;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.Settings.MoonAvoidanceProfiles;

/// <summary>
/// Reachable only by authorized users at the route below; every API failure is reported through the
/// error handler service instead of being rethrown, except those raised inside that service.
/// </summary>
[Authorize]
[Route("/settings/moon-avoidance-profiles")]
public class MoonAvoidanceProfileManager : ApplicationComponentBase
{
    #region Private Fields/Properties

    /// <summary>
    /// Starts true so the assignment form and the Save button see a loading state before the first
    /// load finishes; load and save methods set it and then clear it in finally blocks.
    /// </summary>
    private bool _isLoading = true;
    private bool _isGridView = false;
    private bool _isReadOnly = false;
    private List<MoonAvoidanceProfileDto> _profiles = new();
    private List<UserFilterMoonAvoidanceAssignmentDto> _filterAssignments = new();
    /// <summary>
    /// Working copy shown in the assignment dialog; it is refilled by cloning when the dialog opens
    /// or after a save, and emptied on close.
    /// </summary>
    private List<UserFilterMoonAvoidanceAssignmentDto> _draftFilterAssignments = new();
    private bool _isFilterAssignmentsDialogVisible;

    // Dialog references
    private MoonAvoidanceProfileDto? _profileToDelete;
    /// <summary>
    /// Profile bound to the edit dialog: either a fresh template with Guid.Empty as its Id, or the
    /// profile chosen for editing.
    /// </summary>
    private MoonAvoidanceProfileDto? _currentProfile;
    /// <summary>
    /// Delete prompt text; it is set before the yes/no dialog is shown so the next render passes
    /// the current profile's name.
    /// </summary>
    private string _yesNoContent = string.Empty;

    /// <summary>
    /// Filled by the component reference captures in BuildRenderTree, so both stay null until the
    /// first render has run.
    /// </summary>
    private EditMoonAvoidanceProfile _editDialog = null!;
    private DialogYesNo _dialogYesNo = null!;

    [Inject]
    private IAstronomyApiService astronomyService { get; set; } = default!;

    [Inject]
    private Blazor.Model.SessionData.SessionData sessionData { get; set; } = default!;

    [Inject]
    private Blazor.Services.Api.Settings.UserPreferenceService userPreferenceService { get; set; } = default!;

    [Inject]
    private Blazor.Services.View.Logic.Interfaces.IErrorHandlerService errorHandlerService { get; set; } = default!;

    [Inject]
    private Blazor.Services.Api.Settings.Interfaces.IMoonAvoidanceProfileApiService
        moonAvoidanceProfileApiService
    { get; set; } = default!;

    [Inject]
    private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

    #endregion Private Fields/Properties

    /// <summary>
    /// The integer passed to each builder call is a Blazor sequence number used to diff renders;
    /// each must stay constant for its call and increase in source order, so new calls need new,
    /// higher numbers rather than renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, (string)localizer["MoonAvoidance"])));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "am-settings-shell am-settings-surface");

        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "am-card am-card--soft am-settings-toolbar");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "am-settings-toolbar__heading");
        builder.OpenElement(10, "h2");
        builder.AddAttribute(11, "class", "am-settings-toolbar__title");
        builder.AddContent(12, (string)localizer["MoonAvoidance"]);
        builder.CloseElement();
        builder.AddMarkupContent(14, "<p class=\"am-settings-toolbar__subtitle\">Manage moon avoidance profiles and global filter mappings used by planning and exposure defaults.</p>");
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "am-settings-toolbar__actions");

        builder.OpenComponent<SfButton>(18);
        builder.AddComponentParameter(19, "CssClass", "am-action-btn");
        builder.AddComponentParameter(20, "IconCss", "e-icons e-settings");
        // Opens the assignment dialog only after fetching fresh assignments, because the dialog
        // edits a clone of what the server returned.
        builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilterAssignmentsDialog));
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, (string)localizer["ConfigureGlobalFilterMappings"])));
        builder.CloseComponent();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "am-settings-toolbar__toggle");
        builder.AddMarkupContent(27, "<span class=\"am-settings-toolbar__toggle-label\">View</span>");
        builder.OpenComponent<GridListSwitch>(28);
        builder.AddComponentParameter(29, "Checked", _isGridView);
        // The switch only flips the field for this page; the initial value comes from the stored
        // IsGridView preference, and nothing here writes the new value back.
        builder.AddComponentParameter(30, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _isGridView = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<SfButton>(32);
        builder.AddComponentParameter(33, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(34, "CssClass", "am-action-btn am-action-btn--primary");
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddProfile));
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, "Add Profile")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "id", "x-moon-profile-list");
        builder.AddAttribute(41, "class", "mt-3");
        // Grid and list views get the same profiles and callbacks, so Edit and Delete behave the
        // same in either mode.
        if (_isGridView)
        {
            builder.OpenComponent<MoonAvoidanceProfileGridView>(42);
            builder.AddComponentParameter(43, "Profiles", _profiles);
            builder.AddComponentParameter(44, "OnEdit", EventCallback.Factory.Create<MoonAvoidanceProfileDto>(this, EditProfile));
            builder.AddComponentParameter(45, "OnDelete", EventCallback.Factory.Create<MoonAvoidanceProfileDto>(this, ConfirmDelete));
            builder.AddComponentParameter(46, "IsReadOnly", false);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MoonAvoidanceProfileListView>(47);
            builder.AddComponentParameter(48, "Profiles", _profiles);
            builder.AddComponentParameter(49, "OnEdit", EventCallback.Factory.Create<MoonAvoidanceProfileDto>(this, EditProfile));
            builder.AddComponentParameter(50, "OnDelete", EventCallback.Factory.Create<MoonAvoidanceProfileDto>(this, ConfirmDelete));
            builder.AddComponentParameter(51, "IsReadOnly", false);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<EditMoonAvoidanceProfile>(53);
        // The dialog receives whatever _currentProfile holds at render time, so AddProfile and
        // EditProfile set the field before calling Show.
        builder.AddComponentParameter(54, "Profile", _currentProfile);
        builder.AddComponentParameter(55, "OnSave", EventCallback.Factory.Create<MoonAvoidanceProfileDto>(this, SaveProfile));
        builder.AddComponentParameter(56, "IsReadOnly", _isReadOnly);
        // The captured instance is what AddProfile and EditProfile call Show on.
        builder.AddComponentReferenceCapture(57, value => _editDialog = (EditMoonAvoidanceProfile)value);
        builder.CloseComponent();

        builder.OpenComponent<SfDialog>(59);
        builder.AddComponentParameter(60, "Target", "body");
        builder.AddComponentParameter(61, "IsModal", true);
        builder.AddComponentParameter(62, "Width", "960px");
        builder.AddComponentParameter(63, "ShowCloseIcon", false);
        builder.AddComponentParameter(64, "CssClass", "am-dialog am-settings-dialog");
        // Two-way binding: the dialog can report visibility changes through VisibleChanged, and
        // the page's own Close, Cancel and Save handlers set the field directly.
        builder.AddComponentParameter(65, "Visible", _isFilterAssignmentsDialogVisible);
        builder.AddComponentParameter(66, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _isFilterAssignmentsDialogVisible = value));
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(68);
            dialog.AddAttribute(69, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(70, "div");
                header.AddAttribute(71, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                header.OpenElement(72, "div");
                header.AddAttribute(73, "class", "min-w-0");
                header.OpenElement(74, "h2");
                header.AddAttribute(75, "class", "am-dialog-title am-settings-dialog__title mb-0");
                header.AddContent(76, (string)localizer["ConfigureGlobalFilterMappings"]);
                header.CloseElement();
                header.CloseElement();
                header.OpenElement(78, "button");
                header.AddAttribute(79, "type", "button");
                header.AddAttribute(80, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                // Close and Cancel share one handler, so both throw away the draft edits.
                header.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFilterAssignmentsDialog));
                header.AddContent(82, "Close");
                header.CloseElement();
                header.CloseElement();
            }));
            dialog.AddAttribute(83, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(84, "div");
                content.AddAttribute(85, "class", "am-dialog-form space-y-4");

                content.OpenElement(86, "section");
                content.AddAttribute(87, "class", "am-card am-card--soft p-4");
                content.OpenElement(88, "div");
                content.AddAttribute(89, "class", "rounded-2xl border border-sky-200 bg-sky-50 p-3 dark:border-sky-800 dark:bg-sky-950/20");
                content.OpenElement(90, "div");
                content.AddAttribute(91, "class", "flex items-start gap-2");
                content.AddMarkupContent(92, "<i class=\"e-icons e-info mt-0.5 text-blue-500\"></i>");
                content.OpenElement(93, "div");
                content.AddAttribute(94, "class", "text-sm text-blue-800 dark:text-blue-200");
                content.OpenElement(95, "p");
                content.AddAttribute(96, "class", "mb-1 font-medium");
                content.AddContent(97, (string)localizer["GlobalFilterMappingsTitle"]);
                content.CloseElement();
                content.OpenElement(99, "p");
                content.AddAttribute(100, "class", "text-blue-700 dark:text-blue-300");
                content.AddContent(101, (string)localizer["GlobalFilterMappingsHint"]);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(103, "div");
                content.AddAttribute(104, "class", "mt-4");
                content.OpenComponent<FilterAssignmentForm>(105);
                // The form gets the draft list, not _filterAssignments, so any change to these
                // copies reaches the server only when Save sends the draft.
                content.AddComponentParameter(106, "FilterAssignments", _draftFilterAssignments);
                content.AddComponentParameter(107, "AvailableProfiles", _profiles);
                content.AddComponentParameter(108, "IsLoading", _isLoading);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(110, "div");
                content.AddAttribute(111, "class", "flex items-center justify-end gap-2");
                content.OpenElement(112, "button");
                content.AddAttribute(113, "type", "button");
                content.AddAttribute(114, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
                content.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFilterAssignmentsDialog));
                content.AddContent(116, "Cancel");
                content.CloseElement();
                content.OpenElement(118, "button");
                content.AddAttribute(119, "type", "button");
                content.AddAttribute(120, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
                content.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveFilterAssignmentsDialogAsync));
                // Save is disabled while any load or save is running.
                content.AddAttribute(122, "disabled", _isLoading);
                content.AddContent(123, "Save");
                content.CloseElement();
                content.CloseElement();

                content.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DialogYesNo>(125);
        // The yes/no dialog is targeted at the profile list container by its id.
        builder.AddComponentParameter(126, "Target", "#x-moon-profile-list");
        builder.AddComponentParameter(127, "Content", _yesNoContent);
        builder.AddComponentParameter(128, "OnClose", EventCallback.Factory.Create<bool>(this, OnYesNoDialogClose));
        builder.AddComponentReferenceCapture(129, value => _dialogYesNo = (DialogYesNo)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            await base.OnInitializedAsync();
            // A missing stored preference falls back to true, so the grid view is the default.
            _isGridView = await userPreferenceService.GetPreferenceAsync("IsGridView", true);
            // LoadData is inside this try, so an exception from its assignment fetch is reported
            // here under the loading-profiles message.
            await LoadData();
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Loading"]} {localizer["MoonAvoidanceProfiles"]}",
                string.Empty,
                ex
            );
        }
    }

    /// <summary>
    /// Opens the editor for creating a new moon avoidance profile.
    /// </summary>
    private async Task AddProfile()
    {
        // Template for a new profile: 60 degrees distance at full moon, a width of 28 days and a
        // minimum moon altitude of 0 degrees. The Guid.Empty Id makes SaveProfile create the
        // profile instead of updating one.
        _currentProfile = new MoonAvoidanceProfileDto
        {
            Id = Guid.Empty,
            Name = string.Empty,
            FullMoonDistanceDegrees = 60,
            WidthInDays = 28,
            MinMoonAltitudeDegrees = 0,
            IsSystemDefault = false
        };
        // The null-conditional call means nothing opens if the dialog reference has not been
        // captured yet.
        _editDialog?.Show();
    }

    /// <summary>
    /// Opens the editor dialog for an existing moon avoidance profile.
    /// </summary>
    /// <param name="profile">The profile to edit.</param>
    private async Task EditProfile(MoonAvoidanceProfileDto profile)
    {
        try
        {
            // Fetches the full record by Id; if the service returns null, the list entry that was
            // clicked is edited instead.
            var detailedProfile = await moonAvoidanceProfileApiService.GetProfileByIdAsync(profile.Id);
            _currentProfile = detailedProfile ?? profile;
            _editDialog?.Show();
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Loading"]} {localizer["MoonAvoidanceProfile"]}",
                string.Empty,
                ex
            );
        }
    }

    /// <summary>
    /// Persists a moon avoidance profile via API and refreshes local state.
    /// </summary>
    /// <param name="profile">The profile to save.</param>
    private async Task SaveProfile(MoonAvoidanceProfileDto profile)
    {
        try
        {
            _isLoading = true;
            // Save via API
            if (profile.Id == Guid.Empty)
            {
                await moonAvoidanceProfileApiService.CreateProfileAsync(profile);
            }
            else
            {
                await moonAvoidanceProfileApiService.UpdateProfileAsync(profile.Id, profile);
            }
            // The list is reloaded from the server instead of being patched locally, then the
            // session's moon avoidance data is recomputed so it reflects the changed profile.
            await LoadProfiles();
            await ReloadMoonAvoidanceDataInSession();
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Saving"]} {localizer["MoonAvoidanceProfile"]}",
                string.Empty,
                ex
            );
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Starts the delete confirmation dialog for a profile.
    /// </summary>
    /// <param name="profile">The profile pending deletion.</param>
    private async Task ConfirmDelete(MoonAvoidanceProfileDto profile)
    {
        // The pending profile is kept in a field because the yes/no dialog reports only a bool;
        // OnYesNoDialogClose reads it back.
        _profileToDelete = profile;
        _yesNoContent = $"{localizer["ConfirmDelete"]} '{profile.Name}'?";
        _dialogYesNo.Show();
    }

    /// <summary>
    /// Handles the result from the yes/no deletion dialog.
    /// </summary>
    /// <param name="result">True when deletion is confirmed.</param>
    private async Task OnYesNoDialogClose(bool result)
    {
        if (result)
        {
            // _profileToDelete can still be null here; DeleteProfile does nothing for a null
            // profile apart from toggling the loading flag.
            await DeleteProfile(_profileToDelete);
        }
    }

    /// <summary>
    /// Deletes a moon avoidance profile via API and refreshes the local list.
    /// </summary>
    /// <param name="profile">The profile to delete.</param>
    private async Task DeleteProfile(MoonAvoidanceProfileDto? profile)
    {
        try
        {
            _isLoading = true;
            if (profile != null)
            {
                // The list is refreshed and the session data recomputed only after the delete call
                // succeeds; if it throws, the error is reported and the list is left as it was.
                await moonAvoidanceProfileApiService.DeleteProfileAsync(profile.Id);
                await LoadProfiles();
                await ReloadMoonAvoidanceDataInSession();
            }
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Deleting"]} {localizer["MoonAvoidanceProfile"]}",
                string.Empty,
                ex
            );
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Opens the dialog for assigning moon avoidance profiles to user filters.
    /// </summary>
    private async Task OpenFilterAssignmentsDialog()
    {
        try
        {
            _isLoading = true;
            // The assignments are fetched again on every open, and the dialog is shown only if the
            // fetch succeeds; on failure the error is reported and the dialog stays closed.
            _filterAssignments = await moonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
            // The draft is a separate list of new assignment objects, so edits to it leave
            // _filterAssignments as loaded.
            _draftFilterAssignments = CloneAssignments(_filterAssignments);
            _isFilterAssignmentsDialogVisible = true;
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Loading"]} {localizer["FilterAssignments"]}",
                string.Empty,
                ex
            );
        }
        finally
        {
            _isLoading = false;
        }
    }

    private Task CloseFilterAssignmentsDialog()
    {
        _isFilterAssignmentsDialogVisible = false;
        // The loaded assignments stay as they were; the draft is rebuilt the next time the dialog
        // opens.
        _draftFilterAssignments = [];
        return Task.CompletedTask;
    }

    private async Task SaveFilterAssignmentsDialogAsync()
    {
        // The dialog closes only when the save reports success; on failure it stays open with the
        // draft edits intact.
        if (await SaveFilterAssignments(_draftFilterAssignments))
        {
            _isFilterAssignmentsDialogVisible = false;
            // The draft is rebuilt from the server's returned assignments, which
            // SaveFilterAssignments has just stored in _filterAssignments.
            _draftFilterAssignments = CloneAssignments(_filterAssignments);
        }
    }

    private async Task<bool> SaveFilterAssignments(IEnumerable<UserFilterMoonAvoidanceAssignmentDto> assignments)
    {
        try
        {
            _isLoading = true;
            // The list the server returns replaces the local assignments, so the page holds what
            // was stored rather than what was sent.
            _filterAssignments = await moonAvoidanceProfileApiService.SetUserFilterAssignmentsV2Async(
                assignments.ToList()
            );
            await ReloadMoonAvoidanceDataInSession();
            // Asks for a re-render so the new assignments and loading state show before the event
            // handler finishes.
            StateHasChanged();
            return true;
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Saving"]} {localizer["FilterAssignments"]}",
                string.Empty,
                ex
            );
            // A false return tells SaveFilterAssignmentsDialogAsync to keep the dialog open.
            return false;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Toggles between grid and list representation for profiles.
    /// </summary>
    private async Task ToggleView()
    {
        // Inverts the same field the switch binds to.
        _isGridView = !_isGridView;
    }

    private static List<UserFilterMoonAvoidanceAssignmentDto> CloneAssignments(
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto> assignments
    )
    {
        // Builds a new assignment object for each entry and assigns every listed property from the
        // source. Only the assignment objects are new; FilterDefinition and MoonAvoidanceProfile
        // are assigned as they are rather than copied.
        return assignments
            .Select(assignment => new UserFilterMoonAvoidanceAssignmentDto
            {
                Id = assignment.Id,
                UserId = assignment.UserId,
                FilterDefinitionId = assignment.FilterDefinitionId,
                FilterDefinition = assignment.FilterDefinition,
                FilterName = assignment.FilterName,
                StandardFilter = assignment.StandardFilter,
                MoonAvoidanceProfileId = assignment.MoonAvoidanceProfileId,
                MoonAvoidanceProfile = assignment.MoonAvoidanceProfile,
                CreatedAt = assignment.CreatedAt,
                ModifiedAt = assignment.ModifiedAt,
            })
            .ToList();
    }

    private async Task LoadData()
    {
        // LoadProfiles handles its own errors, but the assignment fetch below has no handler here,
        // so its exceptions go to the caller.
        await LoadProfiles();
        _filterAssignments = await moonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
    }

    private async Task LoadProfiles()
    {
        try
        {
            _isLoading = true;
            // The list is replaced with the service result only when the call succeeds; on failure
            // the previous list stays in place.
            _profiles = (await moonAvoidanceProfileApiService.GetAllProfilesAsync()).ToList();
        }
        catch (Exception ex)
        {
            await errorHandlerService.HandleErrorAsync(
                $"{localizer["Error"]} {localizer["Loading"]} {localizer["MoonAvoidanceProfiles"]}",
                string.Empty,
                ex
            );
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task ReloadMoonAvoidanceDataInSession()
    {
        try
        {
            // Recomputing needs both a selected observatory and existing astronomical data,
            // because the date is taken from that data; without either one nothing is reloaded.
            if (sessionData.SelectedObservatory is not null && sessionData.CurrentAstronomicalData is not null)
            {
                var date = sessionData.CurrentAstronomicalData.Date;
                // The same date is requested again, so the session data stays on the day being
                // shown while the moon avoidance results reflect the new profiles or assignments.
                var data = await astronomyService.GetAstronomicalDataWithMoonAvoidanceAsync(
                    sessionData.SelectedObservatory,
                    date
                );

                // The session receives the new astronomical data together with the observatory,
                // filter assignments and available profiles from the single API response.
                sessionData.UpdateAstronomicalDataWithMoonAvoidance(
                    data.AstronomicalData,
                    sessionData.SelectedObservatory,
                    data.FilterAssignments,
                    data.AvailableProfiles
                );
            }
        }
        catch (Exception ex)
        {
            // Failures are reported with a fixed, non-localized message and are not rethrown, so
            // the preceding save or delete still counts as done.
            await errorHandlerService.HandleErrorAsync("Error reloading moon avoidance data", string.Empty, ex);
        }
    }
}
