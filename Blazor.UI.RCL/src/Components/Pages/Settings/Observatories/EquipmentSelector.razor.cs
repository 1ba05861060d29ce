using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories
{
    /// <summary>
    /// Component for selecting and managing equipment assignments for observatories.
    /// </summary>
    public partial class EquipmentSelector : ApplicationComponentBase
    {
        [Inject] private IErrorHandlerService _errorHandler { get; set; } = null!;
        [Inject] private IEquipmentApiService EquipmentService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
        /// <summary>
        /// Gets or sets the collection of currently assigned equipment.
        /// </summary>
        [Parameter]
        public List<EquipmentDto> AssignedEquipment { get; set; } = new();

        /// <summary>
        /// Event callback triggered when the assigned equipment collection changes.
        /// </summary>
        [Parameter]
        public EventCallback<List<EquipmentDto>> AssignedEquipmentChanged { get; set; }

        /// <summary>
        /// Gets or sets the collection of all available equipment for assignment.
        /// </summary>
        private List<EquipmentDto> AvailableEquipment { get; set; } = new();

        /// <summary>
        /// The ID of the currently selected equipment from the dropdown.
        /// </summary>
        private Guid selectedEquipmentId = Guid.Empty;

        /// <summary>
        /// Called when the component is initialized. Loads the available equipment list from the service.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAvailableEquipment();
        }

        /// <summary>
        /// Loads all available equipment from the service and filters out already assigned equipment.
        /// </summary>
        private async Task LoadAvailableEquipment()
        {
            try
            {
                // Matching is by Id, so assigned items are filtered out even when the service
                // returns new instances.
                var allEquipment = await EquipmentService.GetAllEquipmentAsync();

                // Filter out already assigned equipment
                AvailableEquipment = allEquipment
                    .Where(e => !AssignedEquipment.Any(ae => ae.Id == e.Id))
                    .ToList();
            }
            catch (Exception ex)
            {
                // On failure AvailableEquipment keeps its previous contents and the error is
                // reported, not rethrown.
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]}  {localizer["Equipments"]}", string.Empty, ex);
            }
        }

        /// <summary>
        /// Adds the selected equipment to the assigned equipment collection and refreshes the available list.
        /// </summary>
        private async Task AddSelectedEquipment()
        {
            if (selectedEquipmentId != Guid.Empty)
            {
                // Looked up in AvailableEquipment, not the full list, so an already assigned item
                // can never be added twice.
                var equipment = AvailableEquipment.FirstOrDefault(e => e.Id == selectedEquipmentId);
                if (equipment is not null)
                {
                    // This mutates the parent's list instance in place, then hands the same
                    // instance to the callback.
                    AssignedEquipment.Add(equipment);
                    await AssignedEquipmentChanged.InvokeAsync(AssignedEquipment);
                    // Reload after the add, because the filter reads AssignedEquipment, so the new
                    // item drops out of the dropdown.
                    await LoadAvailableEquipment();
                    // Guid.Empty means nothing is selected; resetting it disables the add button
                    // again.
                    selectedEquipmentId = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Removes the specified equipment from the assigned equipment collection and refreshes the available list.
        /// </summary>
        /// <param name="equipment">The equipment to remove from the assigned collection.</param>
        private async Task RemoveEquipment(EquipmentDto equipment)
        {
            // The card passes the instance taken from AssignedEquipment itself, so Remove finds
            // it.
            AssignedEquipment.Remove(equipment);
            await AssignedEquipmentChanged.InvokeAsync(AssignedEquipment);
            await LoadAvailableEquipment();
        }
    }
}
