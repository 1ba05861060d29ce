/*
 * Holds the injected services, shared state and handlers behind the remote-control scheduler page.
 * OnInitializedAsync detects the platform and reads view preferences. LoadDataAsync then fetches
 * observatories, equipment, configurations and client statuses in parallel and selects a client.
 * SelectClientAsync resolves that client's observatory, equipment and scheduler configuration and
 * ends in LoadTargetsAsync, which fetches targets and templates and rebuilds the per-target
 * caches. Every search, filter, sort or paging change goes through FilterAndSortTargets. Hub
 * events replace entries in _clientStatuses and the selected client, while target, dialog and
 * command handlers act on the selected client and reload what they change.
 */
using Blazor.Model.Enums;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Model;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboardV2
{
    /// <summary>
    /// An unread alert of the selected client, shown as a chip above the control view.
    /// </summary>
    private sealed class MobileDashboardAlert
    {
        /// <summary>
        /// Key is the log entry id as a string, and it is also the key used in
        /// _mobileAlertReadMarkers.
        /// </summary>
        public string Key { get; init; } = string.Empty;
        public DateTime Timestamp { get; init; }
        /// <summary>
        /// A colour family name fed to GetMobileAlertChipClass: errors use "rose", warnings
        /// "amber".
        /// </summary>
        public string Tone { get; init; } = "amber";
        public string ChipLabel { get; init; } = string.Empty;
        public string Message { get; init; } = string.Empty;
    }

    /// <summary>A chip of the sequence overview: its text and its colour classes.</summary>
    private sealed class MobileSequenceStatusSummary
    {
        public string Label { get; init; } = string.Empty;
        public string CssClass { get; init; } = string.Empty;
    }

    /// <summary>What a "Waiting ..." / "Safety pause ..." status line says, split into its parts.</summary>
    private sealed class MobileWaitDetails
    {
        /// <summary>
        /// Either part may be null: a clock match has no reason, and a minutes match may lack its
        /// reason group.
        /// </summary>
        public string? UntilLabel { get; init; }
        public string? Reason { get; init; }
    }

    [Inject] private ILogger<SchedulerDashboardV2> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private SessionData SessionData { get; set; } = default!;
    [Inject] private UserPreferenceService UserPreferenceService { get; set; } = default!;
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
    [Inject] private IRemoteCommandApiService RemoteCommandService { get; set; } = default!;
    [Inject] private IClientStatusSignalRService ClientStatusSignalRService { get; set; } = default!;
    [Inject] private IClientConfigurationApiService ClientConfigService { get; set; } = default!;
    [Inject] private ISchedulerConfigurationApiService SchedulerConfigService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService TargetService { get; set; } = default!;
    [Inject] private Blazor.Services.Api.Scheduler.ISchedulerTargetTemplateApiService SchedulerTargetTemplateService { get; set; } = default!;
    [Inject] private ISequencerLogApiService SequencerLogService { get; set; } = default!;
    [Inject] private IObservatoryApiService ObservatoryService { get; set; } = default!;
    [Inject] private IEquipmentApiService EquipmentService { get; set; } = default!;
    [Inject] private IImagingPossibilitiesService ImagingPossibilitiesService { get; set; } = default!;

    /// <summary>
    /// Start as empty lists, so lookups made before the first load find nothing instead of
    /// throwing.
    /// </summary>
    private List<ObservatoryDto> _observatories = new();
    private List<EquipmentDto> _allEquipment = new();
    /// <summary>
    /// SendRemoteCommandAsync appends each sent command here, and loading the command history
    /// replaces the whole list.
    /// </summary>
    private List<RemoteCommandDto> _lastCommandsByClient = new();

    /// <summary>
    /// The page's markup holds the remote-control layout: it shows on a mobile platform, and on the
    /// desktop while the desktop view mode is "control".
    /// </summary>
    private bool IsMobileLayoutActive => _isMobilePlatform || _desktopRemoteViewMode == DesktopRemoteViewControl;

    private bool? IsSelectedClientMountParked => _selectedClient?.IsParked;

    #region Life cycle

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // A failed detection is only logged. _isMobilePlatform keeps its default, and the
            // desktop view mode then decides the layout.
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Platform detection failed");
        }

        // A stored null preference also falls back to the control view.
        _desktopRemoteViewMode = await UserPreferenceService.GetPreferenceAsync<string>(DesktopRemoteViewPreferenceKey, DesktopRemoteViewControl) ?? DesktopRemoteViewControl;
        _showCharts = await UserPreferenceService.GetPreferenceAsync<bool>(SchedulerTargetsShowChartsKey, true);
        _showImagingPossibilities = await UserPreferenceService.GetPreferenceAsync<bool>(SchedulerTargetsShowImagingPossibilitiesKey, true);

        await LoadDataAsync();

        // The handlers are attached only after the initial load.
        ClientStatusSignalRService.OnClientStatusUpdated += HandleClientStatusUpdated;
        ClientStatusSignalRService.OnAllClientStatusesUpdated += HandleAllClientStatusesUpdated;
        // The connection starts without being awaited, so a slow hub does not hold up
        // initialization. ConnectClientStatusAsync logs its own failure.
        _ = ConnectClientStatusAsync();
    }

    public new async ValueTask DisposeAsync()
    {
        // Detaches both hub handlers so the service no longer calls into this page, stops the
        // timers and cancels pending chart and projection loads. The hub connection itself is left
        // open.
        ClientStatusSignalRService.OnClientStatusUpdated -= HandleClientStatusUpdated;
        ClientStatusSignalRService.OnAllClientStatusesUpdated -= HandleAllClientStatusesUpdated;
        _refreshTimer?.Dispose();
        _clockTimer?.Dispose();
        _chartLoadCts?.Cancel();
        _targetProjectionCts?.Cancel();
        await Task.CompletedTask;
    }

    private async Task ConnectClientStatusAsync()
    {
        try
        {
            // Connects only when no connection is open. A failure is logged as a warning, and no
            // pushed statuses arrive afterwards.
            if (!ClientStatusSignalRService.IsConnected)
                await ClientStatusSignalRService.ConnectAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Client status hub not reachable");
        }
    }

    /// <summary>
    /// Loads observatories, equipment, scheduler configurations and the client list, then selects
    /// the first online client (else the first one) and loads what belongs to it.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _loading = true;
        try
        {
            var observatoriesTask = ObservatoryService.GetUserObservatoriesAsync();
            var equipmentTask = EquipmentService.GetAllEquipmentAsync();
            var configurationsTask = SchedulerConfigService.GetConfigurationsAsync();
            var clientsTask = RemoteCommandService.GetClientsStatusLiteAsync();
            // The four requests start together and are awaited as one. If any of them fails, the
            // catch logs it and none of the results is assigned, because every assignment comes
            // after WhenAll.
            await Task.WhenAll(observatoriesTask, equipmentTask, configurationsTask, clientsTask);

            // A null response becomes an empty list.
            _observatories = (await observatoriesTask)?.ToList() ?? new List<ObservatoryDto>();
            _allEquipment = (await equipmentTask)?.ToList() ?? new List<EquipmentDto>();
            _schedulerConfigurations = await configurationsTask ?? new List<SchedulerConfigurationDto>();
            _clientStatuses = await clientsTask ?? new List<ClientStatusDto>();

            // With no clients at all, nothing is selected and the target lists keep whatever they
            // held.
            var defaultClient = _clientStatuses.FirstOrDefault(c => c.IsOnline) ?? _clientStatuses.FirstOrDefault();
            if (defaultClient != null)
            {
                await SelectClientAsync(defaultClient.ClientLicenseId);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load remote control data");
        }
        finally
        {
            // _loading is cleared even when the load failed.
            _loading = false;
        }
    }

    private async Task SelectClientAsync(Guid clientId)
    {
        _selectedClientId = clientId;
        _selectedClient = _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == clientId);
        // Resetting the override keeps a sequence name from the previous client's snapshot from
        // showing for this one.
        _selectedClientLoadedSequenceNameOverride = null;
        // The observatory and equipment come first from the client's live status. An id that
        // matches nothing leaves them null.
        _selectedObservatory = _observatories.FirstOrDefault(o => o.Id == _selectedClient?.ObservatoryId);
        _selectedEquipment = _allEquipment.FirstOrDefault(e => e.Id == _selectedClient?.EquipmentId);

        _loadingClientConfig = true;
        try
        {
            _selectedClientConfiguration = await ClientConfigService.GetConfigurationByLicenseAsync(clientId);
            if (_selectedClientConfiguration != null)
            {
                // ??= fills only what the live status did not resolve, so the status wins over the
                // stored configuration.
                _selectedObservatory ??= _observatories.FirstOrDefault(o => o.Id == _selectedClientConfiguration.ObservatoryId);
                _selectedEquipment ??= _allEquipment.FirstOrDefault(e => e.Id == _selectedClientConfiguration.EquipmentId);
                _selectedSchedulerConfigId = _selectedClientConfiguration.DefaultSchedulerConfigurationId;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load client configuration for {ClientId}", clientId);
            // After a failed load there is no client configuration, so only the live status
            // decides the observatory and equipment.
            _selectedClientConfiguration = null;
        }
        finally
        {
            _loadingClientConfig = false;
        }

        // When the id is still null here, the configuration marked IsDefault is used. With none
        // marked it stays null, and the night preview host then renders nothing.
        _selectedSchedulerConfigId ??= _schedulerConfigurations.FirstOrDefault(c => c.IsDefault)?.Id;
        await LoadTargetsAsync();
    }

    private void HandleClientStatusUpdated(ClientStatusDto status) => _ = InvokeAsync(() =>
    {
        // Runs on the renderer. Replaces the client with the matching license id or appends it as
        // new, and swaps in the new object when it is the selected client.
        var index = _clientStatuses.FindIndex(c => c.ClientLicenseId == status.ClientLicenseId);
        if (index >= 0)
            _clientStatuses[index] = status;
        else
            _clientStatuses.Add(status);

        if (status.ClientLicenseId == _selectedClientId)
            _selectedClient = status;

        StateHasChanged();
    });

    private void HandleAllClientStatusesUpdated(List<ClientStatusDto> statuses)
    {
        // Replaces the whole list, and a null list empties it. The selected client is refreshed
        // from the new list, or kept as it was when the list no longer contains it.
        _clientStatuses = statuses ?? new List<ClientStatusDto>();
        if (_selectedClientId.HasValue)
            _selectedClient = _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == _selectedClientId) ?? _selectedClient;

        _ = InvokeAsync(StateHasChanged);
    }

    #endregion

    #region Targets

    private async Task LoadTargetsAsync()
    {
        // Without both an observatory and equipment, the list is emptied and refiltered, so the
        // views show nothing rather than the previous client's targets.
        if (_selectedObservatory == null || _selectedEquipment == null)
        {
            _scheduledTargets = new List<ScheduledTargetDto>();
            FilterAndSortTargets();
            return;
        }

        _isLoadingTargets = true;
        try
        {
            var targetsTask = TargetService.GetScheduledTargetsByObservatoryAsync(_selectedObservatory.Id, includeCapturedImagesSummary: true);
            var templatesTask = SchedulerTargetTemplateService.GetTemplatesAsync(_selectedEquipment.Id);
            // Targets for the whole observatory and the equipment's templates are fetched in
            // parallel. The targets are then narrowed to the selected equipment.
            await Task.WhenAll(targetsTask, templatesTask);

            _scheduledTargets = (await targetsTask ?? new List<ScheduledTargetDto>())
                .Where(t => t.EquipmentId == _selectedEquipment.Id)
                .ToList();
            _schedulerTargetTemplates = await templatesTask ?? new List<SchedulerTargetTemplateDto>();
            // Grouping by Id keeps the first entry when an id appears twice, so ToDictionary
            // cannot throw on duplicates. Only targets that carry a summary get an entry.
            _capturedImagesSummaries = _scheduledTargets
                .Where(t => t.CapturedImagesSummary != null)
                .GroupBy(t => t.Id)
                .ToDictionary(g => g.Key, g => g.First().CapturedImagesSummary!);
            // Right ascension is multiplied by 15 to turn hours into degrees: 5.5 h becomes 82.5°.
            // HandleViewInSkyAtlas applies the same factor.
            _dsoData = _scheduledTargets
                .GroupBy(t => t.Id)
                .ToDictionary(g => g.Key, g => new Shared.Model.DTO.DSO.DeepSkyObjectDto
                {
                    Id = g.Key,
                    PrimaryName = g.First().Name,
                    DisplayName = g.First().Name,
                    RightAscension = g.First().RightAscension * 15.0,
                    Declination = g.First().Declination,
                    MagnitudeV = g.First().MagnitudeV,
                    SizeMinArcmin = g.First().SizeMinArcmin,
                    SizeMaxArcmin = g.First().SizeMaxArcmin
                });
            // The loaded ids are recorded only after success. SetMobileControlTabAsync compares
            // the equipment id to decide whether to reload.
            _targetsLoadedClientId = _selectedClientId;
            _targetsLoadedObservatoryId = _selectedObservatory.Id;
            _targetsLoadedEquipmentId = _selectedEquipment.Id;
        }
        catch (Exception ex)
        {
            // On failure the previous lists and caches stay, and the filter below runs again on
            // them.
            Logger.LogWarning(ex, "Failed to load scheduled targets");
        }
        finally
        {
            _isLoadingTargets = false;
        }

        FilterAndSortTargets();
    }

    private void FilterAndSortTargets()
    {
        // _filteredScheduledTargets refers to the same list as _scheduledTargets, not a copy. The
        // filters build a lazy sequence that is materialised at the end.
        _filteredScheduledTargets = _scheduledTargets;
        var filtered = _filteredScheduledTargets.AsEnumerable();

        // Search matches the name, description or object type, ignoring case. Null fields never
        // match.
        if (!string.IsNullOrWhiteSpace(_targetSearchText))
        {
            filtered = filtered.Where(t =>
                (t.Name?.Contains(_targetSearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.Description?.Contains(_targetSearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.ObjectType?.Contains(_targetSearchText, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // "All", or any text that is not a ScheduledTargetStatus name, leaves the status filter
        // off.
        if (_targetStatusFilter != "All" && Enum.TryParse<ScheduledTargetStatus>(_targetStatusFilter, out var status))
        {
            filtered = filtered.Where(t => t.Status == status);
        }

        // Sorting by status breaks ties by priority in the same direction. An unknown field sorts
        // by priority, so descending puts the highest Priority value first.
        filtered = _currentSortField switch
        {
            ScheduledTargetSortField.Name => _sortAscending ? filtered.OrderBy(t => t.Name) : filtered.OrderByDescending(t => t.Name),
            ScheduledTargetSortField.Status => _sortAscending ? filtered.OrderBy(t => t.Status).ThenBy(t => t.Priority) : filtered.OrderByDescending(t => t.Status).ThenByDescending(t => t.Priority),
            ScheduledTargetSortField.CreatedDate => _sortAscending ? filtered.OrderBy(t => t.CreatedAt) : filtered.OrderByDescending(t => t.CreatedAt),
            _ => _sortAscending ? filtered.OrderBy(t => t.Priority) : filtered.OrderByDescending(t => t.Priority)
        };

        _displayedTargets = filtered.ToList();
        // Page count rounds up: 23 targets at 10 per page give 3 pages. The current page is
        // clamped into range. An empty list gives 0 pages but keeps the page at 1, so Skip stays
        // at 0.
        _totalPages = (int)Math.Ceiling(_displayedTargets.Count / (double)_pageSize);
        _currentPage = Math.Min(_currentPage, Math.Max(1, _totalPages));
        _pagedTargets = _displayedTargets.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
    }

    private Task RefreshTargets() => LoadTargetsAsync();

    /// <summary>
    /// With a client selected, only that client's data reloads. Otherwise the whole page's data
    /// loads again.
    /// </summary>
    private async Task RefreshData()
    {
        if (_selectedClientId.HasValue)
            await SelectClientAsync(_selectedClientId.Value);
        else
            await LoadDataAsync();
    }

    private void ClearSelection() => _selectedTargets.Clear();

    /// <summary>
    /// Compares counts only. With nothing displayed, the list never counts as all selected.
    /// </summary>
    private bool IsAllSelected() => _displayedTargets.Any() && _selectedTargets.Count == _displayedTargets.Count;

    private bool IsPartiallySelected() => _selectedTargets.Any() && _selectedTargets.Count < _displayedTargets.Count;

    private void HandleSelectAllChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        // Checking adds every displayed target across all pages, not only the current page.
        // Unchecking clears the whole selection.
        if (args.Checked)
        {
            foreach (var target in _displayedTargets)
                _selectedTargets.Add(target.Id);
        }
        else
        {
            _selectedTargets.Clear();
        }
    }

    private void HandleTargetSelected((Guid targetId, bool isSelected) args)
    {
        if (args.isSelected)
            _selectedTargets.Add(args.targetId);
        else
            _selectedTargets.Remove(args.targetId);
    }

    /// <summary>Deletes the selected targets through the backend, then reloads the list.</summary>
    private async Task HandleBulkDelete()
    {
        if (!_selectedTargets.Any())
            return;

        // Deletes one target at a time from a copy of the selection. A failed delete is logged and
        // the rest continue. Afterwards the selection is cleared and the list reloads regardless
        // of failures.
        foreach (var id in _selectedTargets.ToList())
        {
            try
            {
                await TargetService.DeleteScheduledTargetAsync(id);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to delete target {TargetId}", id);
            }
        }

        _selectedTargets.Clear();
        await LoadTargetsAsync();
    }

    private void HandleDeleteTargetById(Guid targetId)
    {
        var target = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        // Remembers the id and builds the prompt. The captured dialog answers through
        // HandleDeleteConfirm.
        _targetToDeleteId = targetId;
        _deleteConfirmMessage = target != null
            ? $"Delete '{target.Name}'? This cannot be undone."
            : "Delete this target? This cannot be undone.";
        // If the dialogs have not rendered yet, the reference is null and no prompt appears.
        _deleteConfirmDialog?.Show();
    }

    private async Task HandleDeleteConfirm(bool confirmed)
    {
        try
        {
            // Deletes only on a yes with a stored id. The finally block resets the id in every
            // outcome, so a later answer cannot delete the same target again.
            if (confirmed && _targetToDeleteId != Guid.Empty)
            {
                await TargetService.DeleteScheduledTargetAsync(_targetToDeleteId);
                await LoadTargetsAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to delete target {TargetId}", _targetToDeleteId);
        }
        finally
        {
            _targetToDeleteId = Guid.Empty;
        }
    }

    private async Task ShowCreateTargetDialog()
    {
        // Opens the captured creation dialog with the current observatory, equipment and client
        // ids. Before the dialogs first render, nothing happens.
        if (_createTargetDialog != null)
            await _createTargetDialog.ShowAsync(_selectedObservatory?.Id, _selectedEquipment?.Id, _selectedClientId);
    }

    private void ShowManageTemplatesDialog() => _showManageTemplatesDialog = true;

    private void HandleEditTarget(ScheduledTargetDto target)
    {
        _editTargetDialogTarget = target;
        _editTargetDialogVisible = true;
    }

    private void HandleTargetUpdated(ScheduledTargetDto updatedTarget)
    {
        // Replaces the target in place without reloading. An id that is not in the list is
        // ignored, and the views are then recomputed.
        var index = _scheduledTargets.FindIndex(t => t.Id == updatedTarget.Id);
        if (index >= 0)
            _scheduledTargets[index] = updatedTarget;
        FilterAndSortTargets();
    }

    private void HandleViewSessions(Guid targetId)
    {
        _targetToViewSessions = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        // The dialog opens only when the id belongs to a loaded target.
        _showViewSessionsDialog = _targetToViewSessions != null;
    }

    private void HandleViewCaptures(ScheduledTargetDto target)
    {
        _targetToViewCapturedImages = target;
        // Clears any panel number left over from an earlier panel-specific open.
        _initialPanelNumberForCapturedImages = null;
        _showCapturedImagesDialog = true;
    }

    private Task HandleViewCapturedImagesWithPanel((ScheduledTargetDto Target, int? PanelNumber) args)
    {
        _targetToViewCapturedImages = args.Target;
        _initialPanelNumberForCapturedImages = args.PanelNumber;
        _showCapturedImagesDialog = true;
        return Task.CompletedTask;
    }

    private void HandleViewInSkyAtlas(ScheduledTargetDto target)
    {
        SessionData.NavigationSource = "Scheduler";
        SessionData.PendingScheduledTarget = target;
        // Built with invariant culture, so right ascension in degrees and declination use "." as
        // the decimal point whatever the user's culture. The target and a navigation source are
        // stored in SessionData before navigating.
        var url = FormattableString.Invariant($"/sky-atlas?ra={target.RightAscension * 15.0}&dec={target.Declination}&name={Uri.EscapeDataString(target.Name ?? string.Empty)}&equipmentId={target.EquipmentId}");
        Navigation.NavigateTo(url);
    }

    private void HandleEditImagingGoals(ScheduledTargetDto target)
    {
        // The returned task is discarded, so a failure while opening the dialog is not observed
        // here.
        _ = _editImagingGoalsDialog?.ShowAsync(target);
    }

    private void HandleAssignAstroBinImage(ScheduledTargetDto target)
    {
        _targetForAstroBinAssignment = target;
        _astroBinDialog?.Show();
    }

    private async Task HandleAstroBinImageAssigned(string astroBinImageId)
    {
        if (_targetForAstroBinAssignment == null)
            return;

        try
        {
            // Reloads only on reported success. The remembered target is cleared afterwards in
            // every case.
            var (success, _, _) = await TargetService.AssignAstroBinImageAsync(_targetForAstroBinAssignment.Id, astroBinImageId);
            if (success)
                await LoadTargetsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to assign AstroBin image to {TargetId}", _targetForAstroBinAssignment.Id);
        }
        finally
        {
            _targetForAstroBinAssignment = null;
        }
    }

    private Task HandleImagingDateSelected((ScheduledTargetDto Target, DateTime SelectedDate) args)
    {
        Logger.LogDebug("Imaging date {Date:yyyy-MM-dd} selected for {Target}", args.SelectedDate, args.Target.Name);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The first load covers 3 months. The full-year handler removes its button and then loads 12
    /// months.
    /// </summary>
    private Task HandleLoadInitialImagingPossibilities(Guid targetId) => LoadImagingPossibilitiesAsync(targetId, 3);

    private async Task HandleLoadFullYear(Guid targetId)
    {
        _showLoadFullYearButtons.Remove(targetId);
        await LoadImagingPossibilitiesAsync(targetId, 12);
    }

    /// <summary>
    /// Computes the imaging possibilities of one target for the given number of months from the
    /// first of this month, with the moon-avoidance profiles of the target's filters.
    /// </summary>
    private async Task LoadImagingPossibilitiesAsync(Guid targetId, int months)
    {
        var target = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        var dso = _dsoData.GetValueOrDefault(targetId);
        // Adding to the in-flight set doubles as a guard: a second call for the same target while
        // one runs returns at once. A missing target, sky-object data or observatory also returns
        // early.
        if (target == null || dso == null || _selectedObservatory == null || !_loadingImagingPossibilities.Add(targetId))
            return;

        try
        {
            _imagingLoadingStates[targetId] = true;
            // A range shorter than a year marks the target so it can show a load-full-year button.
            if (months < 12)
                _showLoadFullYearButtons.Add(targetId);
            // The range starts on the first of the current local month. Called on the 17th with
            // months = 3, it covers that month and the next two, ending on the first of the fourth
            // month.
            var fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            _imagingPossibilitiesData[targetId] = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                dso, _selectedObservatory, fromDate, fromDate.AddMonths(months), GetChartFilterProfilesForTarget(target));
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to calculate imaging possibilities for {TargetId}", targetId);
            // A failed calculation stores an empty list, so the target stops showing as loading.
            _imagingPossibilitiesData[targetId] = new List<DailyImagingPossibility>();
        }
        finally
        {
            // The loading flag and in-flight mark are removed and a render is requested on the
            // renderer in every outcome.
            _imagingLoadingStates[targetId] = false;
            _loadingImagingPossibilities.Remove(targetId);
            await InvokeAsync(StateHasChanged);
        }
    }

    private Dictionary<string, MoonAvoidanceProfileDto> GetChartFilterProfilesForTarget(ScheduledTargetDto target)
    {
        // Keys are filter enum names compared ignoring case. Filters without an assigned
        // moon-avoidance profile are left out, and a target with no relevant filters gives an
        // empty map.
        var result = new Dictionary<string, MoonAvoidanceProfileDto>(StringComparer.OrdinalIgnoreCase);
        foreach (var filter in target.RelevantFilters ?? new List<ECameraFilter>())
        {
            if (SessionData.FilterMoonAvoidanceProfiles.TryGetValue(filter, out var assignment) && assignment?.MoonAvoidanceProfile != null)
                result[filter.ToString()] = assignment.MoonAvoidanceProfile;
        }
        return result;
    }

    /// <summary>
    /// These properties give the view lambdas that look up cached per-target data. Each lambda
    /// returns null when nothing is cached for the id.
    /// </summary>
    private Func<ScheduledTargetDto, Shared.Model.DTO.DSO.DeepSkyObjectDto?> GetDSOForTargetFunc =>
        target => _dsoData.GetValueOrDefault(target.Id);

    private Func<ScheduledTargetDto, Shared.Model.DTO.Astro.BatchChartDataResponseDto?> GetChartDataForTargetFunc =>
        target => SessionData.DSOChartData.GetValueOrDefault(target.Id);

    private Func<ScheduledTargetDto, List<DailyImagingPossibility>?> GetImagingPossibilitiesForTargetFunc =>
        target => _imagingPossibilitiesData.GetValueOrDefault(target.Id);

    private Func<Guid, bool> IsLoadingImagingPossibilitiesFunc => targetId => _loadingImagingPossibilities.Contains(targetId);

    private Func<Guid, bool> ShouldShowLoadFullYearButtonFunc => targetId => _showLoadFullYearButtons.Contains(targetId);

    private Func<Guid, CapturedImageSummaryDto?> GetCapturedImagesSummaryFunc => targetId => _capturedImagesSummaries.GetValueOrDefault(targetId);

    private Func<Guid, List<ImageHistoryItemDto>?> GetImageHistoryForTargetFunc => targetId => _imageHistoryCache.GetValueOrDefault(targetId);

    /// <summary>
    /// The chart window runs from noon on the astronomical data's date (or today) to noon on the
    /// next day, for example 12:00 on the 5th to 12:00 on the 6th.
    /// </summary>
    private DateTime GetChartStartTime() => (SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today).Date.AddHours(12);

    private DateTime GetChartEndTime() => (SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today).Date.AddDays(1).AddHours(12);

    private void OnSearchInput(Syncfusion.Blazor.Inputs.InputEventArgs args)
    {
        // A null value becomes an empty search, and every search change returns to page 1 before
        // refiltering.
        _targetSearchText = args.Value ?? string.Empty;
        _currentPage = 1;
        FilterAndSortTargets();
    }

    /// <summary>
    /// FilterAndSortTargets reads _targetStatusFilter rather than args, so this relies on that
    /// field already holding the new choice.
    /// </summary>
    private void OnStatusFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string> args)
    {
        _currentPage = 1;
        FilterAndSortTargets();
    }

    private void OnSortFieldChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField> args) => FilterAndSortTargets();

    private void OnCardGroupByChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<TargetGroupByOption, TargetGroupByOption> args) => _targetGroupBy = args.Value;

    private void ToggleSortDirection()
    {
        _sortAscending = !_sortAscending;
        FilterAndSortTargets();
    }

    private Task OnPageChanged((int PageIndex, int NewPageSize) args)
    {
        // Takes both the page index and the page size from the pager. FilterAndSortTargets then
        // clamps the index if it exceeds the new page count.
        _currentPage = args.PageIndex;
        _pageSize = args.NewPageSize;
        FilterAndSortTargets();
        return Task.CompletedTask;
    }

    private string GetSortFieldDisplayName(ScheduledTargetSortField field) => field switch
    {
        ScheduledTargetSortField.Priority => localizer["Priority"],
        ScheduledTargetSortField.Name => localizer["Name"],
        ScheduledTargetSortField.Status => localizer["Status"],
        ScheduledTargetSortField.CreatedDate => localizer["CreatedDate"],
        _ => field.ToString()
    };

    private string GetCardGroupByDisplayName(TargetGroupByOption option) => option switch
    {
        TargetGroupByOption.None => localizer["NoGrouping"],
        _ => localizer[option.ToString()]
    };

    /// <summary>
    /// Descending is the highlighted state.
    /// </summary>
    private string GetSortDirectionButtonClass() => !_sortAscending ? "e-primary" : "e-outline";

    private string GetSortDirectionIcon() => _sortAscending ? "e-icons e-sorting-2" : "e-icons e-sorting-3";

    private void SetViewMode(string viewMode)
    {
        _targetViewMode = viewMode;
        FilterAndSortTargets();
    }

    private string GetViewModeButtonClass(string viewMode) =>
        "e-small px-3 py-1 text-xs font-medium rounded" + (_targetViewMode == viewMode ? " e-primary" : " e-outline");

    private void ToggleImagesVisibility() => _hideImages = !_hideImages;

    private string GetImageToggleButtonClass() => !_hideImages ? "e-small e-primary" : "e-small e-outline text-gray-600 dark:text-gray-300";

    private async Task OnShowChartsChanged(bool value)
    {
        _showCharts = value;
        // Persists the flag under the same key OnInitializedAsync reads at startup.
        await UserPreferenceService.SetPreferenceAsync(SchedulerTargetsShowChartsKey, value, true);
    }

    private async Task OnShowImagingPossibilitiesChanged(bool value)
    {
        _showImagingPossibilities = value;
        await UserPreferenceService.SetPreferenceAsync(SchedulerTargetsShowImagingPossibilitiesKey, value, true);
    }

    #endregion

    #region Selected client

    private string GetActiveControlTargetName() =>
        !string.IsNullOrWhiteSpace(_selectedClient?.CurrentTarget) ? _selectedClient!.CurrentTarget! : "No active target";

    private Guid? GetActiveControlTargetId() => _selectedClient?.CurrentTargetId;

    private int? GetCurrentTargetCompletedExposures() => _selectedClient?.ExposuresCompleted;

    private int? GetCurrentTargetPlannedExposures() => _selectedClient?.ExposuresPlanned;

    /// <summary>The newest finished command sent to the client from this page, as the card shows it.</summary>
    private Blazor.UI.RCL.Components.Client.SessionStatusCard.OperationResult? GetLastOperationResultForClient(Guid clientId)
    {
        // Picks the client's newest command by creation time. Only Completed counts as success.
        // The message falls back to the status name, and the time falls back to creation when
        // there is no completion time.
        var command = _lastCommandsByClient.Where(c => c.ClientLicenseId == clientId).OrderByDescending(c => c.CreatedAt).FirstOrDefault();
        if (command == null)
            return null;

        return new Blazor.UI.RCL.Components.Client.SessionStatusCard.OperationResult
        {
            Success = command.Status == RemoteCommandStatus.Completed,
            Type = command.CommandType.ToString(),
            Message = command.ResultMessage ?? command.Status.ToString(),
            Time = command.CompletedAt ?? command.CreatedAt
        };
    }

    private string? GetDisplayTimezone(ClientStatusDto client) =>
        _observatories.FirstOrDefault(o => o.Id == client.ObservatoryId)?.Timezone;

    /// <summary>Filter names the client's filter wheel reports that the equipment neither maps nor knows.</summary>
    private IReadOnlyList<string> GetSelectedClientMissingFilterMappings()
    {
        if (_selectedClient == null || _selectedEquipment == null)
            return Array.Empty<string>();

        // A filter name is reported only if it is not blank, is not in the equipment's name
        // mappings, and is not an ECameraFilter name ignoring case.
        return _selectedClient.FilterWheelFilters
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Where(name => !_selectedEquipment.FilterNameMappings.ContainsKey(name) && !Enum.TryParse<ECameraFilter>(name, true, out _))
            .ToList();
    }

    private async Task OpenSelectedClientFilterMappingDialog()
    {
        if (_filterMappingDialog != null && _selectedEquipment != null)
        {
            await _filterMappingDialog.ShowAsync(_selectedEquipment.Id, _selectedClient?.FilterWheelFilters, _selectedEquipment.NinaReportedFilterNames,
                _selectedClient?.SelectedFilter, _selectedClient?.CurrentFilter);
        }
    }

    /// <summary>Reads the equipment again, so the saved mappings clear the missing-mapping warning.</summary>
    private async Task HandleFilterMappingsSaved(Guid equipmentId)
    {
        // If the reload returns null, the old list is kept. If the id is not found, the old
        // selected equipment stays.
        _allEquipment = (await EquipmentService.GetAllEquipmentAsync())?.ToList() ?? _allEquipment;
        _selectedEquipment = _allEquipment.FirstOrDefault(e => e.Id == equipmentId) ?? _selectedEquipment;
    }

    private async Task RefreshSelectedClientSequenceStatusAsync(Guid clientId)
    {
        try
        {
            var snapshot = await RemoteCommandService.GetClientSequenceSnapshotAsync(clientId);
            if (snapshot != null)
                HandleSequenceSnapshotChanged(snapshot);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to refresh the sequence of {ClientId}", clientId);
        }
    }

    private void HandleSequenceSnapshotChanged(ClientStatusDto snapshot)
    {
        // Applies only to the client that is still selected. The snapshot's sequence fields are
        // copied into the selected client object, the file list only when the snapshot has one.
        // The name also goes into the override that GetLoadedSequenceName prefers until the next
        // client switch.
        if (_selectedClient == null || snapshot.ClientLicenseId != _selectedClient.ClientLicenseId)
            return;

        _selectedClient.SequenceTree = snapshot.SequenceTree;
        _selectedClient.SequenceName = snapshot.SequenceName;
        _selectedClient.IsSequenceRunning = snapshot.IsSequenceRunning;
        _selectedClient.AvailableSequenceFiles = snapshot.AvailableSequenceFiles ?? _selectedClient.AvailableSequenceFiles;
        _selectedClientLoadedSequenceNameOverride = snapshot.SequenceName;
    }

    private async Task OpenCurrentTargetInTree(Guid targetId)
    {
        // Focuses the target, switches the targets view to tree and opens the targets tab, which
        // reloads targets if the equipment changed.
        _focusedTargetId = targetId;
        _targetViewMode = "tree";
        await SetMobileControlTabAsync(MobileControlTabTargets);
    }

    private void EditCurrentTargetFromSessionStatus(Guid targetId)
    {
        var target = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        if (target != null)
            HandleEditTarget(target);
    }

    private async Task OnEquipmentCommandSent()
    {
        if (_selectedClientId.HasValue)
            await LoadCommandHistoryAsync(_selectedClientId.Value);
    }

    private async Task SendRemoteCommandAsync(RemoteCommandType commandType)
    {
        // Commands go only to the selected client and expire after 5 minutes.
        if (!_selectedClientId.HasValue)
            return;

        try
        {
            var command = await RemoteCommandService.SendCommandAsync(new CreateRemoteCommandDto
            {
                ClientLicenseId = _selectedClientId.Value,
                CommandType = commandType,
                ExpiresInMinutes = 5
            });
            // Appending the returned command lets GetLastOperationResultForClient show it before
            // the history is reloaded.
            if (command != null)
                _lastCommandsByClient.Add(command);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to send {Command}", commandType);
        }
    }

    /// <summary>
    /// Only the camera and telescope are checked. A null connection state counts as disconnected,
    /// so the button then offers Connect All.
    /// </summary>
    private bool AreAllDevicesConnected() =>
        _selectedClient != null &&
        _selectedClient.IsCameraConnected == true &&
        _selectedClient.IsTelescopeConnected == true;

    private string GetMobileConnectAllButtonLabel() => AreAllDevicesConnected() ? "Disconnect All" : "Connect All";

    private Task ToggleMobileConnectAllAsync() =>
        SendRemoteCommandAsync(AreAllDevicesConnected() ? RemoteCommandType.DisconnectAllDevices : RemoteCommandType.ConnectAllDevices);

    private async Task LoadCommandHistoryAsync(Guid clientId)
    {
        try
        {
            _commandHistory = await RemoteCommandService.GetCommandHistoryLiteAsync(clientId) ?? new List<RemoteCommandDto>();
            // Stores a copy of the history, so later appends by SendRemoteCommandAsync do not
            // change the history the panel lists.
            _lastCommandsByClient = _commandHistory.ToList();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load the command history of {ClientId}", clientId);
        }
    }

    private async Task OpenCommandHistoryDialog()
    {
        // Loads first and then shows, so the panel opens with fresh data. Without a client it
        // opens on whatever history is already held.
        if (_selectedClientId.HasValue)
            await LoadCommandHistoryAsync(_selectedClientId.Value);
        _commandHistoryDialogVisible = true;
    }

    private async Task OpenMobileNinaLogsDialog()
    {
        await RefreshMobileAlertsAsync();
        _mobileNinaLogsDialogVisible = true;
    }

    private async Task RefreshMobileAlertsAsync()
    {
        if (!_selectedClientId.HasValue)
            return;

        try
        {
            // Fetches up to MobileAlertLogTake entries and records which client they came from and
            // when. On failure the previous entries stay.
            _mobileAlertLogEntries = await SequencerLogService.GetClientLogsAsync(_selectedClientId.Value, take: MobileAlertLogTake) ?? new List<SequencerLogEntryDto>();
            _lastMobileAlertRefreshClientId = _selectedClientId;
            _lastMobileAlertRefreshUtc = DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load the logs of {ClientId}", _selectedClientId);
        }
    }

    /// <summary>Warnings and errors of the client's log that were not opened yet, newest first.</summary>
    private IEnumerable<MobileDashboardAlert> GetUnreadMobileAlerts() =>
        _mobileAlertLogEntries
            .Where(e => e.Level is SequencerLogLevel.Error or SequencerLogLevel.Warning)
            .Where(e => !_mobileAlertReadMarkers.ContainsKey(e.Id.ToString()))
            .OrderByDescending(e => e.Timestamp)
            .Select(e => new MobileDashboardAlert
            {
                Key = e.Id.ToString(),
                Timestamp = e.Timestamp,
                Tone = e.Level == SequencerLogLevel.Error ? "rose" : "amber",
                ChipLabel = string.IsNullOrWhiteSpace(e.TargetName) ? e.Level.ToString() : $"{e.Level}: {e.TargetName}",
                Message = e.Message ?? string.Empty
            });

    private Task ShowMobileAlertAsync(MobileDashboardAlert alert)
    {
        // Marking the key as read with the current time drops it from GetUnreadMobileAlerts, and
        // the alert opens in the alert panel.
        _mobileAlertReadMarkers[alert.Key] = DateTime.UtcNow;
        _activeMobileAlert = alert;
        _mobileAlertDialogVisible = true;
        return Task.CompletedTask;
    }

    #endregion
}
