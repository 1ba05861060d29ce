/*
 * Backs a panel that sends remote commands for one client license and manages how the current
 * filter is chosen when filter changes are manual. Read-only properties derive the filter wheel
 * mode from the camera's ManualFilterChanges flag and its change source; this decides which
 * controls are shown and whether remote switching is allowed. OnParametersSet reconciles the
 * pending manual filter choice against the available options on every parameter update, and
 * SaveManualCurrentFilterAsync persists that choice. Both command senders build a command that
 * expires after five minutes, show a toast with the outcome and raise OnCommandSent only on
 * success.
 */
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Settings;
using System.Linq;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Client.Equipment
{
    /// <summary>
    /// Component for controlling remote equipment.
    /// </summary>
    public partial class EquipmentControlSection : ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
        [Inject] private INotificationEventService NotificationService { get; set; } = default!;
        [Inject] private IRemoteCommandApiService CommandService { get; set; } = default!;

        [Parameter, EditorRequired] public Guid ClientLicenseId { get; set; }
        [Parameter] public ClientStatusDto? Client { get; set; }
        [Parameter] public EquipmentDto? Equipment { get; set; }
        [Parameter] public EventCallback OnCommandSent { get; set; }

        private double? _slewRa = null;
        private double? _slewDec = null;
        /// <summary>
        /// Stays null until the rendered dialog is assigned here; while it is null,
        /// OpenFilterMappingDialog does nothing.
        /// </summary>
        private FilterMappingDialog? _filterMappingDialog;
        /// <summary>
        /// The filter picked in the manual selector; OnParametersSet rewrites it to the exact
        /// casing used in the options list.
        /// </summary>
        private string? _manualCurrentFilter;
        /// <summary>
        /// True only while the save call is in flight; the finally block in
        /// SaveManualCurrentFilterAsync resets it even when the call throws.
        /// </summary>
        private bool _savingManualFilter;
        /// <summary>
        /// Direct mode means manual changes are made through AstroManager itself, which turns off
        /// remote wheel switching (see FilterWheelModeHint).
        /// </summary>
        private bool IsDirectManualFilterMode =>
            Equipment?.Camera?.ManualFilterChanges == true &&
            Equipment.Camera.ManualFilterChangeSource == EManualFilterChangeSource.AstroManager;

        private bool IsManualFilterWheelTrackedByNina =>
            Equipment?.Camera?.ManualFilterChanges == true &&
            Equipment.Camera.ManualFilterChangeSource == EManualFilterChangeSource.Nina;

        /// <summary>
        /// Also true when Equipment or Camera is null, because a null flag is "not true".
        /// </summary>
        private bool CanRemoteChangeFilter => Equipment?.Camera?.ManualFilterChanges != true;
        private bool ShouldShowFilterMapping => Equipment?.Camera?.ManualFilterChanges != true || IsManualFilterWheelTrackedByNina;
        /// <summary>
        /// Shown in remote mode, in Nina-tracked manual mode, or in direct manual mode when the
        /// client reports a connected wheel.
        /// </summary>
        private bool ShowFilterWheelCard =>
            Equipment?.Camera?.ManualFilterChanges != true ||
            IsManualFilterWheelTrackedByNina ||
            Client?.IsFilterWheelConnected == true;
        private string? FilterWheelModeHint => IsDirectManualFilterMode
            ? "Filter changes are managed above in AstroManager. Remote wheel switching is disabled in this mode."
            : null;
        private string? FilterWheelModeTag => IsManualFilterWheelTrackedByNina ? "Manual" : null;

        /// <summary>
        /// Case-insensitive, so picking "ha" while the client reports "Ha" does not enable saving.
        /// </summary>
        private bool CanSaveManualCurrentFilter =>
            !string.IsNullOrWhiteSpace(_manualCurrentFilter) &&
            !string.Equals(_manualCurrentFilter, Client?.CurrentFilter, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Resolves the selection in priority order: no options clears it; a still-valid pick is
        /// kept; otherwise the client's reported filter is used; otherwise the first option.
        /// Example: with options ["L","Ha"], a pick of "ha" becomes "Ha"; a pick of "OIII" with
        /// client filter "l" becomes "L".
        /// </summary>
        protected override void OnParametersSet()
        {
            var filterOptions = GetManualFilterOptions();
            if (!filterOptions.Any())
            {
                _manualCurrentFilter = null;
                return;
            }

            if (!string.IsNullOrWhiteSpace(_manualCurrentFilter) &&
                filterOptions.Contains(_manualCurrentFilter, StringComparer.OrdinalIgnoreCase))
            {
                _manualCurrentFilter = filterOptions.First(name =>
                    string.Equals(name, _manualCurrentFilter, StringComparison.OrdinalIgnoreCase));
                return;
            }

            if (!string.IsNullOrWhiteSpace(Client?.CurrentFilter) &&
                filterOptions.Contains(Client.CurrentFilter, StringComparer.OrdinalIgnoreCase))
            {
                _manualCurrentFilter = filterOptions.First(name =>
                    string.Equals(name, Client.CurrentFilter, StringComparison.OrdinalIgnoreCase));
                return;
            }

            // Reached only when neither earlier branch matched, so this falls back to the first
            // option.
            if (string.IsNullOrWhiteSpace(_manualCurrentFilter) ||
                !filterOptions.Contains(_manualCurrentFilter, StringComparer.OrdinalIgnoreCase))
            {
                _manualCurrentFilter = filterOptions[0];
            }
        }

        private async Task OpenFilterMappingDialog()
        {
            // Both an equipment id and a dialog instance are needed; otherwise the call is
            // silently skipped.
            if (Client?.EquipmentId.HasValue == true && _filterMappingDialog != null)
            {
                var selectedFilters = Client.FilterWheelFilters ?? new List<string>();
                await _filterMappingDialog.ShowAsync(
                    Client.EquipmentId.Value,
                    selectedFilters,
                    new List<string>(),
                    Client.SelectedFilter,
                    Client.CurrentFilter);
            }
        }

        /// <summary>
        /// The saved equipment id is ignored; the panel only re-renders.
        /// </summary>
        private Task OnFilterMappingsSavedAsync(Guid _)
        {
            StateHasChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Prefers the equipment's assigned filters, taking each definition name or else the stored
        /// filter name, and falls back to the client's wheel filters. Blank names are dropped and
        /// duplicates are removed case-insensitively, with the first spelling kept.
        /// </summary>
        private List<string> GetManualFilterOptions()
        {
            var assigned = Equipment?.AssignedFilters?
                .Select(a => a.FilterDefinition?.Name ?? a.FilterName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // assigned is null when Equipment or AssignedFilters is null, so the fallback covers
            // that case too.
            if (assigned?.Count > 0)
            {
                return assigned!;
            }

            return (Client?.FilterWheelFilters ?? new List<string>())
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private Task HandleManualCurrentFilterChanged(ChangeEventArgs args)
        {
            // A null event value clears the selection, which disables saving.
            _manualCurrentFilter = args.Value?.ToString();
            return Task.CompletedTask;
        }

        private async Task SaveManualCurrentFilterAsync()
        {
            // Re-checks the preconditions because the handler can run even when the save button
            // state is stale.
            if (!CanSaveManualCurrentFilter || Equipment == null || string.IsNullOrWhiteSpace(_manualCurrentFilter))
            {
                return;
            }

            try
            {
                _savingManualFilter = true;
                var updated = await CommandService.SetManualCurrentFilterAsync(new SetManualCurrentFilterDto
                {
                    ClientLicenseId = ClientLicenseId,
                    EquipmentId = Equipment.Id,
                    CurrentFilter = _manualCurrentFilter
                });

                if (updated)
                {
                    if (Client != null)
                    {
                        // Updates the client snapshot locally so CanSaveManualCurrentFilter turns
                        // false right away, without waiting for a refresh.
                        Client.CurrentFilter = _manualCurrentFilter;
                    }

                    NotificationService.ShowToast(EToastType.Success, $"Current filter set to '{_manualCurrentFilter}'", "Filter Updated", 5000);
                    if (OnCommandSent.HasDelegate)
                    {
                        await OnCommandSent.InvokeAsync();
                    }
                }
                else
                {
                    NotificationService.ShowToast(EToastType.Error, "Unable to persist the current filter", "Filter Update Failed", 5000);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the service becomes an error toast; OnCommandSent is not
                // raised.
                NotificationService.ShowToast(EToastType.Error, $"Error: {ex.Message}", "Filter Update Failed", 5000);
            }
            finally
            {
                _savingManualFilter = false;
            }
        }

        /// <summary>
        /// Sends a command with no parameters; a null result from the service counts as failure,
        /// and exceptions are reported as toasts rather than rethrown.
        /// </summary>
        private async Task SendCommand(RemoteCommandType commandType)
        {
            try
            {
                var dto = new CreateRemoteCommandDto
                {
                    ClientLicenseId = ClientLicenseId,
                    CommandType = commandType,
                    ExpiresInMinutes = 5
                };

                var result = await CommandService.SendCommandAsync(dto);
                if (result != null)
                {
                    NotificationService.ShowToast(EToastType.Success, $"'{FormatCommandType(commandType)}' command sent", "Command Sent", 5000);
                    if (OnCommandSent.HasDelegate)
                    {
                        await OnCommandSent.InvokeAsync();
                    }
                }
                else
                {
                    NotificationService.ShowToast(EToastType.Error, $"Failed to send '{FormatCommandType(commandType)}' command", "Error", 5000);
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(EToastType.Error, $"Error: {ex.Message}", "Error", 5000);
            }
        }

        /// <summary>
        /// Same flow as SendCommand, but the parameters object is serialized to a JSON string and
        /// stored in Parameters.
        /// </summary>
        private async Task SendCommandWithParams(RemoteCommandType commandType, object parameters)
        {
            try
            {
                var dto = new CreateRemoteCommandDto
                {
                    ClientLicenseId = ClientLicenseId,
                    CommandType = commandType,
                    Parameters = JsonSerializer.Serialize(parameters),
                    ExpiresInMinutes = 5
                };

                var result = await CommandService.SendCommandAsync(dto);
                if (result != null)
                {
                    NotificationService.ShowToast(EToastType.Success, $"'{FormatCommandType(commandType)}' command sent", "Command Sent", 5000);
                    if (OnCommandSent.HasDelegate)
                    {
                        await OnCommandSent.InvokeAsync();
                    }
                }
                else
                {
                    NotificationService.ShowToast(EToastType.Error, $"Failed to send '{FormatCommandType(commandType)}' command", "Error", 5000);
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(EToastType.Error, $"Error: {ex.Message}", "Error", 5000);
            }
        }

        private string FormatCommandType(RemoteCommandType type)
        {
            // Builds a display label from the enum name: it strips "Equipment" and puts a space
            // before "All", so a name such as "EquipmentConnectAll" would read "Connect All".
            return type.ToString().Replace("Equipment", "").Replace("All", " All");
        }
    }
}
