/*
 * Lets an administrator list client licenses and create, edit, disable, re-enable, reset the
 * machine binding of, and delete them. On initialization and after each successful change,
 * LoadDataAsync fetches licenses, users and grading criteria sets and rebuilds the user dropdown
 * options, while a loading flag swaps the card for a spinner. Most row actions store the chosen
 * license in a per-dialog field and open a modal; that modal's confirm button reads the field,
 * calls the license API, shows a toast, hides the dialog and reloads. The markup is built by hand
 * in BuildRenderTree, and dialog and toast references are captured during rendering, so those
 * fields stay null until the first render. Licenses are rendered twice, as a grid and as a card
 * list, and the embedded stylesheet shows only one of them depending on viewport width.
 */
using System.Linq.Expressions;
using Blazor.Services.Api.Admin.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Admin;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin;

/// <summary>
/// Only users in the Admin role may reach this routed page; the role check happens in the
/// authorization layer before the component is rendered.
/// </summary>
[Authorize(Roles = "Admin")]
[Route("/admin/licenses")]
public class AdminLicenseManagement : ApplicationComponentBase
{
    /// <summary>
    /// Starts true so the first render, which happens before the initial data load finishes, shows
    /// the spinner rather than an empty-license message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Replaced wholesale on each reload; both the grid data source and the mobile card loop read
    /// this same list.
    /// </summary>
    private List<ClientLicenseDto> _licenses = new();
    private List<AdminUserSummaryDto> _users = new();
    /// <summary>
    /// Projection of _users into value/text pairs for the create dialog's dropdown, rebuilt on
    /// every successful load and sorted by display text.
    /// </summary>
    private List<UserOption> _userOptions = new();
    /// <summary>
    /// Bound to the create dialog's text box; cleared each time the dialog is opened so a previous
    /// entry does not carry over.
    /// </summary>
    private string _newLicenseClientName = "";
    /// <summary>
    /// Holds the selected user's id as text because the dropdown's value type is string;
    /// CreateLicense parses it back to a Guid.
    /// </summary>
    private string _newLicenseUserId = "";
    /// <summary>
    /// Set when the delete dialog is opened and read by ConfirmDeleteLicense; it is not cleared
    /// after the delete, so it keeps pointing at the last chosen row.
    /// </summary>
    private ClientLicenseDto? _licenseToDelete;
    /// <summary>
    /// Set when the reset dialog is opened and read by ConfirmResetMachineId; like the delete
    /// target it stays set after the action completes.
    /// </summary>
    private ClientLicenseDto? _licenseToReset;
    /// <summary>
    /// Drives both the deactivate dialog body, which renders nothing while this is null, and the id
    /// sent by ConfirmDeactivateLicense.
    /// </summary>
    private ClientLicenseDto? _licenseToDeactivate;
    /// <summary>
    /// Bound to the deactivate dialog's textarea through a change binder, so it updates when the
    /// textarea fires its change event rather than on every keystroke.
    /// </summary>
    private string _deactivateReason = "";

    // Edit License properties
    private ClientLicenseDto? _licenseToEdit;
    /// <summary>
    /// The _edit fields are a working copy filled by EditLicense; the dialog edits them, and the
    /// license object in the list is not modified until a reload replaces it.
    /// </summary>
    private string _editClientName = "";
    /// <summary>
    /// An empty or whitespace value here becomes null in the update request, which is how the edit
    /// dialog clears a machine binding.
    /// </summary>
    private string _editMachineId = "";
    /// <summary>
    /// Null means no expiry; GetExpiryLabel and the grid template show such a license with the
    /// localized perpetual label.
    /// </summary>
    private DateTime? _editExpiresAt;
    /// <summary>
    /// Also drives the Enabled state of the criteria set dropdown, and when false SaveEditLicense
    /// sends a null criteria set id regardless of the dropdown's value.
    /// </summary>
    private bool _editAutoImageGradingEnabled;
    /// <summary>
    /// Nullable so a license can have no criteria set; the dropdown binds straight to this Guid?
    /// through its Id field mapping.
    /// </summary>
    private Guid? _editImageGradingCriteriaSetId;
    /// <summary>
    /// Loaded alongside licenses and users; the boolean passed to GetAllAsync is forwarded as the
    /// service expects and is not interpreted here.
    /// </summary>
    private List<ImageGradingCriteriaSetDto> _gradingCriteriaSets = new();

    /// <summary>
    /// The dialog and toast fields are filled by component reference captures in BuildRenderTree,
    /// so methods that dereference them with the null-forgiving operator rely on at least one
    /// render having completed.
    /// </summary>
    private SfDialog? _createLicenseDialog;
    private SfDialog? _deleteLicenseDialog;
    private SfDialog? _resetMachineDialog;
    private SfDialog? _editLicenseDialog;
    private SfDialog? _deactivateLicenseDialog;
    private SfToast? _toast;
    /// <summary>
    /// The toast title and content are stored here and also passed as parameters on each render, in
    /// addition to being sent directly through ShowAsync.
    /// </summary>
    private string _toastTitle = "";
    private string _toastContent = "";

    [Inject] private IClipboardService ClipboardService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IErrorHandlerService ErrorHandler { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IImageGradingCriteriaSetApiService ImageGradingCriteriaSetApi { get; set; } = default!;
    [Inject] private IAdminUserApiService AdminUserApi { get; set; } = default!;
    [Inject] private IClientLicenseApiService ClientLicenseApi { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Loads everything once when the component starts; the framework renders once at the first
    /// await, which is when the spinner becomes visible.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// Fetches licenses, users and criteria sets one after another, then builds the dropdown
    /// options. The requests are sequential, so a failure stops the remaining ones: for example, if
    /// the user request throws, _licenses already holds fresh data while _users,
    /// _gradingCriteriaSets and _userOptions keep their previous values. Any exception goes to the
    /// shared error handler, and the finally block always clears the loading flag.
    /// </summary>
    private async Task LoadDataAsync()
    {
        // Setting the flag here matters for reloads triggered by buttons: the event callback
        // re-renders when the handler first yields, so the spinner replaces the card while data is
        // refetched.
        _loading = true;
        try
        {
            _licenses = await ClientLicenseApi.GetAllLicensesAdminAsync();
            _users = await AdminUserApi.GetUsersAsync();
            _gradingCriteriaSets = (await ImageGradingCriteriaSetApi.GetAllAsync(false)).ToList();
            // Each user becomes one option: a blank or whitespace display name falls back to the
            // email alone, otherwise the text is "Name (email)". For example a user with display
            // name Ann and email a@x shows as "Ann (a@x)". Sorting uses the default string
            // comparer on that text.
            _userOptions = _users
                .Select(u => new UserOption
                {
                    UserId = u.UserId.ToString(),
                    DisplayText = string.IsNullOrWhiteSpace(u.DisplayName)
                        ? u.Email
                        : $"{u.DisplayName} ({u.Email})"
                })
                .OrderBy(u => u.DisplayText)
                .ToList();
        }
        catch (Exception ex)
        {
            // Errors are delegated to the shared handler with the localized title and an empty
            // message; the final flag is passed through as that service defines it.
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
        finally
        {
            // In finally so a failed load still drops the spinner and lets the page render
            // whatever data is present.
            _loading = false;
        }
    }

    /// <summary>
    /// Resets the create form before opening it: the client name is emptied and the user dropdown
    /// is preselected with the first option in sorted order.
    /// </summary>
    private async Task ShowCreateLicenseDialog()
    {
        _newLicenseClientName = "";
        // With no users loaded the id becomes empty, which later fails Guid parsing in
        // CreateLicense and produces the select-a-user toast.
        _newLicenseUserId = _userOptions.FirstOrDefault()?.UserId ?? "";
        await _createLicenseDialog!.ShowAsync();
    }

    /// <summary>
    /// Validates the create form, sends the request and on success hides the dialog and reloads the
    /// list. The client name is checked first, so a form with both fields missing reports only the
    /// name. On failure the dialog stays open with its entries intact and the error goes to the
    /// shared handler.
    /// </summary>
    private async Task CreateLicense()
    {
        // Whitespace-only names count as missing; the value that passes is sent as typed, without
        // trimming.
        if (string.IsNullOrWhiteSpace(_newLicenseClientName))
        {
            ShowToast(localizer["Error"], $"{localizer["ClientName"]} {localizer["Required"]}");
            return;
        }

        try
        {
            // Rejects both unparsable text and the empty Guid, so an empty selection and an
            // all-zero id end in the same toast.
            if (!Guid.TryParse(_newLicenseUserId, out var userId) || userId == Guid.Empty)
            {
                ShowToast(localizer["Error"], "Please select a user.");
                return;
            }

            var dto = new AdminCreateClientLicenseDto
            {
                UserId = userId,
                ClientName = _newLicenseClientName,
                ExpiresAt = null // Always null for perpetual access
            };

            // Only after this call returns does the method hide the dialog and reload, so a
            // failing request leaves the dialog open for correction.
            await ClientLicenseApi.CreateLicenseAdminAsync(dto);
            ShowToast(localizer["Success"], localizer["LicenseCreated"]);
            await _createLicenseDialog!.HideAsync();
            // Reloading refetches all three sources, so a newly created license appears with the
            // key and other fields as returned by the server.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
    }

    /// <summary>
    /// Only records the target and opens the confirmation; nothing is deleted until the dialog's
    /// delete button calls ConfirmDeleteLicense.
    /// </summary>
    private async Task DeleteLicense(ClientLicenseDto license)
    {
        _licenseToDelete = license;
        await _deleteLicenseDialog!.ShowAsync();
    }

    /// <summary>
    /// Deletes the license recorded by DeleteLicense, then shows a toast, closes the dialog and
    /// reloads. Returns silently if no target has been recorded.
    /// </summary>
    private async Task ConfirmDeleteLicense()
    {
        if (_licenseToDelete == null) return;

        try
        {
            await ClientLicenseApi.DeleteLicenseAdminAsync(_licenseToDelete.Id);
            ShowToast(localizer["Success"], localizer["LicenseDeleted"]);
            await _deleteLicenseDialog!.HideAsync();
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
    }

    /// <summary>
    /// Records the license and opens the reset confirmation; the grid and card list only offer this
    /// action for licenses whose IsActivated flag is set.
    /// </summary>
    private async Task ResetMachineId(ClientLicenseDto license)
    {
        _licenseToReset = license;
        await _resetMachineDialog!.ShowAsync();
    }

    /// <summary>
    /// Calls the reset endpoint for the recorded license and reloads so the machine column reflects
    /// the server's new state.
    /// </summary>
    private async Task ConfirmResetMachineId()
    {
        if (_licenseToReset == null) return;

        try
        {
            await ClientLicenseApi.ResetMachineIdAsync(_licenseToReset.Id);
            ShowToast(localizer["Success"], localizer["MachineIdReset"]);
            await _resetMachineDialog!.HideAsync();
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
    }

    /// <summary>
    /// Clears the reason each time so a reason typed for one license is not reused for the next,
    /// then records the target and opens the dialog.
    /// </summary>
    private async Task ShowDeactivateLicenseDialog(ClientLicenseDto license)
    {
        _licenseToDeactivate = license;
        _deactivateReason = string.Empty;
        await _deactivateLicenseDialog!.ShowAsync();
    }

    /// <summary>
    /// Requires a target and a non-blank reason before calling the API. The reason is trimmed
    /// before sending, so "  moved  " is sent as "moved", while a reason of only spaces is rejected
    /// with a toast and the dialog stays open.
    /// </summary>
    private async Task ConfirmDeactivateLicense()
    {
        if (_licenseToDeactivate == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(_deactivateReason))
        {
            ShowToast(localizer["Error"], "A disable reason is required.");
            return;
        }

        try
        {
            // The reason travels in a request body object while the license id is a separate
            // argument.
            await ClientLicenseApi.DeactivateLicenseAdminAsync(
                _licenseToDeactivate.Id,
                new AdminDeactivateClientLicenseDto { Reason = _deactivateReason.Trim() });

            ShowToast(localizer["Success"], localizer["LicenseDeactivated"]);
            await _deactivateLicenseDialog!.HideAsync();
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
    }

    /// <summary>
    /// Re-enables directly without a confirmation dialog, then reloads so the row switches back to
    /// the Disable button and Enabled status.
    /// </summary>
    private async Task ReactivateLicense(ClientLicenseDto license)
    {
        try
        {
            await ClientLicenseApi.ReactivateLicenseAdminAsync(license.Id);
            ShowToast(localizer["Success"], localizer["LicenseActivated"]);
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
    }

    /// <summary>
    /// Copies the row's values into the _edit working fields before opening the dialog, so Cancel
    /// simply hides it and the list data is left as it was.
    /// </summary>
    private async Task EditLicense(ClientLicenseDto license)
    {
        _licenseToEdit = license;
        _editClientName = license.ClientName;
        // A null machine id becomes an empty string here because the text box binds to a non-null
        // string.
        _editMachineId = license.MachineId ?? "";
        _editExpiresAt = license.ExpiresAt;
        _editAutoImageGradingEnabled = license.AutoImageGradingEnabled;
        _editImageGradingCriteriaSetId = license.ImageGradingCriteriaSetId;
        await _editLicenseDialog!.ShowAsync();
    }

    /// <summary>
    /// Builds an update request from the working fields and sends it for the recorded license, then
    /// closes the dialog and reloads. On any exception the dialog stays open with the edited
    /// values.
    /// </summary>
    private async Task SaveEditLicense()
    {
        if (_licenseToEdit == null) return;

        try
        {
            // The type is written fully qualified; the field mapping turns blank machine text into
            // null and drops the criteria set id whenever auto grading is unchecked.
            var updateDto = new Shared.Model.DTO.Client.UpdateClientLicenseDto
            {
                ClientName = _editClientName,
                MachineId = string.IsNullOrWhiteSpace(_editMachineId) ? null : _editMachineId,
                ExpiresAt = _editExpiresAt,
                AutoImageGradingEnabled = _editAutoImageGradingEnabled,
                ImageGradingCriteriaSetId = _editAutoImageGradingEnabled ? _editImageGradingCriteriaSetId : null
            };

            await ClientLicenseApi.UpdateLicenseAdminAsync(_licenseToEdit.Id, updateDto);
            ShowToast(localizer["Success"], "License updated successfully");
            await _editLicenseDialog!.HideAsync();
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex, true);
        }
    }

    /// <summary>
    /// Used by the copy buttons in both layouts; a clipboard failure is reported in a toast with
    /// the exception message instead of going to the shared error handler.
    /// </summary>
    private async Task CopyToClipboard(string text)
    {
        try
        {
            await ClipboardService.SetTextAsync(text);
            ShowToast(localizer["Success"], localizer["LicenseKeyCopied"]);
        }
        catch (Exception ex)
        {
            ShowToast(localizer["Error"], ex.Message);
        }
    }

    /// <summary>
    /// Turns an elapsed time into a localized relative label, truncating to whole units. Under 5
    /// minutes gives the just-now text; 30 minutes gives 30 minutes; 90 minutes has TotalHours 1.5,
    /// so it falls to the hours branch as 1 hour; 50 hours gives 2 days. A negative span, from a
    /// timestamp later than now, is below 5 minutes and so also reads as just now.
    /// </summary>
    private string GetTimeAgo(TimeSpan timeSince)
    {
        // This branch covers everything under 5 minutes, so the minutes branch below only produces
        // values from 5 to 59.
        if (timeSince.TotalMinutes < 5) return localizer["JustNow"];
        // The localized formats are expected to contain a placeholder for the count that
        // string.Format fills.
        if (timeSince.TotalHours < 1)
            return string.Format(localizer["MinutesAgo"], (int)timeSince.TotalMinutes);
        if (timeSince.TotalDays < 1)
            return string.Format(localizer["HoursAgo"], (int)timeSince.TotalHours);
        return string.Format(localizer["DaysAgo"], (int)timeSince.TotalDays);
    }

    /// <summary>
    /// Maps IsActive to the plain status text used by the mobile card badge; the grid builds its
    /// own chips with the same words.
    /// </summary>
    private string GetStatusLabel(ClientLicenseDto license)
    {
        if (!license.IsActive)
        {
            return "Disabled";
        }

        return "Enabled";
    }

    /// <summary>
    /// Formats a set expiry as four-digit year, month and day; a null expiry shows the localized
    /// perpetual label instead.
    /// </summary>
    private string GetExpiryLabel(ClientLicenseDto license)
        => license.ExpiresAt?.ToString("yyyy-MM-dd") ?? localizer["Perpetual"];

    /// <summary>
    /// Returns the full machine id for the mobile card, or a fixed placeholder when it is null,
    /// empty or whitespace; unlike the grid, nothing is truncated here.
    /// </summary>
    private string GetMachineDisplay(ClientLicenseDto license)
    {
        if (!string.IsNullOrWhiteSpace(license.MachineId))
        {
            return license.MachineId!;
        }

        return "No PC Assigned";
    }

    /// <summary>
    /// Computes elapsed time against UtcNow, so LastSeenAt is treated as a UTC value; a missing
    /// timestamp shows a dash.
    /// </summary>
    private string GetLastSeenLabel(ClientLicenseDto license)
        => license.LastSeenAt is null
            ? "-"
            : GetTimeAgo(DateTime.UtcNow - license.LastSeenAt.Value);

    /// <summary>
    /// Stores the title and content and asks the toast to show them; if the toast reference has not
    /// been captured yet, nothing is shown.
    /// </summary>
    private void ShowToast(string title, string content)
    {
        _toastTitle = title;
        _toastContent = content;
        _toast?.ShowAsync(new ToastModel { Title = title, Content = content });
    }

    /// <summary>
    /// Builds the whole page by hand: breadcrumb, sticky app bar, either a spinner or the license
    /// card, then five dialogs, the toast and the stylesheet. The dialogs and toast are emitted on
    /// every render, whether or not loading, so their reference captures are in place once the
    /// first render finishes. Sequence numbers mark source positions for the renderer's diff, so
    /// each literal should stay tied to its call.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer wrapper whose class is styled by the embedded stylesheet to cap width and centre
        // the page.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 admin-license-page");

        // Three crumbs: a home icon linking to the root, a settings icon linking to /admin, and
        // the current page as text with no link.
        builder.OpenComponent<SfBreadcrumb>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(breadcrumb =>
        {
            breadcrumb.OpenComponent<BreadcrumbItems>(4);
            breadcrumb.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<BreadcrumbItem>(6);
                items.AddComponentParameter(7, "IconCss", "e-icons e-home");
                items.AddComponentParameter(8, "Url", "/");
                items.CloseComponent();

                items.OpenComponent<BreadcrumbItem>(10);
                items.AddComponentParameter(11, "IconCss", "e-icons e-settings");
                items.AddComponentParameter(12, "Url", "/admin");
                items.CloseComponent();

                items.OpenComponent<BreadcrumbItem>(14);
                items.AddComponentParameter(15, "Text", localizer["LicenseManagement"].Value);
                items.CloseComponent();
            }));
            breadcrumb.CloseComponent();
        }));
        builder.CloseComponent();

        // The app bar stays pinned while scrolling and holds the page title, a subtitle and the
        // create button, which the stylesheet stacks vertically on narrow screens.
        builder.OpenComponent<SfAppBar>(17);
        builder.AddComponentParameter(18, "CssClass", "mt-2 !border-2 !border-gray-200 dark:!border-gray-700 !shadow-none !bg-white dark:!bg-gray-900");
        builder.AddComponentParameter(19, "ColorMode", AppBarColor.Inherit);
        builder.AddComponentParameter(20, "IsSticky", true);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(appBar =>
        {
            appBar.OpenElement(22, "div");
            appBar.AddAttribute(23, "class", "license-appbar-content");

            appBar.OpenElement(24, "div");
            appBar.AddAttribute(25, "class", "license-appbar-copy");
            appBar.OpenElement(26, "span");
            appBar.AddAttribute(27, "class", "text-xl font-semibold");
            appBar.AddContent(28, localizer["LicenseManagement"].Value);
            appBar.CloseElement();
            appBar.AddMarkupContent(30, "<span class=\"license-appbar-subtitle\">Manage client licenses, device assignments, and activation state.</span>");
            appBar.CloseElement();

            appBar.OpenComponent<SfButton>(32);
            appBar.AddComponentParameter(33, "CssClass", "e-primary license-create-button");
            appBar.AddComponentParameter(34, "IconCss", "e-icons e-plus");
            // Opens the create dialog through ShowCreateLicenseDialog, which resets the form
            // before showing it.
            appBar.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateLicenseDialog));
            appBar.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, localizer["CreateLicense"].Value)));
            appBar.CloseComponent();

            appBar.CloseElement();
        }));
        builder.CloseComponent();

        // While loading, only the spinner replaces the card; the app bar and dialogs above and
        // below are still rendered.
        if (_loading)
        {
            builder.AddMarkupContent(38, "<div class=\"text-center p-5\"><div class=\"spinner spinner-lg mx-auto\"></div></div>");
        }
        else
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "mt-3");
            // The card's header and content are supplied by the two helper methods, converted to
            // render fragments from method groups.
            builder.OpenComponent<SfCard>(41);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(43);
                card.AddAttribute(44, "ChildContent", (RenderFragment)RenderCardHeader);
                card.CloseComponent();

                card.OpenComponent<CardContent>(52);
                card.AddAttribute(53, "ChildContent", (RenderFragment)RenderCardContent);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Create license dialog
        builder.OpenComponent<SfDialog>(294);
        builder.AddComponentParameter(295, "Width", "500px");
        builder.AddComponentParameter(296, "IsModal", true);
        builder.AddComponentParameter(297, "ShowCloseIcon", true);
        builder.AddComponentParameter(298, "Visible", false);
        builder.AddAttribute(299, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(300);
            dialog.AddAttribute(301, "Header", (RenderFragment)(header => header.AddContent(302, localizer["CreateLicense"].Value)));
            dialog.AddAttribute(303, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(304, "div");
                content.AddAttribute(305, "class", "mb-3");
                content.AddMarkupContent(306, "<label class=\"e-label\">User</label>");
                // The dropdown's value is the option's UserId string and its text the DisplayText,
                // mapped by the field settings below.
                content.OpenComponent<SfDropDownList<string, UserOption>>(307);
                content.AddComponentParameter(308, "DataSource", (IEnumerable<UserOption>)_userOptions);
                content.AddComponentParameter(309, "Placeholder", "Select User");
                content.AddComponentParameter(310, "Value", _newLicenseUserId);
                content.AddComponentParameter(311, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newLicenseUserId = value));
                // Value, ValueChanged and ValueExpression together form the expanded two-way
                // binding that the component needs for change callbacks and validation metadata.
                content.AddComponentParameter(312, "ValueExpression", (Expression<Func<string>>)(() => _newLicenseUserId));
                content.AddAttribute(313, "ChildContent", (RenderFragment)(fields =>
                {
                    fields.OpenComponent<DropDownListFieldSettings>(314);
                    fields.AddComponentParameter(315, "Value", "UserId");
                    fields.AddComponentParameter(316, "Text", "DisplayText");
                    fields.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(318, "div");
                content.AddAttribute(319, "class", "mb-3");
                content.OpenElement(320, "label");
                content.AddAttribute(321, "class", "e-label");
                content.AddContent(322, localizer["ClientName"].Value);
                content.CloseElement();
                content.OpenComponent<SfTextBox>(324);
                content.AddComponentParameter(325, "Placeholder", localizer["ClientName"].Value);
                content.AddComponentParameter(326, "Value", _newLicenseClientName);
                content.AddComponentParameter(327, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newLicenseClientName = value));
                content.AddComponentParameter(328, "ValueExpression", (Expression<Func<string>>)(() => _newLicenseClientName));
                content.CloseComponent();
                content.CloseElement();
            }));
            dialog.AddAttribute(329, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(330);
                footer.AddComponentParameter(331, "CssClass", "e-flat");
                // Cancel only hides the dialog; the typed values remain in the fields until
                // ShowCreateLicenseDialog clears them next time.
                footer.AddComponentParameter(332, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _createLicenseDialog!.HideAsync()));
                footer.AddAttribute(333, "ChildContent", (RenderFragment)(text => text.AddContent(334, localizer["Cancel"].Value)));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(336);
                footer.AddComponentParameter(337, "CssClass", "e-primary");
                footer.AddComponentParameter(338, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateLicense));
                footer.AddAttribute(339, "ChildContent", (RenderFragment)(text => text.AddContent(340, localizer["Create"].Value)));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        // Stores the rendered dialog instance so the create methods can show and hide it.
        builder.AddComponentReferenceCapture(341, value => _createLicenseDialog = (SfDialog)value);
        builder.CloseComponent();

        // Delete license dialog
        builder.OpenComponent<SfDialog>(343);
        builder.AddComponentParameter(344, "Width", "400px");
        builder.AddComponentParameter(345, "IsModal", true);
        builder.AddComponentParameter(346, "ShowCloseIcon", true);
        builder.AddComponentParameter(347, "Visible", false);
        builder.AddAttribute(348, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(349);
            dialog.AddAttribute(350, "Header", (RenderFragment)(header => header.AddContent(351, localizer["DeleteLicense"].Value)));
            dialog.AddAttribute(352, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(353, "p");
                content.AddContent(354, localizer["ConfirmDeleteLicense"].Value);
                content.CloseElement();
            }));
            dialog.AddAttribute(355, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(356);
                footer.AddComponentParameter(357, "CssClass", "e-flat");
                footer.AddComponentParameter(358, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _deleteLicenseDialog!.HideAsync()));
                footer.AddAttribute(359, "ChildContent", (RenderFragment)(text => text.AddContent(360, localizer["Cancel"].Value)));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(362);
                footer.AddComponentParameter(363, "CssClass", "e-danger");
                footer.AddComponentParameter(364, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteLicense));
                footer.AddAttribute(365, "ChildContent", (RenderFragment)(text => text.AddContent(366, localizer["Delete"].Value)));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(367, value => _deleteLicenseDialog = (SfDialog)value);
        builder.CloseComponent();

        // Reset machine dialog
        builder.OpenComponent<SfDialog>(369);
        builder.AddComponentParameter(370, "Width", "400px");
        builder.AddComponentParameter(371, "IsModal", true);
        builder.AddComponentParameter(372, "ShowCloseIcon", true);
        builder.AddComponentParameter(373, "Visible", false);
        builder.AddAttribute(374, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(375);
            dialog.AddAttribute(376, "Header", (RenderFragment)(header => header.AddContent(377, localizer["ResetMachineId"].Value)));
            dialog.AddAttribute(378, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(379, "p");
                content.AddContent(380, localizer["ConfirmResetMachineId"].Value);
                content.CloseElement();
            }));
            dialog.AddAttribute(381, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(382);
                footer.AddComponentParameter(383, "CssClass", "e-flat");
                footer.AddComponentParameter(384, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _resetMachineDialog!.HideAsync()));
                footer.AddAttribute(385, "ChildContent", (RenderFragment)(text => text.AddContent(386, localizer["Cancel"].Value)));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(388);
                footer.AddComponentParameter(389, "CssClass", "e-warning");
                footer.AddComponentParameter(390, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmResetMachineId));
                footer.AddAttribute(391, "ChildContent", (RenderFragment)(text => text.AddContent(392, localizer["Reset"].Value)));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(393, value => _resetMachineDialog = (SfDialog)value);
        builder.CloseComponent();

        // Edit license dialog
        builder.OpenComponent<SfDialog>(395);
        builder.AddComponentParameter(396, "Width", "600px");
        builder.AddComponentParameter(397, "IsModal", true);
        builder.AddComponentParameter(398, "ShowCloseIcon", true);
        builder.AddComponentParameter(399, "Visible", false);
        builder.AddAttribute(400, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(401);
            dialog.AddAttribute(402, "Header", (RenderFragment)(header =>
            {
                header.AddContent(403, localizer["Edit"].Value);
                header.AddContent(404, " ");
                header.AddContent(405, localizer["License"].Value);
            }));
            dialog.AddAttribute(406, "Content", (RenderFragment)(content =>
            {
                // The body renders nothing until EditLicense has recorded a license, so an edit
                // dialog opened without a target is empty.
                if (_licenseToEdit == null)
                {
                    return;
                }

                content.OpenElement(407, "div");
                content.AddAttribute(408, "class", "mb-3");
                content.OpenElement(409, "label");
                content.AddAttribute(410, "class", "e-label");
                content.AddContent(411, localizer["ClientName"].Value);
                content.CloseElement();
                content.OpenComponent<SfTextBox>(413);
                content.AddComponentParameter(414, "Value", _editClientName);
                content.AddComponentParameter(415, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editClientName = value));
                content.AddComponentParameter(416, "ValueExpression", (Expression<Func<string>>)(() => _editClientName));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(418, "div");
                content.AddAttribute(419, "class", "mb-3");
                content.OpenElement(420, "label");
                content.AddAttribute(421, "class", "e-label");
                content.AddContent(422, localizer["MachineId"].Value);
                content.CloseElement();
                content.OpenComponent<SfTextBox>(424);
                content.AddComponentParameter(425, "Placeholder", "Leave empty to clear");
                content.AddComponentParameter(426, "Value", _editMachineId);
                content.AddComponentParameter(427, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editMachineId = value));
                content.AddComponentParameter(428, "ValueExpression", (Expression<Func<string>>)(() => _editMachineId));
                content.CloseComponent();
                content.AddMarkupContent(430, "<small class=\"text-muted\">Leave empty to clear machine ID</small>");
                content.CloseElement();

                content.OpenElement(432, "div");
                content.AddAttribute(433, "class", "mb-3");
                content.OpenElement(434, "label");
                content.AddAttribute(435, "class", "e-label");
                content.AddContent(436, localizer["ExpiresAt"].Value);
                content.CloseElement();
                // A nullable date picker so clearing it sends a null expiry, which the rest of the
                // page displays as perpetual.
                content.OpenComponent<SfDatePicker<DateTime?>>(438);
                content.AddComponentParameter(439, "Placeholder", "Leave empty for perpetual");
                content.AddComponentParameter(440, "Value", _editExpiresAt);
                content.AddComponentParameter(441, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _editExpiresAt = value));
                content.AddComponentParameter(442, "ValueExpression", (Expression<Func<DateTime?>>)(() => _editExpiresAt));
                content.CloseComponent();
                content.AddMarkupContent(444, "<small class=\"text-muted\">Leave empty for perpetual license</small>");
                content.CloseElement();

                content.OpenElement(446, "div");
                content.AddAttribute(447, "class", "mb-3");
                // Checking or unchecking updates the flag, and the re-render that follows enables
                // or disables the criteria dropdown below.
                content.OpenComponent<SfCheckBox<bool>>(448);
                content.AddComponentParameter(449, "Label", "Auto image grading");
                content.AddComponentParameter(450, "Checked", _editAutoImageGradingEnabled);
                content.AddComponentParameter(451, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _editAutoImageGradingEnabled = value));
                content.AddComponentParameter(452, "CheckedExpression", (Expression<Func<bool>>)(() => _editAutoImageGradingEnabled));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(454, "div");
                content.AddAttribute(455, "class", "mb-3");
                content.AddMarkupContent(456, "<label class=\"e-label\">Image grading criteria set</label>");
                // Keyed by the criteria set's Id with its Name as text; the value type matches the
                // nullable Guid field it binds to.
                content.OpenComponent<SfDropDownList<Guid?, ImageGradingCriteriaSetDto>>(457);
                content.AddComponentParameter(458, "DataSource", (IEnumerable<ImageGradingCriteriaSetDto>)_gradingCriteriaSets);
                content.AddComponentParameter(459, "Placeholder", "Select criteria set");
                // Disabling the dropdown leaves its current value in place, but SaveEditLicense
                // ignores that value while auto grading is off.
                content.AddComponentParameter(460, "Enabled", _editAutoImageGradingEnabled);
                content.AddComponentParameter(461, "Value", _editImageGradingCriteriaSetId);
                content.AddComponentParameter(462, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _editImageGradingCriteriaSetId = value));
                content.AddComponentParameter(463, "ValueExpression", (Expression<Func<Guid?>>)(() => _editImageGradingCriteriaSetId));
                content.AddAttribute(464, "ChildContent", (RenderFragment)(fields =>
                {
                    fields.OpenComponent<DropDownListFieldSettings>(465);
                    fields.AddComponentParameter(466, "Value", "Id");
                    fields.AddComponentParameter(467, "Text", "Name");
                    fields.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
            }));
            dialog.AddAttribute(468, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(469);
                footer.AddComponentParameter(470, "CssClass", "e-flat");
                footer.AddComponentParameter(471, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editLicenseDialog!.HideAsync()));
                footer.AddAttribute(472, "ChildContent", (RenderFragment)(text => text.AddContent(473, localizer["Cancel"].Value)));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(475);
                footer.AddComponentParameter(476, "CssClass", "e-primary");
                footer.AddComponentParameter(477, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEditLicense));
                footer.AddAttribute(478, "ChildContent", (RenderFragment)(text => text.AddContent(479, localizer["Save"].Value)));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(480, value => _editLicenseDialog = (SfDialog)value);
        builder.CloseComponent();

        // Disable license dialog
        builder.OpenComponent<SfDialog>(482);
        builder.AddComponentParameter(483, "Width", "500px");
        builder.AddComponentParameter(484, "IsModal", true);
        builder.AddComponentParameter(485, "ShowCloseIcon", true);
        builder.AddComponentParameter(486, "Visible", false);
        builder.AddAttribute(487, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(488);
            dialog.AddAttribute(489, "Header", (RenderFragment)(header => header.AddContent(490, "Disable License")));
            dialog.AddAttribute(491, "Content", (RenderFragment)(content =>
            {
                // Without a recorded target there is no client name to show, so the body is left
                // empty.
                if (_licenseToDeactivate == null)
                {
                    return;
                }

                content.OpenElement(492, "p");
                content.AddAttribute(493, "class", "mb-3");
                content.AddContent(494, "Please provide a reason for disabling ");
                content.OpenElement(495, "strong");
                content.AddContent(496, _licenseToDeactivate.ClientName);
                content.CloseElement();
                content.AddContent(497, ".");
                content.CloseElement();

                // A plain textarea rather than a component, bound with the same pieces the
                // compiler generates for a bind directive on a change event.
                content.OpenElement(499, "textarea");
                content.AddAttribute(500, "class", "e-input w-full");
                content.AddAttribute(501, "rows", "4");
                content.AddAttribute(502, "placeholder", "Reason shown to the user");
                // BindConverter formats the string for the value attribute, so the textarea shows
                // the current reason after each render.
                content.AddAttribute(503, "value", BindConverter.FormatValue(_deactivateReason));
                // The binder assigns the new text to _deactivateReason when the change event
                // fires, which for a textarea is when it loses focus.
                content.AddAttribute(504, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _deactivateReason = value, _deactivateReason));
                // Tells the renderer that the change handler updates the value attribute, so the
                // diff does not overwrite what the user typed.
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
            }));
            dialog.AddAttribute(505, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenComponent<SfButton>(506);
                footer.AddComponentParameter(507, "CssClass", "e-flat");
                footer.AddComponentParameter(508, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _deactivateLicenseDialog!.HideAsync()));
                footer.AddAttribute(509, "ChildContent", (RenderFragment)(text => text.AddContent(510, localizer["Cancel"].Value)));
                footer.CloseComponent();

                footer.OpenComponent<SfButton>(512);
                footer.AddComponentParameter(513, "CssClass", "e-warning");
                footer.AddComponentParameter(514, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeactivateLicense));
                footer.AddAttribute(515, "ChildContent", (RenderFragment)(text => text.AddContent(516, "Disable")));
                footer.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(517, value => _deactivateLicenseDialog = (SfDialog)value);
        builder.CloseComponent();

        // One shared toast for all messages; it closes after 5000 milliseconds.
        builder.OpenComponent<SfToast>(519);
        builder.AddComponentParameter(520, "Title", _toastTitle);
        builder.AddComponentParameter(521, "Content", _toastContent);
        builder.AddComponentParameter(522, "Timeout", 5000);
        builder.AddComponentReferenceCapture(523, value => _toast = (SfToast)value);
        builder.CloseComponent();

        // The stylesheet is emitted as raw markup with every render, after all other content.
        builder.AddMarkupContent(525, LicensePageStyles);
    }

    /// <summary>
    /// Renders the card title: a key icon followed by the localized client licenses caption.
    /// </summary>
    private void RenderCardHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "e-card-header-caption");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "e-card-header-title");
        builder.AddMarkupContent(49, "<i class=\"e-icons e-key\"></i> ");
        builder.AddContent(50, localizer["ClientLicenses"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows an info message when there are no licenses; otherwise renders both the desktop grid
    /// and the mobile card list from the same list, and the stylesheet hides one of them by
    /// viewport width.
    /// </summary>
    private void RenderCardContent(RenderTreeBuilder builder)
    {
        // Covers both a null list and an empty one; the early return means neither the grid nor
        // the card list is rendered in that case.
        if (_licenses == null || !_licenses.Any())
        {
            builder.OpenComponent<SfMessage>(289);
            builder.AddComponentParameter(290, "Severity", MessageSeverity.Info);
            builder.AddAttribute(291, "ChildContent", (RenderFragment)(message => message.AddContent(292, localizer["NoLicensesAvailable"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "license-grid-desktop");
        // The grid pages 20 rows at a time, sorts on column header clicks and filters through
        // menu-style filters on the bound fields.
        builder.OpenComponent<SfGrid<ClientLicenseDto>>(56);
        builder.AddComponentParameter(57, "DataSource", (IEnumerable<ClientLicenseDto>)_licenses);
        builder.AddComponentParameter(58, "AllowPaging", true);
        builder.AddComponentParameter(59, "AllowSorting", true);
        builder.AddComponentParameter(60, "AllowFiltering", true);
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<GridPageSettings>(62);
            grid.AddComponentParameter(63, "PageSize", 20);
            grid.CloseComponent();

            grid.OpenComponent<GridFilterSettings>(65);
            grid.AddComponentParameter(66, "Type", FilterType.Menu);
            grid.CloseComponent();

            grid.OpenComponent<GridColumns>(68);
            grid.AddAttribute(69, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(70);
                columns.AddComponentParameter(71, "Field", "ClientName");
                columns.AddComponentParameter(72, "HeaderText", localizer["ClientName"].Value);
                columns.AddComponentParameter(73, "Width", "150");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(75);
                columns.AddComponentParameter(76, "Field", "LicenseKey");
                columns.AddComponentParameter(77, "HeaderText", localizer["LicenseKey"].Value);
                columns.AddComponentParameter(78, "Width", "200");
                // Grid templates receive the row as object, so each one casts it back to
                // ClientLicenseDto.
                columns.AddAttribute(79, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var license = (context as ClientLicenseDto)!;
                    cell.OpenElement(80, "div");
                    cell.AddAttribute(81, "class", "d-flex align-items-center gap-2");
                    cell.OpenElement(82, "code");
                    cell.AddAttribute(83, "class", "small");
                    cell.AddContent(84, license.LicenseKey);
                    cell.CloseElement();
                    cell.OpenComponent<SfButton>(86);
                    cell.AddComponentParameter(87, "IconCss", "e-icons e-copy");
                    cell.AddComponentParameter(88, "CssClass", "e-small e-round");
                    // The lambda captures this row's license, so each copy button copies its own
                    // key.
                    cell.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(license.LicenseKey)));
                    cell.CloseComponent();
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(91);
                columns.AddComponentParameter(92, "Field", "UserEmail");
                columns.AddComponentParameter(93, "HeaderText", "User Email");
                columns.AddComponentParameter(94, "Width", "200");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(96);
                columns.AddComponentParameter(97, "Field", "ExpiresAt");
                columns.AddComponentParameter(98, "HeaderText", localizer["ExpiresAt"].Value);
                columns.AddComponentParameter(99, "Width", "120");
                // Shows the expiry as year-month-day when set, otherwise a green badge with the
                // localized perpetual label.
                columns.AddAttribute(100, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var license = (context as ClientLicenseDto)!;
                    if (license.ExpiresAt.HasValue)
                    {
                        cell.OpenElement(101, "span");
                        cell.AddContent(102, license.ExpiresAt.Value.ToString("yyyy-MM-dd"));
                        cell.CloseElement();
                        return;
                    }

                    cell.OpenElement(103, "span");
                    cell.AddAttribute(104, "class", "badge bg-success");
                    cell.AddContent(105, localizer["Perpetual"].Value);
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(107);
                columns.AddComponentParameter(108, "Field", "MachineId");
                columns.AddComponentParameter(109, "HeaderText", localizer["MachineId"].Value);
                columns.AddComponentParameter(110, "Width", "180");
                // Shows at most the first 16 characters of the machine id followed by an ellipsis;
                // a 40-character id shows 16 plus "...", and a 10-character id shows all 10 plus
                // "...". Null or empty ids get a warning chip reading No PC Assigned.
                columns.AddAttribute(111, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var license = (context as ClientLicenseDto)!;
                    if (!string.IsNullOrEmpty(license.MachineId))
                    {
                        cell.OpenElement(112, "code");
                        cell.AddAttribute(113, "class", "small");
                        cell.AddContent(114, license.MachineId.Substring(0, Math.Min(16, license.MachineId.Length)));
                        cell.AddContent(115, "...");
                        cell.CloseElement();
                        return;
                    }

                    cell.OpenComponent<SfChip>(116);
                    cell.AddAttribute(117, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.OpenComponent<ChipItems>(118);
                        chip.AddAttribute(119, "ChildContent", (RenderFragment)(items =>
                        {
                            items.OpenComponent<ChipItem>(120);
                            items.AddComponentParameter(121, "Text", "No PC Assigned");
                            items.AddComponentParameter(122, "CssClass", "e-warning");
                            items.CloseComponent();
                        }));
                        chip.CloseComponent();
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(124);
                columns.AddComponentParameter(125, "Field", "IsActive");
                columns.AddComponentParameter(126, "HeaderText", localizer["Status"].Value);
                columns.AddComponentParameter(127, "Width", "100");
                // Chooses between a green Enabled chip and a red Disabled chip based on IsActive.
                columns.AddAttribute(128, "Template", (RenderFragment<object>)(context => cell =>
                {
                    if ((context as ClientLicenseDto)!.IsActive)
                    {
                        cell.OpenComponent<SfChip>(129);
                        cell.AddAttribute(130, "ChildContent", (RenderFragment)(chip =>
                        {
                            chip.OpenComponent<ChipItems>(131);
                            chip.AddAttribute(132, "ChildContent", (RenderFragment)(items =>
                            {
                                items.OpenComponent<ChipItem>(133);
                                items.AddComponentParameter(134, "Text", "Enabled");
                                items.AddComponentParameter(135, "CssClass", "e-success");
                                items.CloseComponent();
                            }));
                            chip.CloseComponent();
                        }));
                        cell.CloseComponent();
                        return;
                    }

                    cell.OpenComponent<SfChip>(136);
                    cell.AddAttribute(137, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.OpenComponent<ChipItems>(138);
                        chip.AddAttribute(139, "ChildContent", (RenderFragment)(items =>
                        {
                            items.OpenComponent<ChipItem>(140);
                            items.AddComponentParameter(141, "Text", "Disabled");
                            items.AddComponentParameter(142, "CssClass", "e-danger");
                            items.CloseComponent();
                        }));
                        chip.CloseComponent();
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(144);
                columns.AddComponentParameter(145, "Field", "LastSeenAt");
                columns.AddComponentParameter(146, "HeaderText", localizer["LastSeen"].Value);
                columns.AddComponentParameter(147, "Width", "120");
                // Relative last-seen time computed at render time, so the label only changes when
                // the page re-renders.
                columns.AddAttribute(148, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var license = (context as ClientLicenseDto)!;
                    if (license.LastSeenAt.HasValue)
                    {
                        var timeSince = DateTime.UtcNow - license.LastSeenAt.Value;
                        cell.OpenElement(149, "span");
                        cell.AddContent(150, GetTimeAgo(timeSince));
                        cell.CloseElement();
                        return;
                    }

                    cell.AddMarkupContent(151, "<span>-</span>");
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(153);
                columns.AddComponentParameter(154, "HeaderText", localizer["Actions"].Value);
                columns.AddComponentParameter(155, "Width", "200");
                // Every row gets Edit and Delete; Reset appears only when IsActivated is true, and
                // exactly one of Disable or Enable appears depending on IsActive. The two flags
                // are independent, so a disabled license can still show Reset.
                columns.AddAttribute(156, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var license = (context as ClientLicenseDto)!;
                    cell.OpenElement(157, "div");
                    cell.AddAttribute(158, "class", "d-flex gap-1 flex-wrap");

                    cell.OpenComponent<SfButton>(159);
                    cell.AddComponentParameter(160, "IconCss", "e-icons e-edit");
                    cell.AddComponentParameter(161, "CssClass", "e-small e-info");
                    cell.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditLicense(license)));
                    cell.AddComponentParameter(163, "title", localizer["Edit"].Value);
                    cell.AddAttribute(164, "ChildContent", (RenderFragment)(text => text.AddContent(165, "Edit")));
                    cell.CloseComponent();

                    if (license.IsActivated)
                    {
                        cell.OpenComponent<SfButton>(166);
                        cell.AddComponentParameter(167, "IconCss", "e-icons e-refresh");
                        cell.AddComponentParameter(168, "CssClass", "e-small");
                        cell.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetMachineId(license)));
                        cell.AddComponentParameter(170, "title", localizer["ResetMachineId"].Value);
                        cell.AddAttribute(171, "ChildContent", (RenderFragment)(text => text.AddContent(172, "Reset")));
                        cell.CloseComponent();
                    }

                    if (license.IsActive)
                    {
                        cell.OpenComponent<SfButton>(173);
                        cell.AddComponentParameter(174, "IconCss", "e-icons e-close");
                        cell.AddComponentParameter(175, "CssClass", "e-small e-warning");
                        cell.AddComponentParameter(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDeactivateLicenseDialog(license)));
                        cell.AddComponentParameter(177, "title", "Disable License");
                        cell.AddAttribute(178, "ChildContent", (RenderFragment)(text => text.AddContent(179, "Disable")));
                        cell.CloseComponent();
                    }
                    else
                    {
                        cell.OpenComponent<SfButton>(180);
                        cell.AddComponentParameter(181, "IconCss", "e-icons e-check");
                        cell.AddComponentParameter(182, "CssClass", "e-small e-success");
                        cell.AddComponentParameter(183, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReactivateLicense(license)));
                        cell.AddComponentParameter(184, "title", "Enable License");
                        cell.AddAttribute(185, "ChildContent", (RenderFragment)(text => text.AddContent(186, "Enable")));
                        cell.CloseComponent();
                    }

                    cell.OpenComponent<SfButton>(187);
                    cell.AddComponentParameter(188, "IconCss", "e-icons e-delete");
                    cell.AddComponentParameter(189, "CssClass", "e-small e-danger");
                    cell.AddComponentParameter(190, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteLicense(license)));
                    cell.AddComponentParameter(191, "title", localizer["DeleteLicense"].Value);
                    cell.AddAttribute(192, "ChildContent", (RenderFragment)(text => text.AddContent(193, "Delete")));
                    cell.CloseComponent();

                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The mobile list repeats the grid's data and actions as one card per license; no key is
        // set, so cards are matched to licenses by position when the list changes.
        builder.OpenElement(194, "div");
        builder.AddAttribute(195, "class", "license-mobile-list");
        // Each iteration uses the same sequence numbers, which is the usual pattern for loops in a
        // render tree builder.
        foreach (var license in _licenses)
        {
            builder.OpenElement(196, "article");
            builder.AddAttribute(197, "class", "license-mobile-card");

            builder.OpenElement(198, "div");
            builder.AddAttribute(199, "class", "license-mobile-card-top");
            builder.OpenElement(200, "div");
            builder.OpenElement(201, "h3");
            builder.AddContent(202, license.ClientName);
            builder.CloseElement();
            builder.OpenElement(204, "p");
            builder.AddContent(205, license.UserEmail);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(207, "span");
            // The badge class follows IsActive so the stylesheet can colour it green or red
            // alongside the text from GetStatusLabel.
            builder.AddAttribute(208, "class", "license-status-badge " + (license.IsActive ? "license-status-active" : "license-status-inactive"));
            builder.AddContent(209, GetStatusLabel(license));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(211, "div");
            builder.AddAttribute(212, "class", "license-mobile-meta");

            builder.OpenElement(213, "div");
            builder.AddAttribute(214, "class", "license-mobile-meta-row");
            builder.OpenElement(215, "span");
            builder.AddAttribute(216, "class", "license-mobile-label");
            builder.AddContent(217, localizer["LicenseKey"].Value);
            builder.CloseElement();
            builder.OpenElement(219, "div");
            builder.AddAttribute(220, "class", "license-mobile-key");
            builder.OpenElement(221, "code");
            builder.AddContent(222, license.LicenseKey);
            builder.CloseElement();
            builder.OpenComponent<SfButton>(224);
            builder.AddComponentParameter(225, "IconCss", "e-icons e-copy");
            builder.AddComponentParameter(226, "CssClass", "e-small e-round");
            builder.AddComponentParameter(227, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(license.LicenseKey)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "license-mobile-meta-row");
            builder.OpenElement(231, "span");
            builder.AddAttribute(232, "class", "license-mobile-label");
            builder.AddContent(233, localizer["ExpiresAt"].Value);
            builder.CloseElement();
            builder.OpenElement(235, "span");
            builder.AddContent(236, GetExpiryLabel(license));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(238, "div");
            builder.AddAttribute(239, "class", "license-mobile-meta-row");
            builder.OpenElement(240, "span");
            builder.AddAttribute(241, "class", "license-mobile-label");
            builder.AddContent(242, localizer["MachineId"].Value);
            builder.CloseElement();
            builder.OpenElement(244, "code");
            builder.AddAttribute(245, "class", "license-mobile-machine");
            builder.AddContent(246, GetMachineDisplay(license));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(248, "div");
            builder.AddAttribute(249, "class", "license-mobile-meta-row");
            builder.OpenElement(250, "span");
            builder.AddAttribute(251, "class", "license-mobile-label");
            builder.AddContent(252, localizer["LastSeen"].Value);
            builder.CloseElement();
            builder.OpenElement(254, "span");
            builder.AddContent(255, GetLastSeenLabel(license));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(257, "div");
            builder.AddAttribute(258, "class", "license-mobile-actions");

            builder.OpenComponent<SfButton>(259);
            builder.AddComponentParameter(260, "IconCss", "e-icons e-edit");
            builder.AddComponentParameter(261, "CssClass", "e-small e-info");
            builder.AddComponentParameter(262, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditLicense(license)));
            builder.AddAttribute(263, "ChildContent", (RenderFragment)(text => text.AddContent(264, "Edit")));
            builder.CloseComponent();

            // Same action rules as the grid: Reset only for activated licenses, and Disable or
            // Enable chosen by IsActive.
            if (license.IsActivated)
            {
                builder.OpenComponent<SfButton>(265);
                builder.AddComponentParameter(266, "IconCss", "e-icons e-refresh");
                builder.AddComponentParameter(267, "CssClass", "e-small");
                builder.AddComponentParameter(268, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetMachineId(license)));
                builder.AddAttribute(269, "ChildContent", (RenderFragment)(text => text.AddContent(270, "Reset")));
                builder.CloseComponent();
            }

            if (license.IsActive)
            {
                builder.OpenComponent<SfButton>(271);
                builder.AddComponentParameter(272, "IconCss", "e-icons e-close");
                builder.AddComponentParameter(273, "CssClass", "e-small e-warning");
                builder.AddComponentParameter(274, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDeactivateLicenseDialog(license)));
                builder.AddAttribute(275, "ChildContent", (RenderFragment)(text => text.AddContent(276, "Disable")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SfButton>(277);
                builder.AddComponentParameter(278, "IconCss", "e-icons e-check");
                builder.AddComponentParameter(279, "CssClass", "e-small e-success");
                builder.AddComponentParameter(280, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReactivateLicense(license)));
                builder.AddAttribute(281, "ChildContent", (RenderFragment)(text => text.AddContent(282, "Enable")));
                builder.CloseComponent();
            }

            builder.OpenComponent<SfButton>(283);
            builder.AddComponentParameter(284, "IconCss", "e-icons e-delete");
            builder.AddComponentParameter(285, "CssClass", "e-small e-danger");
            builder.AddComponentParameter(286, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteLicense(license)));
            builder.AddAttribute(287, "ChildContent", (RenderFragment)(text => text.AddContent(288, "Delete")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The media query at 768 pixels swaps the layouts: below it the grid wrapper is hidden and the
    /// mobile card list shown, and the app bar stacks with a full-width create button.
    /// </summary>
    private const string LicensePageStyles = """
        <style>
            .admin-license-page {
                max-width: 1400px;
                margin: 0 auto;
            }

            .license-appbar-content {
                width: 100%;
                display: flex;
                justify-content: space-between;
                align-items: center;
                gap: 16px;
                padding: 0 8px 0 0;
            }

            .license-appbar-copy {
                display: flex;
                flex-direction: column;
                gap: 4px;
                min-width: 0;
            }

            .license-appbar-subtitle {
                color: var(--text-muted);
                font-size: 0.9rem;
            }

            .license-create-button {
                flex-shrink: 0;
            }

            .license-grid-desktop {
                display: block;
            }

            .license-mobile-list {
                display: none;
            }

            .license-mobile-card {
                border: 1px solid rgba(148, 163, 184, 0.2);
                border-radius: 16px;
                padding: 16px;
                background: rgba(15, 23, 42, 0.02);
            }

            .license-mobile-card + .license-mobile-card {
                margin-top: 14px;
            }

            .license-mobile-card-top {
                display: flex;
                justify-content: space-between;
                align-items: flex-start;
                gap: 12px;
                margin-bottom: 14px;
            }

            .license-mobile-card-top h3 {
                margin: 0;
                font-size: 1rem;
                font-weight: 600;
            }

            .license-mobile-card-top p {
                margin: 4px 0 0;
                color: var(--text-muted);
                word-break: break-word;
            }

            .license-status-badge {
                display: inline-flex;
                align-items: center;
                padding: 0.35rem 0.7rem;
                border-radius: 999px;
                font-size: 0.78rem;
                font-weight: 700;
                white-space: nowrap;
            }

            .license-status-active {
                background: rgba(34, 197, 94, 0.14);
                color: #15803d;
            }

            .license-status-inactive {
                background: rgba(239, 68, 68, 0.14);
                color: #b91c1c;
            }

            .license-mobile-meta {
                display: flex;
                flex-direction: column;
                gap: 12px;
            }

            .license-mobile-meta-row {
                display: flex;
                flex-direction: column;
                gap: 6px;
            }

            .license-mobile-label {
                font-size: 0.78rem;
                font-weight: 700;
                text-transform: uppercase;
                letter-spacing: 0.03em;
                color: var(--text-muted);
            }

            .license-mobile-key {
                display: flex;
                align-items: flex-start;
                gap: 8px;
            }

            .license-mobile-key code,
            .license-mobile-machine {
                word-break: break-all;
            }

            .license-mobile-actions {
                display: flex;
                flex-wrap: wrap;
                gap: 8px;
                margin-top: 16px;
            }

            @media (max-width: 768px) {
                .license-appbar-content {
                    align-items: stretch;
                    flex-direction: column;
                }

                .license-create-button {
                    width: 100%;
                }

                .license-grid-desktop {
                    display: none;
                }

                .license-mobile-list {
                    display: block;
                }
            }
        </style>
        """;

    /// <summary>
    /// Dropdown item for the create dialog; the property names must match the strings given to the
    /// dropdown's field settings, UserId and DisplayText.
    /// </summary>
    private sealed class UserOption
    {
        public string UserId { get; set; } = "";
        public string DisplayText { get; set; } = "";
    }
}
