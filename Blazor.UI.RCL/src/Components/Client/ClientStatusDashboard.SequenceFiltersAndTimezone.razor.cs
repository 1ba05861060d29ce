/*
 * Supports a client status dashboard: it pre-selects a client from a parameter, toggles expand
 * state for autofocus panels, caches weather history and per-observatory astronomical data, and
 * keeps per-client sequence state in step with status updates. It also guards sequence start and
 * restart commands, derives filter mapping and manual filter choices, and converts twilight times
 * for display. Most state lives in dictionaries and sets keyed by client license id, equipment id
 * or observatory id. Loading sets stop duplicate fetches, and finished loads trigger a re-render
 * through InvokeAsync(StateHasChanged). The filter helpers read only _equipmentCache, so they
 * return their fallback results until LoadEquipmentForClientsAsync has filled it from session
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.UI.RCL.Components.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Core.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Blazor.UI.RCL.Helpers;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
using Shared.Services.Helper;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Client
{
    public partial class ClientStatusDashboard : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Set by the parent to pre-select a client; it is acted on only when it differs from the
        /// value seen on the previous parameter pass.
        /// </summary>
        [Parameter] public Guid? InitialClientId { get; set; }
        
        /// <summary>
        /// Runs on every parameter set, so it compares against _previousInitialClientId to react
        /// only to real changes. Example: the parent re-renders with the same id and nothing
        /// happens; the parent passes a new id and both selection ids are set, with history and
        /// scheduler config reloaded only if _selectedClientId was different.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Handle InitialClientId changes - pre-select the specified client
            if (InitialClientId != _previousInitialClientId)
            {
                // Recorded before the _clients check, so an id that arrives while _clients is
                // still null is consumed without selecting anything, and a later pass with the
                // same id does not retry.
                _previousInitialClientId = InitialClientId;
                // A null InitialClientId only updates the remembered value; it does not clear the
                // current selection.
                if (InitialClientId.HasValue && _clients != null)
                {
                    // Only reload command history if the client is changing
                    var clientChanging = _selectedClientId != InitialClientId.Value;
                    
                    // Set the client selection
                    _selectedDropdownClientId = InitialClientId.Value;
                    // Both ids are kept in step, because _selectedClient reads the dropdown id
                    // while the history load uses the license id.
                    _selectedClientId = InitialClientId.Value;
                    
                    // Only refresh command history if client actually changed
                    if (clientChanging)
                    {
                        // Replaces the whole _commandHistory list, which GetLastOperationResult
                        // reads, with the result for the newly selected client.
                        _commandHistory = await CommandService.GetCommandHistoryLiteAsync(InitialClientId.Value, 50);
                        // The scheduler config is awaited after the history, so the single
                        // StateHasChanged call renders both together.
                        await LoadSchedulerConfigForClientAsync(InitialClientId.Value);
                        StateHasChanged();
                    }
                }
            }
        }

        #region AF History & Report Graph

        /// <summary>
        /// Expanded state is stored as set membership, so any client id not in the set is collapsed
        /// by default.
        /// </summary>
        private bool IsAfHistoryExpanded(Guid clientId) => _expandedAfHistoryClients.Contains(clientId);

        /// <summary>
        /// Flips membership of the id, so repeated calls alternate between expanded and collapsed.
        /// </summary>
        private void ToggleAfHistory(Guid clientId)
        {
            if (_expandedAfHistoryClients.Contains(clientId))
                _expandedAfHistoryClients.Remove(clientId);
            else
                _expandedAfHistoryClients.Add(clientId);
        }

        /// <summary>
        /// Same pattern keyed by report id string, so graphs for different reports expand
        /// independently.
        /// </summary>
        private bool IsAfReportGraphExpanded(string reportId) => _expandedAfReportGraphs.Contains(reportId);

        private void ToggleAfReportGraph(string reportId)
        {
            if (_expandedAfReportGraphs.Contains(reportId))
                _expandedAfReportGraphs.Remove(reportId);
            else
                _expandedAfReportGraphs.Add(reportId);
        }

        #endregion

        #region Weather History

        /// <summary>Gets cached weather history for a client</summary>
        private List<WeatherDataPointDto>? GetWeatherHistory(Guid clientId)
        {
            // Returns null when nothing is cached, including after a load that returned no points,
            // because empty results are never stored.
            _weatherHistoryCache.TryGetValue(clientId, out var history);
            return history;
        }

        /// <summary>Loads weather history from the server and caches it</summary>
        private async Task LoadWeatherHistoryAsync(Guid clientId, bool forceRefresh = false)
        {
            // In-flight guard: a second call for the same client while a fetch is pending returns
            // at once, even with forceRefresh.
            if (_loadingWeatherHistory.Contains(clientId))
                return;
            // Without forceRefresh an existing cache entry is reused and no request is made.
            if (!forceRefresh && _weatherHistoryCache.ContainsKey(clientId))
                return;

            // Added before the await so overlapping calls see the load as pending; the finally
            // block removes it on every path.
            _loadingWeatherHistory.Add(clientId);
            try
            {
                await Console.Out.WriteLineAsync($"[WeatherHistory] Fetching weather history for client {clientId} (force={forceRefresh})");
                
                // WeatherRefreshInterval is passed straight through as the request argument.
                var history = await CommandService.GetWeatherHistoryAsync(clientId, WeatherRefreshInterval);
                
                await Console.Out.WriteLineAsync($"[WeatherHistory] Received {history?.Count ?? 0} data points for client {clientId}");
                
                // Null or empty results keep any older cached history, so a forced refresh that
                // returns nothing leaves the previous data in place.
                if (history != null && history.Count > 0)
                {
                    _weatherHistoryCache[clientId] = history;
                    // InvokeAsync runs the re-render on the renderer's context, since this can
                    // complete well after the render that started the load.
                    await InvokeAsync(StateHasChanged);
                }
                else
                {
                    await Console.Out.WriteLineAsync($"[WeatherHistory] No data points returned for client {clientId}");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the cache is left as it was and the user gets no toast.
                await Console.Out.WriteLineAsync($"[WeatherHistory] Error fetching weather history: {ex.Message}");
            }
            finally
            {
                _loadingWeatherHistory.Remove(clientId);
            }
        }

        #endregion

        #region Sequence Derivation

        /// <summary>Gets the selected client from dropdown selection</summary>
        private ClientStatusDto? _selectedClient => 
            _clients?.FirstOrDefault(c => c.ClientLicenseId == _selectedDropdownClientId);

        #endregion

        #region Sequence Status Synchronization

        /// <summary>Gets or creates cached state for a client</summary>
        private ClientInputState GetClientState(Guid clientId)
        {
            // Creates state lazily so callers never get null; the new instance is stored, so later
            // calls return the same object and changes persist across renders.
            if (!_clientStates.TryGetValue(clientId, out var state))
            {
                state = new ClientInputState();
                _clientStates[clientId] = state;
            }
            return state;
        }

        /// <summary>Syncs sequence snapshots from status update.</summary>
        private void SyncSequenceSnapshotsFromStatus(ClientStatusDto client)
        {
            // Creates state for a client seen for the first time in a status update.
            var state = GetClientState(client.ClientLicenseId);
            
            // Blank folder values are ignored, so an update without folder info does not erase the
            // last known folder.
            if (!string.IsNullOrWhiteSpace(client.SequenceFilesFolder))
            {
                state.SequenceFolder = client.SequenceFilesFolder;
            }
            
            // A null list keeps the cached files, while an empty list replaces them with an empty
            // list.
            if (client.AvailableSequenceFiles != null)
            {
                // Copies each DTO into SequenceFileInfo and sorts newest first by LastModified.
                // Example: files modified at 10:00 and 12:00 end up ordered 12:00, then 10:00.
                state.SequenceFiles = client.AvailableSequenceFiles
                    .Select(file => new SequenceFileInfo
                    {
                        FullPath = file.FullPath,
                        FileName = file.FileName,
                        RelativePath = file.RelativePath,
                        LastModified = file.LastModified
                    })
                    .OrderByDescending(x => x.LastModified)
                    .ToList();
            }

            // Only a non-null tree overwrites the cached one; GetEffectiveSequenceTree prefers
            // this cached tree over the tree on the live DTO.
            if (client.SequenceTree != null)
            {
                state.SequenceTree = client.SequenceTree;
            }
        }

        /// <summary>Loads sequence files on demand when none are cached</summary>
        private void EnsureSequenceFilesLoaded(Guid clientLicenseId)
        {
            var state = GetClientState(clientLicenseId);
            // Refreshes only when the list is null or empty and no load is flagged, so repeated
            // renders do not queue duplicate refreshes.
            if ((state.SequenceFiles is null || state.SequenceFiles.Count == 0) && !state.IsLoadingSequenceFiles)
            {
                // No result is checked here; the cached state is what later renders read.
                RefreshSequenceFiles(clientLicenseId);
            }
        }

        /// <summary>Starts the configured sequence on the client</summary>
        private async Task StartSequence(ClientStatusDto client)
        {
            // Start is refused with a warning toast when no sequence is loaded, so no command is
            // sent to the client.
            if (!HasLoadedSequence(client))
            {
                NotificationService.ShowToast(EToastType.Warning, "Load a sequence first before starting it.", "No Sequence Loaded", RefreshIntervalMs);
                return;
            }

            // The start action is sent as RemoteCommandType.ToggleSequence.
            await SendCommand(client.ClientLicenseId, RemoteCommandType.ToggleSequence);
        }

        /// <summary>Restarts the configured sequence on the client</summary>
        private async Task RestartSequence(ClientStatusDto client)
        {
            // Same guard as StartSequence, with restart wording.
            if (!HasLoadedSequence(client))
            {
                NotificationService.ShowToast(EToastType.Warning, "Load a sequence first before restarting it.", "No Sequence Loaded", RefreshIntervalMs);
                return;
            }

            await SendCommand(client.ClientLicenseId, RemoteCommandType.RestartSequence);
        }

        /// <summary>
        /// Uses the effective tree, so a tree cached from an earlier status update still counts
        /// when the current DTO carries none.
        /// </summary>
        private bool HasLoadedSequence(ClientStatusDto client) =>
            SequenceControlHelper.HasLoadedSequence(client.SequenceName, GetEffectiveSequenceTree(client));

        /// <summary>
        /// Passes the running state along with name and tree; the helper decides whether a restart
        /// warning applies.
        /// </summary>
        private bool ShouldWarnToRestartForAmScheduler(ClientStatusDto client) =>
            SequenceControlHelper.ShouldWarnToRestartForAmScheduler(
                client.SequenceName,
                GetEffectiveSequenceTree(client),
                client.IsSequenceRunning);

        /// <summary>
        /// The cached per-client tree wins and the DTO's tree is the fallback; both may be null.
        /// </summary>
        private SequenceTreeDto? GetEffectiveSequenceTree(ClientStatusDto client) =>
            GetClientState(client.ClientLicenseId).SequenceTree ?? client.SequenceTree;

        private string GetSequenceRestartWarningMessage(ClientStatusDto client)
        {
            // When the scheduler node cannot be found, or is found as null, the message falls back
            // to fixed "finished" wording.
            if (!SequenceControlHelper.TryGetAstroManagerSchedulerNode(
                    GetEffectiveSequenceTree(client),
                    out var amScheduler) ||
                amScheduler is null)
            {
                return "The AstroManager Scheduler item is already finished in this loaded sequence. Use Restart if you want AM to run again.";
            }

            // Otherwise the node's Status enum name is lowercased with invariant culture and
            // placed into the sentence.
            return $"The AstroManager Scheduler item is already {amScheduler.Status.ToString().ToLowerInvariant()} in this loaded sequence. Use Restart if you want AM to run again.";
        }

        #endregion

        #region Operation History

        private OperationResult? GetLastOperationResult(Guid clientLicenseId)
        {
            // Derived from _commandHistory, so a result appears only for a client whose entries
            // are in that list; it is copied into the component's own OperationResult and a null
            // result stays null.
            var result = DashboardStateService.GetLastOperationResult(_commandHistory, clientLicenseId);
            return result is null ? null : new OperationResult
            {
                Type = result.Type,
                Success = result.Success,
                Message = result.Message,
                Time = result.Time
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so any unlisted or differently cased label falls
        /// back to "OP".
        /// </summary>
        private string GetOperationIcon(string type) => type switch
        {
            "Autofocus" => "AF",
            "Plate Solve" or "Solve+Sync" => "PS",
            "Center" or "Slew+Center" => "CTR",
            _ => "OP"
        };

        /// <summary>Gets the camera FOV in degrees from the client's cached equipment</summary>
        private (double Width, double Height) GetEquipmentFov(ClientStatusDto client)
        {
            // Only equipment already in _equipmentCache is used; an uncached or missing equipment
            // id gives the fixed 1.5 by 1.0 degree default.
            if (client.EquipmentId.HasValue && _equipmentCache.TryGetValue(client.EquipmentId.Value, out var equipment))
            {
                // Example: a result of 90 by 60 arcminutes becomes (1.5, 1.0) degrees.
                var fovResult = equipment.CalculateEquipmentFOV();
                // FOV Calculator returns FOV in arcminutes, convert to degrees
                return (fovResult.Width / 60.0, fovResult.Height / 60.0);
            }
            // Default FOV if no equipment configured
            return (1.5, 1.0);
        }

        /// <summary>
        /// When the client, its equipment id or its cached equipment is missing, the helper is
        /// still called with null equipment, so live, selected and current filters are still
        /// listed.
        /// </summary>
        private List<string> GetKnownNinaFilters(Guid clientLicenseId, IEnumerable<string>? liveNinaFilters, string? selectedFilter = null, string? currentFilter = null)
        {
            var client = _clients?.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId);
            if (client != null && client.EquipmentId.HasValue && _equipmentCache.TryGetValue(client.EquipmentId.Value, out var equipment))
            {
                return FilterMappingStatusHelper.GetKnownNinaFilters(
                    equipment,
                    liveNinaFilters,
                    selectedFilter,
                    currentFilter).ToList();
            }

            return FilterMappingStatusHelper.GetKnownNinaFilters(
                null,
                liveNinaFilters,
                selectedFilter,
                currentFilter).ToList();
        }

        /// <summary>
        /// Unlike GetKnownNinaFilters, missing equipment yields an empty list instead of a helper
        /// call, so such a client never reports missing mappings.
        /// </summary>
        private IReadOnlyList<string> GetMissingFilterMappings(Guid clientLicenseId, IEnumerable<string>? ninaFilters, string? selectedFilter = null, string? currentFilter = null)
        {
            var client = _clients?.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId);
            if (client == null || !client.EquipmentId.HasValue || !_equipmentCache.TryGetValue(client.EquipmentId.Value, out var equipment))
                return Array.Empty<string>();

            return FilterMappingStatusHelper.GetMissingMappings(equipment, ninaFilters, selectedFilter, currentFilter);
        }

        /// <summary>Checks if NINA filters have mappings configured in equipment profile</summary>
        private bool CheckFilterMismatch(Guid clientLicenseId, IEnumerable<string>? ninaFilters, string? selectedFilter = null, string? currentFilter = null)
        {
            // True when at least one filter lacks a mapping, and therefore false whenever
            // equipment is unavailable.
            return GetMissingFilterMappings(clientLicenseId, ninaFilters, selectedFilter, currentFilter).Count > 0;
        }

        /// <summary>Checks if equipment has filter mappings configured</summary>
        private bool HasFilterMappings(Guid clientLicenseId)
        {
            // Returns false before asking the helper whenever the client or its equipment is not
            // cached.
            var client = _clients?.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId);
            if (client == null || !client.EquipmentId.HasValue || !_equipmentCache.TryGetValue(client.EquipmentId.Value, out var equipment))
                return false;

            return FilterMappingStatusHelper.HasAnyMappings(equipment);
        }

        /// <summary>Loads equipment for all clients' EquipmentId</summary>
        private Task LoadEquipmentForClientsAsync()
        {
            // The work is synchronous but returns a Task so callers can await it; a null _clients
            // list does nothing.
            if (_clients == null) return Task.CompletedTask;

            foreach (var client in _clients)
            {
                // Ids already in the cache are skipped, so each id is set at most once here.
                if (client.EquipmentId.HasValue && !_equipmentCache.ContainsKey(client.EquipmentId.Value))
                {
                    // Equipment comes from session data only; an id not found there stays uncached
                    // and every filter helper treats it as absent.
                    var equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == client.EquipmentId.Value);
                    if (equipment != null)
                    {
                        _equipmentCache[client.EquipmentId.Value] = equipment;
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>Gets cached equipment for a client</summary>
        private EquipmentDto? GetEquipmentForClient(ClientStatusDto client)
        {
            if (client.EquipmentId.HasValue && _equipmentCache.TryGetValue(client.EquipmentId.Value, out var equipment))
            {
                return equipment;
            }
            return null;
        }

        /// <summary>
        /// True only for manual filter changes with the DirectUser source; the null-forgiving
        /// second lookup is reached only after &amp;&amp; has shown Camera to be non-null.
        /// </summary>
        private bool IsDirectManualFilterMode(ClientStatusDto client) =>
            GetEquipmentForClient(client)?.Camera?.ManualFilterChanges == true &&
            GetEquipmentForClient(client)!.Camera!.ManualFilterChangeSource == EManualFilterChangeSource.DirectUser;

        /// <summary>
        /// Same shape as IsDirectManualFilterMode, but for the NinaFilterWheel source.
        /// </summary>
        private bool IsManualFilterWheelTrackedByNina(ClientStatusDto client) =>
            GetEquipmentForClient(client)?.Camera?.ManualFilterChanges == true &&
            GetEquipmentForClient(client)!.Camera!.ManualFilterChangeSource == EManualFilterChangeSource.NinaFilterWheel;

        private bool CanRemoteChangeFilter(ClientStatusDto client)
        {
            var equipment = GetEquipmentForClient(client);
            // Remote changes are allowed when manual changes are off or when no equipment or
            // camera is known.
            return equipment?.Camera?.ManualFilterChanges != true;
        }

        private bool ShouldShowFilterMapping(ClientStatusDto client)
        {
            var equipment = GetEquipmentForClient(client);
            // Mapping is shown for non-manual setups and for manual wheels tracked by NINA, and
            // hidden for other manual sources.
            return equipment?.Camera?.ManualFilterChanges != true || IsManualFilterWheelTrackedByNina(client);
        }

        private bool ShowFilterWheelCard(ClientStatusDto client)
        {
            var equipment = GetEquipmentForClient(client);
            // Hides the card when the wheel is not reported connected (false or null), unless
            // filters are manual with a source other than NinaFilterWheel; those setups show it
            // regardless of connection.
            if ((equipment?.Camera?.ManualFilterChanges != true || IsManualFilterWheelTrackedByNina(client)) && client.IsFilterWheelConnected != true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The hint appears only in DirectUser manual mode.
        /// </summary>
        private string? GetFilterWheelModeHint(ClientStatusDto client) =>
            IsDirectManualFilterMode(client)
                ? "Filter changes are managed above in AstroManager. Remote wheel switching is disabled in this mode."
                : null;

        /// <summary>
        /// The tag appears only in NinaFilterWheel-tracked manual mode.
        /// </summary>
        private string? GetFilterWheelModeTag(ClientStatusDto client) =>
            IsManualFilterWheelTrackedByNina(client)
                ? "Manual"
                : null;

        private List<string> GetManualFilterOptions(ClientStatusDto client)
        {
            // Each assigned filter uses its linked definition's name when present, else its own
            // FilterName; blanks are dropped and names that differ only by case collapse to the
            // first.
            var assignedFilters = GetEquipmentForClient(client)?.AssignedFilters?
                .Select(a => a.FilterDefinition?.Name ?? a.FilterName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Equipment assignments take priority, and the wheel's reported filters are used only
            // when no assigned name resolves.
            if (assignedFilters is { Count: > 0 })
            {
                return assignedFilters!;
            }

            // A null wheel list yields no options.
            return (client.FilterWheelFilters ?? new List<string>())
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Resolves the choice in order: the stored user choice, then the client's CurrentFilter,
        /// then the first option, and writes the result back with the option's own casing. Example:
        /// options [L, R] with stored "r" returns "R" and stores "R"; with nothing stored and a
        /// CurrentFilter not in the list, it returns "L".
        /// </summary>
        private string GetManualFilterSelection(ClientStatusDto client)
        {
            var options = GetManualFilterOptions(client);
            // With no options it returns empty and leaves any stored choice untouched.
            if (options.Count == 0)
            {
                return string.Empty;
            }

            if (_manualFilterSelections.TryGetValue(client.ClientLicenseId, out var selected) &&
                !string.IsNullOrWhiteSpace(selected) &&
                options.Contains(selected, StringComparer.OrdinalIgnoreCase))
            {
                var resolvedSelected = options.First(name => string.Equals(name, selected, StringComparison.OrdinalIgnoreCase));
                _manualFilterSelections[client.ClientLicenseId] = resolvedSelected;
                return resolvedSelected;
            }

            if (!string.IsNullOrWhiteSpace(client.CurrentFilter) &&
                options.Contains(client.CurrentFilter, StringComparer.OrdinalIgnoreCase))
            {
                var resolvedCurrent = options.First(name => string.Equals(name, client.CurrentFilter, StringComparison.OrdinalIgnoreCase));
                _manualFilterSelections[client.ClientLicenseId] = resolvedCurrent;
                return resolvedCurrent;
            }

            _manualFilterSelections[client.ClientLicenseId] = options[0];
            return options[0];
        }

        /// <summary>
        /// Saving is possible only when the resolved choice differs from the current filter
        /// ignoring case, so "l" against "L" counts as unchanged.
        /// </summary>
        private bool CanSaveManualCurrentFilter(ClientStatusDto client)
        {
            var selection = GetManualFilterSelection(client);
            return !string.IsNullOrWhiteSpace(selection) &&
                   !string.Equals(selection, client.CurrentFilter, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stores the raw dropdown value; the next GetManualFilterSelection call matches it to an
        /// option's casing or replaces it.
        /// </summary>
        private Task HandleManualCurrentFilterChanged(Guid clientLicenseId, ChangeEventArgs args)
        {
            _manualFilterSelections[clientLicenseId] = args.Value?.ToString() ?? string.Empty;
            return Task.CompletedTask;
        }

        private async Task SaveManualCurrentFilterAsync(ClientStatusDto client)
        {
            // The request needs the equipment Id, so without cached equipment the user gets an
            // error toast and nothing is sent.
            var equipment = GetEquipmentForClient(client);
            if (equipment == null)
            {
                NotificationService.ShowToast(EToastType.Error, "Equipment context is not available for this client", "Filter Update Failed", RefreshIntervalMs);
                return;
            }

            var currentFilter = GetManualFilterSelection(client);
            // Returns silently when there is nothing to save; CanSaveManualCurrentFilter resolves
            // the choice again on its own.
            if (string.IsNullOrWhiteSpace(currentFilter) || !CanSaveManualCurrentFilter(client))
            {
                return;
            }

            try
            {
                // The flag is set and rendered before the await so the UI can show the saving
                // state; finally clears it and re-renders whether the call succeeded, failed or
                // threw.
                _savingManualFilters.Add(client.ClientLicenseId);
                StateHasChanged();

                var saved = await CommandService.SetManualCurrentFilterAsync(new SetManualCurrentFilterDto
                {
                    ClientLicenseId = client.ClientLicenseId,
                    EquipmentId = equipment.Id,
                    CurrentFilter = currentFilter
                });

                if (saved)
                {
                    // On success the local DTO is updated at once, so CanSaveManualCurrentFilter
                    // turns false without waiting for the next status update.
                    client.CurrentFilter = currentFilter;
                    NotificationService.ShowToast(EToastType.Success, $"Current filter set to '{currentFilter}'", "Filter Updated", RefreshIntervalMs);
                }
                else
                {
                    NotificationService.ShowToast(EToastType.Error, "Unable to persist the current filter", "Filter Update Failed", RefreshIntervalMs);
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(EToastType.Error, $"Error: {ex.Message}", "Filter Update Failed", RefreshIntervalMs);
            }
            finally
            {
                _savingManualFilters.Remove(client.ClientLicenseId);
                StateHasChanged();
            }
        }
        #endregion

        #region Observatory Timezone

        /// <summary>Gets the observatory timezone for a client</summary>
        private string? GetClientObservatoryTimezone(ClientStatusDto client)
        {
            // A client with no observatory id gets null, and display falls back to local time.
            if (!client.ObservatoryId.HasValue)
            {
                return null;
            }

            // Also null when the observatory is not in session data or has no timezone set.
            var observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == client.ObservatoryId.Value);
            return observatory?.Timezone;
        }

        /// <summary>Gets the display timezone ID based on the toggle state</summary>
        private string? GetDisplayTimezone(ClientStatusDto client)
        {
            // With the toggle off, null is returned to mean local time.
            if (!_showObservatoryTime)
            {
                return null; // Show local time
            }
            
            return GetClientObservatoryTimezone(client);
        }

        /// <summary>Gets the current time in the observatory's timezone</summary>
        private DateTime? GetObservatoryLocalTime(string? timezoneId)
        {
            // Passes the id, which may be null, straight to TimezoneHelper.
            return TimezoneHelper.GetCurrentTimeInTimezone(timezoneId);
        }

        /// <summary>Converts a UTC time to the display timezone</summary>
        private DateTime? GetTwilightTime(DateTime? utcTime, string? observatoryTimezone)
        {
            // A missing time stays missing.
            if (!utcTime.HasValue)
                return null;

            // If showing observatory time and we have a timezone, convert UTC to observatory time
            if (_showObservatoryTime && !string.IsNullOrEmpty(observatoryTimezone))
            {
                // Used only when the toggle is on and an id is present; otherwise ToLocalTime uses
                // the runtime's local zone and treats an Unspecified kind as UTC.
                return TimezoneHelper.ToDisplayTime(utcTime.Value, observatoryTimezone);
            }

            // Otherwise display in local time
            return utcTime.Value.ToLocalTime();
        }

        #endregion

        /// <summary>
        /// Gets cached astronomical data for a client's observatory, or triggers async load if not cached.
        /// </summary>
        private AstronomicalData? GetClientAstronomicalData(ClientStatusDto client)
        {
            // Clients without an observatory get null and trigger no load.
            if (!client.ObservatoryId.HasValue)
            {
                return null;
            }

            var observatoryId = client.ObservatoryId.Value;
            
            // Check cache first
            if (_astronomicalDataCache.TryGetValue(observatoryId, out var cachedData))
            {
                // Cached data is returned as is and is not refreshed by this method.
                return cachedData;
            }

            // Not cached - trigger async load (will update StateHasChanged when complete)
            if (!_loadingAstronomicalData.Contains(observatoryId))
            {
                // Fire-and-forget: this render gets null now, and the load calls StateHasChanged
                // when data arrives so a later render finds it in the cache.
                _ = LoadAstronomicalDataForObservatoryAsync(observatoryId);
            }

            return null;
        }

        /// <summary>
        /// Loads astronomical data for an observatory and caches it.
        /// </summary>
        private async Task LoadAstronomicalDataForObservatoryAsync(Guid observatoryId)
        {
            // Guards again because the method can also be called directly.
            if (_loadingAstronomicalData.Contains(observatoryId))
            {
                return;
            }

            _loadingAstronomicalData.Add(observatoryId);

            try
            {
                var observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == observatoryId);
                // An unknown observatory is abandoned without caching, so each later render
                // triggers the load again.
                if (observatory == null)
                {
                    _loadingAstronomicalData.Remove(observatoryId);
                    return;
                }

                // Requests data for 12:00 UTC of the current UTC date, so every call on the same
                // UTC day uses the same reference time.
                var result = await AstronomyService.GetAstronomicalDataWithMoonAvoidanceAsync(
                    observatory, 
                    DateTime.UtcNow.Date.AddHours(12));
                
                // A null result or null data is not cached, so later renders retry.
                if (result?.AstronomicalData != null)
                {
                    _astronomicalDataCache[observatoryId] = result.AstronomicalData;
                    
                    // Trigger UI update on the Blazor thread
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; finally clears the flag, so a later render retries the
                // load.
                Console.WriteLine($"[LoadAstronomicalDataForObservatoryAsync] Error loading data for observatory {observatoryId}: {ex.Message}");
            }
            finally
            {
                _loadingAstronomicalData.Remove(observatoryId);
            }
        }
    }
}
