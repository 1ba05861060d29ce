/*
 * Renders the observatory settings page as a hand-built render tree. It has a toolbar with a
 * grid/list toggle and an add button, the user's observatories in either a grid or a list
 * component, an edit dialog and a delete confirmation dialog. On initialization it reads the view
 * preference, fills the session's time-zone list and loads the observatories into the shared
 * session data, which both views read. Add and edit set currentObservatory before opening the edit
 * dialog, whose save callback creates or updates the record and reloads the list. Delete stores
 * its target in currentObservatory, and the confirmation's close callback deletes it.
 */
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Helper.Interfaces;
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
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories
{
    /// <summary>
    /// Only authorized users can reach the page at the route below.
    /// </summary>
    [Authorize]
    [Route("/settings/observatories")]
    public class ObservatoryManager : ApplicationComponentBase
    {
        [Inject] private ILogger<ObservatoryManager> Logger { get; set; }

        [Inject] 
        private UserPreferenceService _userPreferenceService { get; set; }
        
        [Inject] 
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private Blazor.Model.SessionData.SessionData _sessionData { get; set; } = null!;

        [Inject]
        IErrorHandlerService _errorHandler { get; set; } = null!;

        [Inject]
        private ITimeZoneService TimeZoneService { get; set; }

        [Inject]
        private Blazor.Services.Api.Settings.Interfaces.IObservatoryApiService ObservatoryService { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        /// <summary>
        /// Chooses which collection component the render tree emits. It is set from the stored
        /// preference at initialization and from the toggle's callback.
        /// </summary>
        private bool IsGridView;

        /// <summary>
        /// The single working record shared by both dialogs. It is passed to the edit dialog as its
        /// parameter and is also read as the delete target when the confirmation closes.
        /// </summary>
        private Shared.Model.DTO.Settings.ObservatoryDto currentObservatory = new Shared.Model.DTO.Settings.ObservatoryDto();
        /// <summary>
        /// Filled by the reference capture during rendering. Show is only called from event
        /// handlers, which run after a render has assigned it.
        /// </summary>
        private EditObservatory editDialog;
        private DialogYesNo dialogYesNo;
        private string yesNoContent;
        /// <summary>
        /// Recomputed on every read from the current subscription and observatory count, with a
        /// null list counted as zero. It drives both the button's disabled state and its tooltip,
        /// so they stay in step.
        /// </summary>
        private bool CanAddObservatory => SubscriptionFeatureAccess.CanCreateAdditionalObservatory(
            _sessionData.CurrentUserSubscription,
            _sessionData.Observatories?.Count ?? 0);

        /// <summary>
        /// Sequence numbers must stay fixed for each source position so the renderer can diff
        /// renders; gaps between them are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-shell am-settings-surface");

            // Toolbar
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "am-card am-card--soft am-settings-toolbar");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "am-settings-toolbar__heading");
            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "am-settings-toolbar__title");
            builder.AddContent(8, localizer["Observatories"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(10, "<p class=\"am-settings-toolbar__subtitle\">Manage your observing sites, coordinates, sky quality, timezones, and equipment assignments.</p>");
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "am-settings-toolbar__actions");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "am-settings-toolbar__toggle");
            builder.AddMarkupContent(16, "<span class=\"am-settings-toolbar__toggle-label\">View</span>");
            builder.OpenComponent<GridListSwitch>(17);
            builder.AddComponentParameter(18, "Checked", IsGridView);
            // The callback only assigns the field. Because the EventCallback targets this
            // component, the component re-renders after it runs, and that re-render switches
            // between grid and list.
            builder.AddComponentParameter(19, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { IsGridView = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SfButton>(21);
            builder.AddComponentParameter(22, "IconCss", "e-icons e-plus");
            builder.AddComponentParameter(23, "CssClass", "am-action-btn am-action-btn--primary");
            builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddObservatory));
            builder.AddComponentParameter(25, "Disabled", !CanAddObservatory);
            // Uses the same CanAddObservatory check as Disabled, so the hint text matches whether
            // the button can be pressed.
            builder.AddComponentParameter(26, "Title", GetObservatoryLimitHint());
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(content => content.AddContent(28, "Add Observatory")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // The notice appears only when the subscription has no paid access.
            if (!SubscriptionFeatureAccess.HasPaidAccess(_sessionData.CurrentUserSubscription))
            {
                builder.AddMarkupContent(29, "<div class=\"rounded-2xl border border-sky-200 bg-sky-50/80 px-4 py-3 text-sm text-sky-900 dark:border-sky-900/40 dark:bg-sky-950/30 dark:text-sky-100\">\n            Free accounts include 1 observatory. Existing observatories stay visible if your paid plan ends.\n        </div>");
            }

            // Observatory collection
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "id", "x-observatory-list");
            builder.AddAttribute(32, "class", "am-settings-collection");
            // The grid and list branches use different sequence numbers. The renderer therefore
            // treats a toggle as a swap of component types and discards the other view's state.
            if (IsGridView)
            {
                builder.OpenComponent<ObservatoryGrid>(33);
                builder.AddComponentParameter(34, "Observatories", _sessionData.Observatories);
                builder.AddComponentParameter(35, "OnEdit", EventCallback.Factory.Create<Shared.Model.DTO.Settings.ObservatoryDto>(this, this.EditObservatory));
                builder.AddComponentParameter(36, "OnDelete", EventCallback.Factory.Create<Shared.Model.DTO.Settings.ObservatoryDto>(this, DeleteConfirm));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ObservatoryList>(37);
                builder.AddComponentParameter(38, "Observatories", _sessionData.Observatories);
                builder.AddComponentParameter(39, "OnEdit", EventCallback.Factory.Create<Shared.Model.DTO.Settings.ObservatoryDto>(this, this.EditObservatory));
                builder.AddComponentParameter(40, "OnDelete", EventCallback.Factory.Create<Shared.Model.DTO.Settings.ObservatoryDto>(this, DeleteConfirm));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Edit dialog
            builder.OpenComponent<EditObservatory>(42);
            // Reassigning currentObservatory changes nothing until the next render, which passes
            // the new instance to the dialog.
            builder.AddComponentParameter(43, "Observatory", currentObservatory);
            builder.AddComponentParameter(44, "OnSave", EventCallback.Factory.Create<Shared.Model.DTO.Settings.ObservatoryDto>(this, SaveObservatory));
            builder.AddComponentReferenceCapture(45, value => editDialog = (EditObservatory)value);
            builder.CloseComponent();

            // Delete confirmation
            builder.OpenComponent<DialogYesNo>(47);
            // The selector matches the id given to the collection container above.
            builder.AddComponentParameter(48, "Target", "#x-observatory-list");
            builder.AddComponentParameter(49, "Content", yesNoContent);
            builder.AddComponentParameter(50, "OnClose", EventCallback.Factory.Create<bool>(this, OnYesNoDialogClose));
            builder.AddComponentReferenceCapture(51, value => dialogYesNo = (DialogYesNo)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // The preference is read before any data loads, so the first render already shows the
            // stored view choice.
            IsGridView = await _userPreferenceService.GetPreferenceAsync("IsGridView", true);
        
            // Load required data
            await LoadTimeZones();
        
            // Only the observatory load is guarded. An exception from the time-zone step
            // propagates out of initialization.
            try
            {
                await LoadObservatories();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to load observatories in ObservatoryManager");
                // The message is built from localized words, and the exception's own message is
                // passed as the detail.
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]} {localizer["Observatories"]}", ex.Message, ex);
            }
        }

        private async Task LoadTimeZones()
        {
            // Runs synchronously and contains no await, so the returned task is already complete.
            _sessionData.AvailableTimeZones = TimeZoneService.GetAllTimeZones();
        }

        private async Task LoadObservatories()
        {   
            IEnumerable<ObservatoryDto> observatories = await ObservatoryService.GetUserObservatoriesAsync();
            // The sequence is materialized into a list before it replaces the session's
            // observatories. The views and the count-based limits then read that list.
            List <ObservatoryDto> list = observatories.ToList();
            _sessionData.UpdateObservatories(list);
        }

        private async Task AddObservatory()
        {
            // Repeats the button's disabled check, so a click that arrives while the limit is
            // reached does nothing.
            if (!CanAddObservatory)
            {
                return;
            }

            // A fresh DTO replaces any record left from an earlier edit or delete. SaveObservatory
            // decides between create and update by checking for an Id equal to Guid.Empty.
            currentObservatory = new Shared.Model.DTO.Settings.ObservatoryDto();
            editDialog.Show();
        }

        private string GetObservatoryLimitHint()
        {
            return CanAddObservatory
                ? "Add observatory"
                : "Free accounts include 1 observatory. Upgrade to add more.";
        }

        private async Task EditObservatory(Shared.Model.DTO.Settings.ObservatoryDto observatory)
        {
            try
            {
                // The record is fetched again by Id, so the dialog edits server data rather than
                // the row object passed in by the grid or list.
                var freshData = await ObservatoryService.GetObservatoryByIdAsync(observatory.Id);
                // When the service returns null, currentObservatory keeps its previous value and
                // the dialog opens on that record.
                currentObservatory = freshData ?? currentObservatory;
                editDialog.Show();
            }
            catch (Exception ex)
            {
                await _errorHandler.HandleErrorAsync(
                    $"{localizer["Error"]} {localizer["Loading"]}  {localizer["Observatory"]}",
                    string.Empty,
                    ex);
            }
        }

        private async Task SaveObservatory(Shared.Model.DTO.Settings.ObservatoryDto observatory)
        {
            try
            {
                // For example, a record created through AddObservatory that still has Guid.Empty
                // goes to CreateObservatoryAsync. A record loaded by EditObservatory keeps its
                // stored Id and goes to UpdateObservatoryAsync.
                if (observatory.Id == Guid.Empty)
                {
                    await ObservatoryService.CreateObservatoryAsync(observatory);
                }
                else
                {
                    await ObservatoryService.UpdateObservatoryAsync(observatory);
                }
                // Reloading replaces the session list, so the views and the add limit reflect the
                // saved record.
                await LoadObservatories(); // Refresh the list
            }
            catch (Exception ex)
            {
                await _errorHandler.HandleErrorAsync(
                    $"{localizer["Error"]} {localizer["Saving"]}  {localizer["Observatory"]}",
                    string.Empty,
                    ex);
            }
        }

        private void DeleteConfirm(Shared.Model.DTO.Settings.ObservatoryDto observatory)
        {
            // With one observatory or none loaded, the confirmation never opens and an error
            // message is shown instead.
            if ((_sessionData.Observatories?.Count ?? 0) <= 1)
            {
                _errorHandler.HandleErrorAsync(
                    $"{localizer["Error"]} {localizer["Deleting"]} {localizer["Observatory"]}",
                    "You must keep at least one observatory.");
                return;
            }

            // The chosen observatory is stored before the dialog opens, because OnYesNoDialogClose
            // receives only the yes/no result.
            currentObservatory = observatory;
            // The confirmation text is set here and reaches the dialog through its Content
            // parameter on the next render.
            yesNoContent = $"{localizer["DeleteConfirmQuestionWithParam", localizer["Observatory"]]}";
            dialogYesNo.Show();
        }

        private async Task OnYesNoDialogClose(bool result)
        {
            // Nothing happens when the user answers no.
            if (result && currentObservatory != null)
            {
                try
                {
                    // The at-least-one rule is checked again against the session list as it stands
                    // when the dialog closes.
                    if ((_sessionData.Observatories?.Count ?? 0) <= 1)
                    {
                        await _errorHandler.HandleErrorAsync(
                            $"{localizer["Error"]} {localizer["Deleting"]} {localizer["Observatory"]}",
                            "You must keep at least one observatory.");
                        return;
                    }

                    await ObservatoryService.DeleteObservatoryAsync(currentObservatory.Id);
                    // Reloads so the deleted observatory disappears from the views and the
                    // count-based limits update.
                    await LoadObservatories(); // Refresh the list
                }
                catch (Exception ex)
                {
                    await _errorHandler.HandleErrorAsync(
                        $"{localizer["Error"]} {localizer["Deleting"]}  {localizer["Observatory"]}",
                        string.Empty,
                        ex);
                }
            }
            
        }

        /// <summary>
        /// Marks the observatory with the given Id as the default, then reloads the session list.
        /// It has no try block, so service errors reach the caller.
        /// </summary>
        private async Task SetDefault(Guid id)
        {
            await ObservatoryService.SetDefaultObservatoryAsync(id);
            await LoadObservatories(); // Refresh the list
        }
    }
}
