/*
 * Loads the scheduler dashboard's data by starting six service calls at once, waiting for all of
 * them, and then storing the results in fields and in the session cache. When no client is
 * selected yet, it picks a default client and loads that client's observatory equipment. If no
 * observatory was saved earlier, it also takes that client's observatory and equipment and starts
 * loading scheduled targets in the background. Moon avoidance data goes into the session. The
 * loading flag and the dashboard-state cache are always updated at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboard : ApplicationComponentBase
{
    private async Task LoadDataAsync()
    {
        // The flag stays set until the finally block clears it, whichever path the method takes.
        _loading = true;
        try
        {
            var observatoriesTask = ObservatoryService.GetUserObservatoriesAsync();
            var equipmentTask = EquipmentService.GetAllEquipmentAsync();
            var clientStatusesTask = RemoteCommandService.GetClientsStatusLiteAsync();
            var filterAssignmentsTask = MoonAvoidanceService.GetUserFilterAssignmentsAsync();
            var moonProfilesTask = MoonAvoidanceService.GetAllProfilesAsync();
            var configurationsTask = SchedulerConfigService.GetConfigurationsAsync();

            // Task.WhenAll rethrows if any fetch fails, and the outer catch handles that, so the
            // .Result reads below never block and the inner catches cover only the steps after
            // this point.
            await Task.WhenAll(observatoriesTask, equipmentTask, clientStatusesTask, filterAssignmentsTask, moonProfilesTask, configurationsTask);

            _schedulerConfigurations = configurationsTask.Result ?? new List<SchedulerConfigurationDto>();
            _observatories = observatoriesTask.Result.ToList();
            _allEquipment = equipmentTask.Result.ToList();

            try
            {
                _clientStatuses = clientStatusesTask.Result ?? new List<ClientStatusDto>();
                SessionData.CachedClientStatuses = _clientStatuses;
                SessionData.ClientStatusCacheTime = DateTime.UtcNow;
                SessionData.CachedSchedulerConfigurations = _schedulerConfigurations;

                // Online clients come first. With [offline A, online B] the choice is B, with
                // [offline A] it is A, and an empty list gives null, which skips the selection.
                var defaultClient = _clientStatuses.FirstOrDefault(c => c.IsOnline) ?? _clientStatuses.FirstOrDefault();
                // A saved observatory in the dashboard state stops the default client's
                // observatory and equipment from replacing it.
                var hasSavedObservatory = SessionData.SchedulerDashboardState?.SelectedObservatoryId.HasValue == true;

                if (defaultClient != null && !_selectedClientId.HasValue)
                {
                    _selectedClientId = defaultClient.ClientLicenseId;
                    await LoadClientObservatoryEquipment(defaultClient.ClientLicenseId, false);

                    if (!hasSavedObservatory)
                    {
                        _selectedObservatoryId = defaultClient.ObservatoryId;
                        _selectedEquipmentId = defaultClient.EquipmentId;

                        if (_selectedObservatoryId.HasValue)
                        {
                            await FilterEquipmentByObservatory();
                            if (_selectedEquipmentId.HasValue)
                            {
                                // This is not awaited, so the method can finish and clear _loading
                                // before the targets arrive, and errors from this task are not
                                // observed here.
                                _ = Task.Run(LoadScheduledTargetsAsync);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load client statuses");
            }

            try
            {
                var filterAssignments = filterAssignmentsTask.Result;
                var moonProfiles = moonProfilesTask.Result.ToList();
                SessionData.UpdateMoonAvoidanceProfiles(filterAssignments, moonProfiles);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load moon avoidance profiles");
            }

            // With exactly one observatory and none chosen yet, it is selected automatically and
            // the state is saved.
            if (_observatories.Count == 1 && !_selectedObservatoryId.HasValue)
            {
                _selectedObservatoryId = _observatories.First().Id;
                await FilterEquipmentByObservatory();
                SaveState();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error loading data: " + ex.Message);
        }
        finally
        {
            _loading = false;
            // The cache is written even after an error, so it holds whatever the fields contained
            // at that moment.
            var state = SessionData.SchedulerDashboardState;
            if (state != null)
            {
                state.DataCacheTime = DateTime.UtcNow;
                state.CachedObservatories = _observatories;
                state.CachedEquipment = _allEquipment;
                state.CachedConfigurations = _schedulerConfigurations;
            }
        }
    }
}
