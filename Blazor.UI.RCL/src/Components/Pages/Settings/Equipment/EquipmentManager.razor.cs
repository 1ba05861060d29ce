/*
 * Runs the equipment settings page: it loads every equipment item into shared session data, opens
 * an edit dialog for new or existing items, saves by create or update, and deletes after a yes/no
 * confirmation. The field currentEquipment carries the selected item from the moment a dialog
 * opens until it is saved or its confirmation closes. After each successful create, update or
 * delete, the whole list is fetched again, so the session list and the add limit match the server.
 * Failures go to the error handler with a localized message.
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
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages.Settings.Equipment
{
    public partial class EquipmentManager : ApplicationComponentBase
    {
        [Inject] private SessionData _sessionData { get; set; }
        [Inject] private UserPreferenceService UserPreferenceService { get; set; }
        [Inject] private IErrorHandlerService _errorHandler { get; set; }
        [Inject] private IEquipmentApiService EquipmentApiService { get; set; }
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Holds the item the open dialog works on; EditEquipment, AddEquipment and DeleteConfirm
        /// overwrite it before showing a dialog.
        /// </summary>
        private EquipmentDto currentEquipment = new EquipmentDto();
        private EditEquipment editDialog;
        private bool ShowEditDialog;
        private bool IsGridView;
        private DialogYesNo dialogYesNo;
        private string yesNoContent;
        /// <summary>
        /// Recomputed on every read from the subscription and the current count; a null list, as
        /// before the first load, counts as zero.
        /// </summary>
        private bool CanAddEquipment => SubscriptionFeatureAccess.CanCreateAdditionalEquipment(_sessionData.CurrentUserSubscription, _sessionData.Equipments?.Count ?? 0);

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The view mode is read before the list loads, passing true as the second argument.
            IsGridView = await UserPreferenceService.GetPreferenceAsync<bool>("IsGridView", true);
            await LoadEquipments();
        }

        private async Task LoadEquipments()
        {
            try
            {
                // Replaces the session list wholesale; StateHasChanged is needed because the data
                // lives outside this component's parameters.
                _sessionData.Equipments = (await EquipmentApiService.GetAllEquipmentAsync()).ToList();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Since assignment happens only after the await succeeds, a failed load leaves the
                // previous session list in place.
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]}  {localizer["Equipments"]}", string.Empty, ex, true);
            }
        }

        private async Task AddEquipment()
        {
            // Re-checks the subscription limit when clicked, so no dialog opens once the count has
            // reached the cap.
            if (!CanAddEquipment)
            {
                return;
            }

            // A fresh DTO sends SaveEquipment down the create path, provided its Id stays
            // Guid.Empty.
            currentEquipment = new EquipmentDto();
            editDialog.Show();
        }

        private string GetEquipmentLimitHint()
        {
            // Unlike the error messages, these hint strings are not passed through the localizer.
            return CanAddEquipment ? "Add equipment" : "Free accounts include 1 equipment setup. Upgrade to add more.";
        }

        private async Task EditEquipment(EquipmentDto equipment)
        {
            try
            {
                // Fetches a fresh copy by Id instead of editing the row object, so the dialog
                // shows the server's current state.
                var result = await EquipmentApiService.GetEquipmentByIdAsync(equipment.Id);
                // If the API returns null, the list is reloaded and no dialog opens.
                if (result == null)
                {
                    await LoadEquipments();
                    return;
                }
                currentEquipment = result;
                ShowEditDialog = true;
                await editDialog.Show();
            }
            catch (Exception ex)
            {
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]}  {localizer["Equipment"]}", string.Empty, ex, true);
            }
        }

        private async Task SaveEquipment(EquipmentDto equipment)
        {
            try
            {
                // An Id of Guid.Empty means the item is not yet stored and is created; any other
                // Id is updated.
                if (equipment.Id == Guid.Empty)
                    await EquipmentApiService.CreateEquipmentAsync(equipment);
                else
                    await EquipmentApiService.UpdateEquipmentAsync(equipment);

                // Reloading after either path refreshes the count that CanAddEquipment reads.
                await LoadEquipments();
            }
            catch (Exception ex)
            {
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Saving"]}  {localizer["Equipment"]}", string.Empty, ex, true);
            }
        }

        private void DeleteConfirm(EquipmentDto equipment)
        {
            // Stored so OnYesNoDialogClose, called later when the dialog closes, knows which Id to
            // delete.
            currentEquipment = equipment;
            yesNoContent = localizer["DeleteConfirmQuestionWithParam", localizer["Equipment"]];
            dialogYesNo.Show();
        }

        private async Task OnYesNoDialogClose(bool result)
        {
            // A false result leaves everything unchanged, including currentEquipment.
            if (result && currentEquipment != null)
            {
                try
                {
                    await EquipmentApiService.DeleteEquipmentAsync(currentEquipment.Id);
                    // The list is reloaded only after the delete succeeds; on failure the old list
                    // stays.
                    await LoadEquipments();
                }
                catch (Exception ex)
                {
                    await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Deleting"]}  {localizer["Equipment"]}", string.Empty, ex, true);
                }
            }
        }
    }
}
