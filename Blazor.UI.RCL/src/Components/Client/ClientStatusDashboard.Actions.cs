/*
 * Drives the client status dashboard. On start it subscribes to the hub's status events, connects,
 * loads clients, scheduler configurations and equipment, picks an initial client, then starts a
 * timer that polls lightweight statuses. Pushed and polled statuses both pass through
 * MergeClientStatus, which adds unknown clients, merges known ones in place and resyncs their
 * sequence snapshots. Commands go through CommandService and are followed by a delayed status
 * reload, while cancelling or deleting commands reloads the selected client's history. The image
 * preview is one set of fields fed either by a history item or by a client's last thumbnail, and
 * DisposeAsync undoes the subscriptions, timers and connection.
 */
using System.Text.Json;
using Blazor.Services.Api.Client;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Services.Helper;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Client;

/// <summary>
/// Loading, live updates (SignalR), commands and the small view helpers the dashboard's render
/// tree calls.
/// </summary>
public partial class ClientStatusDashboard : ApplicationComponentBase, IAsyncDisposable
{
    #region Lifecycle

    /// <summary>
    /// The handlers are attached before ConnectAsync, so a status pushed as soon as the connection
    /// opens already reaches them. A failed connect only clears _signalRConnected; loading and the
    /// polling timer still go ahead.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isLoading = true;

        SignalRService.OnClientStatusUpdated += HandleClientStatusUpdated;
        SignalRService.OnAllClientStatusesUpdated += HandleAllClientStatusesUpdated;

        try
        {
            await SignalRService.ConnectAsync();
            _signalRConnected = SignalRService.IsConnected;
        }
        catch (Exception ex)
        {
            // Without the hub the dashboard still polls the backend.
            Console.WriteLine($"[ClientStatusDashboard] SignalR connect failed: {ex.Message}");
            _signalRConnected = false;
        }

        try
        {
            // A null answer becomes an empty list, so the loops, FirstOrDefault calls and merges
            // that follow never meet a null list.
            _clients = await CommandService.GetClientsStatusAsync() ?? new();
            foreach (var client in _clients)
            {
                SyncSequenceSnapshotsFromStatus(client);
            }

            _schedulerConfigurations = await SchedulerConfigService.GetConfigurationsAsync() ?? new();
            await LoadEquipmentForClientsAsync();

            // InitialClientId wins over the first listed client, and the choice is used only if
            // that id is in the loaded list. An InitialClientId for an unknown client selects
            // nothing and loads no scheduler configuration.
            var first = InitialClientId ?? _clients.FirstOrDefault()?.ClientLicenseId;
            if (first.HasValue && _clients.Any(c => c.ClientLicenseId == first.Value))
            {
                _selectedDropdownClientId = first.Value;
                await LoadSchedulerConfigForClientAsync(first.Value);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ClientStatusDashboard] Loading clients failed: {ex.Message}");
            // ??= keeps whatever the client call already loaded when a later step throws, and only
            // creates an empty list when the client call itself failed.
            _clients ??= new();
        }
        finally
        {
            _isLoading = false;
        }

        // The timer is created only if DisposeAsync has not run during the awaits above, because a
        // timer made afterwards would never be disposed. Each tick runs RefreshClientsAsync
        // through InvokeAsync on the component's dispatcher and discards the task. The first tick
        // comes one RefreshIntervalMs after start.
        if (!_disposed)
            _refreshTimer = new System.Threading.Timer(_ => _ = InvokeAsync(RefreshClientsAsync), null, RefreshIntervalMs, RefreshIntervalMs);
    }

    /// <summary>
    /// Unsubscribes first so no further pushes queue renders. _disposed is set before the timers
    /// are disposed, so an OnInitializedAsync still awaiting will not start a new timer. A failed
    /// disconnect is only logged.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        SignalRService.OnClientStatusUpdated -= HandleClientStatusUpdated;
        SignalRService.OnAllClientStatusesUpdated -= HandleAllClientStatusesUpdated;

        _disposed = true;
        _refreshTimer?.Dispose();
        _clockTimer?.Dispose();

        try
        {
            await SignalRService.DisconnectAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[ClientStatusDashboard] SignalR disconnect failed: {ex.Message}");
        }
    }

    #endregion

    #region Live status

    /// <summary>
    /// Hub events can be raised off the render dispatcher. InvokeAsync runs the merge and the
    /// re-render there, so _clients is not changed while the component renders.
    /// </summary>
    private void HandleClientStatusUpdated(ClientStatusDto update)
    {
        _ = InvokeAsync(() =>
        {
            MergeClientStatus(update);
            StateHasChanged();
        });
    }

    /// <summary>
    /// The whole batch is merged before a single re-render.
    /// </summary>
    private void HandleAllClientStatusesUpdated(List<ClientStatusDto> updates)
    {
        _ = InvokeAsync(() =>
        {
            foreach (var update in updates)
            {
                MergeClientStatus(update);
            }
            StateHasChanged();
        });
    }

    /// <summary>Merges a pushed or polled status into the client list, adding unknown clients.</summary>
    private void MergeClientStatus(ClientStatusDto update)
    {
        var existing = _clients.FirstOrDefault(c => c.ClientLicenseId == update.ClientLicenseId);
        if (existing == null)
        {
            // An unknown client is added as the update object itself, so later merges change that
            // same instance.
            _clients.Add(update);
        }
        else
        {
            DashboardStateService.MergeClientStatus(existing, update);
        }

        // After an add this is the new object; after a merge it is the existing one, now holding
        // the merged values. Either way the snapshot sync sees the current list entry.
        SyncSequenceSnapshotsFromStatus(existing ?? update);
    }

    /// <summary>Polls the backend; weather history is refreshed every WeatherRefreshInterval ticks.</summary>
    private async Task RefreshClientsAsync()
    {
        try
        {
            // A null result merges nothing, but the weather counter and the re-render still run.
            var statuses = await CommandService.GetClientsStatusLiteAsync();
            if (statuses != null)
            {
                foreach (var status in statuses)
                {
                    MergeClientStatus(status);
                }
            }

            // The counter advances only when the poll call did not throw. With
            // WeatherRefreshInterval 5, ticks 1 to 4 only merge statuses; tick 5 also reloads the
            // weather history and resets the counter to 0.
            if (++_weatherRefreshCounter >= WeatherRefreshInterval)
            {
                _weatherRefreshCounter = 0;
                var client = _selectedClient ?? _clients.FirstOrDefault();
                if (client != null)
                {
                    await LoadWeatherHistoryAsync(client.ClientLicenseId, forceRefresh: true);
                }
            }

            StateHasChanged();
        }
        catch (Exception ex)
        {
            // An error ends only this tick; the timer keeps firing, so the next tick retries.
            Console.WriteLine($"[ClientStatusDashboard] Refresh failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Reloads one client's status. Only when that client is the selected one does it also reload
    /// the command history, asking for 50 entries; a null history becomes an empty list.
    /// </summary>
    private async Task RefreshClientAsync(Guid clientLicenseId)
    {
        var status = await CommandService.GetClientStatusAsync(clientLicenseId);
        if (status != null)
        {
            MergeClientStatus(status);
        }

        if (_selectedClientId == clientLicenseId)
        {
            _commandHistory = await CommandService.GetCommandHistoryLiteAsync(clientLicenseId, 50) ?? new();
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Waits briefly so the client can act on the command, then reloads its status.</summary>
    private async Task RefreshAfterCommandSettled(Guid clientLicenseId)
    {
        await Task.Delay(1500);
        await RefreshClientAsync(clientLicenseId);
    }

    /// <summary>
    /// Merges the snapshot through the same path as statuses, so an unknown client is added here
    /// too.
    /// </summary>
    private async Task RefreshSessionSequenceStatusAsync(Guid clientLicenseId)
    {
        var snapshot = await CommandService.GetClientSequenceSnapshotAsync(clientLicenseId);
        if (snapshot != null)
        {
            MergeClientStatus(snapshot);
        }
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #region Scheduler configuration

    /// <summary>
    /// Sets _selectedSchedulerConfigId to the client's default scheduler configuration, or to null
    /// when the client has no configuration. The loading flag is cleared in finally even when the
    /// lookup throws; the exception itself goes on to the caller.
    /// </summary>
    private async Task LoadSchedulerConfigForClientAsync(Guid clientLicenseId)
    {
        _loadingClientConfig = true;
        try
        {
            var config = await ClientConfigService.GetConfigurationByLicenseAsync(clientLicenseId);
            _selectedSchedulerConfigId = config?.DefaultSchedulerConfigurationId;
        }
        finally
        {
            _loadingClientConfig = false;
        }
    }

    /// <summary>
    /// Saves the picked default for the selected client, or the first one if none is selected. It
    /// loads the client's whole configuration, changes DefaultSchedulerConfigurationId and writes
    /// the object back. The local selection is set before the save, and on success only the shown
    /// name is copied from the picked item.
    /// </summary>
    private async Task OnSchedulerConfigChanged(ChangeEventArgs<Guid?, SchedulerConfigurationDto> args)
    {
        _selectedSchedulerConfigId = args.Value;

        var client = _selectedClient ?? _clients.FirstOrDefault();
        if (client == null)
        {
            return;
        }

        var config = await ClientConfigService.GetConfigurationByLicenseAsync(client.ClientLicenseId);
        if (config == null)
        {
            NotificationService.ShowToast(EToastType.Warning, "This client has no configuration yet.", "Scheduler Configuration", RefreshIntervalMs);
            return;
        }

        config.DefaultSchedulerConfigurationId = args.Value;
        var saved = await ClientConfigService.UpdateConfigurationAsync(config.Id, config);
        if (saved != null)
        {
            client.DefaultSchedulerConfigurationName = args.ItemData?.Name;
            NotificationService.ShowToast(EToastType.Success, "Default scheduler configuration saved", "Scheduler Configuration", RefreshIntervalMs);
        }
        else
        {
            NotificationService.ShowToast(EToastType.Error, "Failed to save the default scheduler configuration", "Scheduler Configuration", RefreshIntervalMs);
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Commands expire after 5 minutes. A null result means the backend refused or failed the
    /// command.
    /// </summary>
    private async Task SendCommand(Guid clientLicenseId, RemoteCommandType commandType, object? parameters = null)
    {
        try
        {
            // Parameters travel as a JSON string. A null parameters object stays null, while the
            // slew's anonymous object becomes a JSON object with ra and dec properties.
            var result = await CommandService.SendCommandAsync(new CreateRemoteCommandDto
            {
                ClientLicenseId = clientLicenseId,
                CommandType = commandType,
                Parameters = parameters == null ? null : JsonSerializer.Serialize(parameters),
                ExpiresInMinutes = 5
            });

            if (result != null)
            {
                NotificationService.ShowToast(EToastType.Success, $"'{commandType}' command sent", "Command Sent", RefreshIntervalMs);
                // SendCommand finishes only after the 1.5 s wait and the status reload. An
                // exception from that reload still reaches the catch below as an error toast.
                await RefreshAfterCommandSettled(clientLicenseId);
            }
            else
            {
                NotificationService.ShowToast(EToastType.Error, $"Failed to send '{commandType}' command", "Error", RefreshIntervalMs);
            }
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, $"Error: {ex.Message}", "Error", RefreshIntervalMs);
        }
    }

    /// <summary>
    /// Marks the client's sequence-file state as loading and sends a GetSequenceFiles command that
    /// expires after two minutes. On a null answer this method sets the error message and clears
    /// the loading flag itself; otherwise PollSequenceFilesResult takes over with the new command's
    /// id.
    /// </summary>
    private async Task RefreshSequenceFiles(Guid clientLicenseId)
    {
        var s = GetClientState(clientLicenseId);
        s.IsLoadingSequenceFiles = true;
        s.SequenceStatusMessage = "Requesting sequence files...";
        s.SequenceStatusIsError = false;

        var command = await CommandService.SendCommandAsync(new CreateRemoteCommandDto
        {
            ClientLicenseId = clientLicenseId,
            CommandType = RemoteCommandType.GetSequenceFiles,
            ExpiresInMinutes = 2
        });

        if (command == null)
        {
            s.SequenceStatusMessage = "Failed to send command";
            s.SequenceStatusIsError = true;
            s.IsLoadingSequenceFiles = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        await PollSequenceFilesResult(clientLicenseId, command.Id);
    }

    private async Task HandleSlewRequest(Guid clientLicenseId, double raHours, double decDegrees, bool approveSync)
    {
        // approveSync picks the slew-and-center command instead of a plain slew. RA is passed in
        // hours and Dec in degrees.
        await SendCommand(clientLicenseId,
            approveSync ? RemoteCommandType.MountSlewToTargetAndCenter : RemoteCommandType.MountSlewToTarget,
            new { ra = raHours, dec = decDegrees });
    }

    private async Task CancelCommand(Guid clientLicenseId, Guid commandId)
    {
        await CommandService.CancelCommandAsync(commandId);
        _commandHistory = await CommandService.GetCommandHistoryLiteAsync(clientLicenseId, 50) ?? new();
    }

    private async Task DeleteCommand(Guid clientLicenseId, Guid commandId)
    {
        await CommandService.DeleteCommandAsync(commandId);
        _commandHistory = await CommandService.GetCommandHistoryLiteAsync(clientLicenseId, 50) ?? new();
    }

    /// <summary>Deletes the command and every older one listed below it.</summary>
    private async Task DeleteCommandAndBelow(Guid clientLicenseId, Guid commandId)
    {
        var index = _commandHistory.FindIndex(c => c.Id == commandId);
        if (index < 0)
        {
            return;
        }

        // Skip(index) keeps the chosen command and every entry after it in list order, copied with
        // ToList before the awaits. For a history of A, B, C, D and command C, C and D are deleted
        // one at a time, and a throwing delete stops the rest.
        foreach (var command in _commandHistory.Skip(index).ToList())
        {
            await CommandService.DeleteCommandAsync(command.Id);
        }
        _commandHistory = await CommandService.GetCommandHistoryLiteAsync(clientLicenseId, 50) ?? new();
    }

    private void ToggleCommandExpand(Guid commandId)
    {
        // Clicking the expanded command collapses it and clicking another expands that one, so at
        // most one is open.
        _expandedCommandId = _expandedCommandId == commandId ? null : commandId;
    }

    #endregion

    #region Filter mapping

    private async Task OpenFilterMappingDialog(ClientStatusDto client)
    {
        // Nothing opens when the client has no equipment id or the dialog reference has not been
        // captured yet. A null filter list is passed as an empty one.
        if (client.EquipmentId.HasValue && _filterMappingDialog != null)
        {
            await _filterMappingDialog.ShowAsync(
                client.EquipmentId.Value,
                client.FilterWheelFilters ?? new List<string>(),
                new List<string>(),
                client.SelectedFilter,
                client.CurrentFilter);
        }
    }

    /// <summary>Drops the cached equipment so its new mappings are read again.</summary>
    private async Task OnFilterMappingsSavedAsync(Guid equipmentId)
    {
        // The cached entry is dropped before the reload so the equipment and its new mappings are
        // fetched again.
        _equipmentCache.Remove(equipmentId);
        await LoadEquipmentForClientsAsync();
        StateHasChanged();
    }

    #endregion

    #region Image preview

    private void ShowImageHistoryPreview(ImageHistoryItemDto image)
    {
        _previewImageHistoryItem = image;
        _previewClient = _selectedClient ?? _clients.FirstOrDefault();
        // Both preview openers clear the auto-stretched result so an earlier image's stretched
        // version is not shown for the new one.
        _autoStretchedImage = null;
        _showAutoStretched = false;
        _showImagePreview = true;
    }

    private void ShowImagePreview(ClientStatusDto client)
    {
        _previewImageHistoryItem = null;
        _previewClient = client;
        _autoStretchedImage = null;
        _showAutoStretched = false;
        _showImagePreview = true;
    }

    private void CloseImagePreview()
    {
        _showImagePreview = false;
        _previewImageHistoryItem = null;
        _previewClient = null;
        _autoStretchedImage = null;
    }

    /// <summary>
    /// A history item wins over the client's last thumbnail; with neither, the result is null.
    /// </summary>
    private string? GetPreviewImageBase64() =>
        _previewImageHistoryItem != null ? _previewImageHistoryItem.ThumbnailBase64 : _previewClient?.LastImageThumbnail;

    /// <summary>
    /// An empty source returns an empty string without a backend call. The result is also kept in
    /// _autoStretchedImage, which the preview openers and CloseImagePreview clear. The loading flag
    /// is reset in finally even if the call throws.
    /// </summary>
    private async Task<string> GetAutoStretchedImageAsync()
    {
        var source = GetPreviewImageBase64();
        if (string.IsNullOrEmpty(source))
        {
            return string.Empty;
        }

        _isLoadingAutoStretch = true;
        try
        {
            _autoStretchedImage = await CommandService.GetAutoStretchedImageAsync(source);
            return _autoStretchedImage ?? string.Empty;
        }
        finally
        {
            _isLoadingAutoStretch = false;
        }
    }

    private string? GetImageViewerTimezone() =>
        _previewClient != null ? GetDisplayTimezone(_previewClient) : GetSelectedClientObservatoryTimezone();

    private void OnImageHover(int index) => _highlightedImageIndex = index;

    private void OnImageLeave() => _highlightedImageIndex = null;

    private void OnChartPointClickHandler(int index)
    {
        // The point is highlighted even when the index has no history entry; the preview opens
        // only for an index inside the history.
        _highlightedImageIndex = index;
        var history = (_selectedClient ?? _clients.FirstOrDefault())?.ImageHistory;
        if (history != null && index >= 0 && index < history.Count)
        {
            ShowImageHistoryPreview(history[index]);
        }
    }

    #endregion

    #region Display helpers

    private void ToggleTimeDisplay() => _showObservatoryTime = !_showObservatoryTime;

    private string? GetSelectedClientObservatoryTimezone()
    {
        var client = _selectedClient ?? _clients.FirstOrDefault();
        return client == null ? null : GetDisplayTimezone(client);
    }

    /// <summary>With no timezone the time is shown in the host's local time.</summary>
    private static DateTime ConvertToDisplayTime(DateTime utcTime, string? timezone) =>
        string.IsNullOrEmpty(timezone)
            ? DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime()
            : TimezoneHelper.ToDisplayTime(utcTime, timezone);

    /// <summary>
    /// Offline takes precedence, so an offline client in Error state gets only the dimmed class. An
    /// online client in any state other than Error gets no extra class.
    /// </summary>
    private string GetClientCardBackground(ClientStatusDto client) =>
        !client.IsOnline ? "opacity-80"
        : client.State == ClientState.Error ? "ring-1 ring-red-300 dark:ring-red-800"
        : string.Empty;

    private string GetOnlineIndicator(ClientStatusDto client)
    {
        return client.IsOnline ? "bg-green-500" : "bg-gray-400";
    }

    /// <summary>
    /// Slewing and Parking share the blue style, and unlisted states fall back to the Idle style.
    /// </summary>
    private string GetStateClass(ClientState state) => state switch
    {
        ClientState.Idle => "bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-300",
        ClientState.Exposing => "bg-green-100 dark:bg-green-900/30 text-green-700 dark:text-green-300",
        ClientState.Slewing or ClientState.Parking => "bg-blue-100 dark:bg-blue-900/30 text-blue-700 dark:text-blue-300",
        ClientState.Focusing => "bg-yellow-100 dark:bg-yellow-900/30 text-yellow-700 dark:text-yellow-300",
        ClientState.Dithering => "bg-purple-100 dark:bg-purple-900/30 text-purple-700 dark:text-purple-300",
        ClientState.Error => "bg-red-100 dark:bg-red-900/30 text-red-700 dark:text-red-300",
        ClientState.Offline => "bg-gray-200 dark:bg-gray-600 text-gray-500 dark:text-gray-400",
        _ => "bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-300"
    };

    /// <summary>
    /// Unlisted states, Parking among them, show their enum name through ToString.
    /// </summary>
    private string GetStateText(ClientState state) => state switch
    {
        ClientState.Idle => "Idle",
        ClientState.Exposing => "Exposing",
        ClientState.Slewing => "Slewing",
        ClientState.Focusing => "Focusing",
        ClientState.Dithering => "Dithering",
        ClientState.Error => "Error",
        ClientState.Offline => "Offline",
        _ => state.ToString()
    };

    #endregion
}
