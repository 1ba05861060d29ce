using Blazor.Model.SessionData;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.SplitButtons;

namespace Blazor.UI.RCL.Components.Pages.Scheduler
{
    public partial class SchedulerDashboard : ApplicationComponentBase
    {
        [SupplyParameterFromQuery(Name = "client")]
        public Guid? ClientId { get; set; }

        [SupplyParameterFromQuery(Name = "observatory")]
        public Guid? ObservatoryIdFromQuery { get; set; }

        [SupplyParameterFromQuery(Name = "equipment")]
        public Guid? EquipmentIdFromQuery { get; set; }

        /// <summary>
        /// Looks up by _selectedClientId on every access. It is null until client statuses have
        /// loaded.
        /// </summary>
        private ClientStatusDto? _selectedClient => _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == _selectedClientId);

        /// <summary>
        /// Shows "Observatory / Equipment" when both are found, one name when only one is found,
        /// and an empty string when neither is.
        /// </summary>
        private string GetClientObsEquipDisplay(ClientStatusDto client)
        {
            var observatory = _observatories.FirstOrDefault(o => o.Id == client.ObservatoryId);
            var equipment = _allEquipment.FirstOrDefault(e => e.Id == client.EquipmentId);
            if (observatory != null && equipment != null)
                return $"{observatory.Name} / {equipment.NameOfEquipment}";
            if (observatory != null)
                return observatory.Name;
            if (equipment != null)
                return equipment.NameOfEquipment;
            return "";
        }

        private Func<Guid, CapturedImageSummaryDto?> GetCapturedImagesSummaryFunc =>
            targetId => _capturedImagesSummaries.GetValueOrDefault(targetId);

        private Func<Guid, List<ImageHistoryItemDto>?> GetImageHistoryForTargetFunc =>
            targetId => _imageHistoryCache.GetValueOrDefault(targetId);


        private Func<ScheduledTargetDto, Shared.Model.DTO.DSO.DeepSkyObjectDto?> GetDSOForTargetFunc =>
            target => _dsoData.GetValueOrDefault(target.Id);

        private Func<ScheduledTargetDto, Shared.Model.DTO.Astro.BatchChartDataResponseDto?> GetChartDataForTargetFunc =>
            target => GetChartDataForTarget(target);


        private Func<ScheduledTargetDto, List<Shared.Services.Astronomy.DailyImagingPossibility>?> GetImagingPossibilitiesForTargetFunc =>
            target => _imagingPossibilitiesData.GetValueOrDefault(target.Id);

        private Func<Guid, bool> IsLoadingImagingPossibilitiesFunc =>
            targetId => _loadingImagingPossibilities.Contains(targetId);

        private Func<Guid, bool> ShouldShowLoadFullYearButtonFunc =>
            targetId => _showLoadFullYearButtons.Contains(targetId);

        private ObservatoryDto? _selectedObservatory => _observatories.FirstOrDefault(o => o.Id == _selectedObservatoryId);

        #region life cycle methods
        protected override void OnInitialized()
        {
            // Load from session storage when the cache is valid
            var sessionState = SessionData.SchedulerDashboardState;

            // All three conditions must hold to use the fast path, and OnInitializedAsync checks
            // the same three. If the two checks drift apart, the page could skip loading or load
            // twice.
            if (sessionState?.IsCacheValid == true &&
                sessionState.CachedObservatories?.Any() == true &&
                sessionState.CachedEquipment?.Any() == true)
            {
                // Session storage has valid data - use it immediately
                _loading = false;
                _observatories = sessionState.CachedObservatories;
                _allEquipment = sessionState.CachedEquipment;

                // Restore non-API data that should persist across tab navigation
                _clientStatuses = new List<ClientStatusDto>();
                _schedulerConfigurations = sessionState.CachedConfigurations ?? new List<SchedulerConfigurationDto>();
                _selectedClientId = sessionState.SelectedClientId;
                _selectedObservatoryId = sessionState.SelectedObservatoryId;
                _selectedEquipmentId = sessionState.SelectedEquipmentId;
                _selectedDate = sessionState.SelectedDate;
                // Tab index 1 is "schedule" and anything else is 0. SaveState writes back
                // "schedule" or "targets" to match.
                _selectedTabIndex = sessionState.ActiveTab == "schedule" ? 1 : 0;

                // Restore target list display state from session storage
                _targetSearchText = sessionState.TargetSearchText;
                _targetStatusFilter = sessionState.TargetStatusFilter;
                _viewMode = sessionState.ViewMode ?? "normal";
                _hideImages = sessionState.HideImages;

                // Generate filtered equipment for the selected observatory
                if (_selectedObservatoryId.HasValue)
                {
                    var observatory = _observatories.FirstOrDefault(o => o.Id == _selectedObservatoryId.Value);
                    if (observatory != null)
                    {
                        // An observatory with no AssignedEquipment gives an empty equipment list.
                        var assignedEquipmentIds = observatory.AssignedEquipment?.Select(e => e.Id).ToList() ?? new List<Guid>();
                        _filteredEquipment = _allEquipment.Where(e => assignedEquipmentIds.Contains(e.Id)).ToList();
                    }
                }

                // Check if we have CACHED targets that match current observatory/equipment
                // IMPORTANT: We use CachedTargets only, not _allTargets, because _allTargets may contain
                // targets from a different observatory that were loaded previously
                if (sessionState.AreCachedTargetsValid(_selectedObservatoryId, _selectedEquipmentId) &&
                    sessionState.CachedTargets != null)
                {
                    _allTargets = sessionState.CachedTargets;
                    FilterScheduledTargets();
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            var sessionState = SessionData.SchedulerDashboardState;
            var hasCompleteSessionData = sessionState?.IsCacheValid == true &&
                                         sessionState.CachedObservatories?.Any() == true &&
                                         sessionState.CachedEquipment?.Any() == true;

            // Load user preferences (non-blocking)
            var showChartsTask = UserPreferenceService.GetPreferenceAsync<bool>(ShowChartsKey, true);
            var showImagingTask = UserPreferenceService.GetPreferenceAsync<bool>(ShowImagingPossibilitiesKey, true);
            var viewModeTask = UserPreferenceService.GetPreferenceAsync<string>(ViewModeKey, "normal");
            var hideImagesTask = UserPreferenceService.GetPreferenceAsync<bool>(HideImagesKey, false);

            if (hasCompleteSessionData)
            {
                // Session storage has complete data - load UI preferences and refresh client statuses
                var clientStatusTask = RemoteCommandService.GetClientsStatusLiteAsync();

                // The preference reads and the client status call run at once. Results are read
                // only after WhenAll, so .Result does not block.
                await Task.WhenAll(showChartsTask, showImagingTask, viewModeTask, hideImagesTask, clientStatusTask);

                _clientStatuses = clientStatusTask.Result ?? new List<ClientStatusDto>();
                _showCharts = showChartsTask.Result;
                _showImagingPossibilities = showImagingTask.Result;
                // These preference values replace the view mode and image setting restored from
                // the session in OnInitialized.
                _viewMode = viewModeTask.Result;
                _hideImages = hideImagesTask.Result;

                // Load targets only if not already restored from cache in OnInitialized
                // This prevents redundant API calls on tab navigation
                if (_allTargets.Count == 0 && _selectedEquipmentId.HasValue)
                {
                    await LoadTargetsAsync();
                    FilterScheduledTargets();
                }
            }
            else
            {
                // No session storage - load full data from backend
                var loadDataTask = LoadDataAsync();
                await Task.WhenAll(showChartsTask, showImagingTask, viewModeTask, hideImagesTask, loadDataTask);

                _showCharts = showChartsTask.Result;
                _showImagingPossibilities = showImagingTask.Result;
                _viewMode = viewModeTask.Result;
                _hideImages = hideImagesTask.Result;

                // Restore all state (observatory, equipment, targets, etc.)
                await RestoreStateAsync();
            }

            // Mark initial load as complete to allow query parameter handling
            _initialLoadComplete = true;
        }

        protected override async Task OnParametersSetAsync()
        {
            // Handle re-navigation with new query parameters (for SignalR UI)
            // Only apply if initial load is complete and query params have changed
            if (_initialLoadComplete && 
                (ObservatoryIdFromQuery != _lastAppliedObservatoryQuery || 
                 EquipmentIdFromQuery != _lastAppliedEquipmentQuery))
            {
                Console.WriteLine($"OnParametersSetAsync: Query params changed - ObsQuery={ObservatoryIdFromQuery}, EqQuery={EquipmentIdFromQuery}");
                await ApplyQueryParameters();
            }
        }
        #endregion

        private async Task ApplyQueryParameters()
        {
            // Apply query parameters from URL
            if (ObservatoryIdFromQuery.HasValue && _observatories.Any(o => o.Id == ObservatoryIdFromQuery.Value))
            {
                Console.WriteLine($"ApplyQueryParameters: Setting Observatory={ObservatoryIdFromQuery}");
                _selectedObservatoryId = ObservatoryIdFromQuery.Value;
                _lastAppliedObservatoryQuery = ObservatoryIdFromQuery;
                await FilterEquipmentByObservatory();

                // Equipment is checked against the filtered list, so it must belong to the
                // observatory just selected. Otherwise the equipment selection stays as it was.
                if (EquipmentIdFromQuery.HasValue && _filteredEquipment.Any(e => e.Id == EquipmentIdFromQuery.Value))
                {
                    Console.WriteLine($"ApplyQueryParameters: Setting Equipment={EquipmentIdFromQuery}");
                    _selectedEquipmentId = EquipmentIdFromQuery.Value;
                    _lastAppliedEquipmentQuery = EquipmentIdFromQuery;
                    await LoadTargetsAsync();
                    FilterScheduledTargets();
                }

                // If coming from client sessions (clientId present), switch to schedule tab
                if (ClientId.HasValue)
                {
                    _selectedTabIndex = 1;
                }

                // Save state for persistence
                SaveState();
                StateHasChanged();
            }
        }

        private async Task RestoreStateAsync()
        {
            // A client ID in the query means the user arrived from client sessions, so the
            // schedule tab is shown.
            var fromClientClick = ClientId.HasValue;

            Console.WriteLine($"RestoreStateAsync: ClientId={ClientId}, ObsQuery={ObservatoryIdFromQuery}, EqQuery={EquipmentIdFromQuery}");
            Console.WriteLine($"Available observatories: {string.Join(", ", _observatories.Select(o => o.Id))}");

            // If query parameters are provided, use them instead of session storage
            if (ObservatoryIdFromQuery.HasValue && _observatories.Any(o => o.Id == ObservatoryIdFromQuery.Value))
            {
                Console.WriteLine($"Applying query params: Observatory={ObservatoryIdFromQuery}, Equipment={EquipmentIdFromQuery}, Client={ClientId}");

                _selectedObservatoryId = ObservatoryIdFromQuery.Value;
                _lastAppliedObservatoryQuery = ObservatoryIdFromQuery;
                await FilterEquipmentByObservatory();

                if (EquipmentIdFromQuery.HasValue && _filteredEquipment.Any(e => e.Id == EquipmentIdFromQuery.Value))
                {
                    _selectedEquipmentId = EquipmentIdFromQuery.Value;
                    _lastAppliedEquipmentQuery = EquipmentIdFromQuery;
                    await LoadTargetsAsync();
                    FilterScheduledTargets();
                }

                // If coming from client sessions (clientId present), switch to schedule tab
                if (fromClientClick)
                {
                    _selectedTabIndex = 1;
                }

                SaveState(); // Save the new state
                await InvokeAsync(StateHasChanged);
                return;
            }

            // If we have a clientId but no observatory/equipment, switch to schedule tab
            // so the user sees the schedule for the client's observatory/equipment
            if (fromClientClick)
            {
                _selectedTabIndex = 1;
                await InvokeAsync(StateHasChanged);
            }

            var state = SessionData.SchedulerDashboardState;
            // Without saved state, a single observatory is chosen automatically. Equipment is
            // still left for the user to pick.
            if (state == null)
            {
                // If no state and there's only one observatory, consider selecting it
                if (_observatories.Count == 1 && !_selectedObservatoryId.HasValue)
                {
                    _selectedObservatoryId = _observatories.First().Id;
                    await FilterEquipmentByObservatory();
                }
                return;
            }

            // Restore state
            if (state.SelectedObservatoryId.HasValue)
            {
                _selectedObservatoryId = state.SelectedObservatoryId;
            }

            // Store the equipment ID to restore after filtering
            var restoredEquipmentId = state.SelectedEquipmentId;
            _selectedDate = state.SelectedDate;

            _selectedTabIndex = state.ActiveTab == "schedule" ? 1 : 0;

            // Restore target list display state
            _targetSearchText = state.TargetSearchText;
            // An unknown or missing sort field name falls back to Priority.
            _currentSortField = Enum.TryParse<ScheduledTargetSortField>(state.CurrentSortField, out var sortField) ? sortField : ScheduledTargetSortField.Priority;
            _sortAscending = state.SortAscending;
            _targetStatusFilter = state.TargetStatusFilter;
            _currentPage = state.CurrentPage;
            _pageSize = state.PageSize;
            _weatherExpanded = state.WeatherExpanded;
            _viewMode = state.ViewMode ?? "normal";
            _hideImages = state.HideImages;

            Console.WriteLine($"Restored Scheduler Dashboard state: Observatory={_selectedObservatoryId}, Equipment={restoredEquipmentId}, Date={_selectedDate}, Tab={_selectedTabIndex}");

            // Filter equipment for the observatory
            if (_selectedObservatoryId.HasValue)
            {
                Console.WriteLine($"Filtering equipment for observatory: {_selectedObservatoryId}");
                await FilterEquipmentByObservatory();

                Console.WriteLine($"After filtering - Equipment count: {_filteredEquipment.Count}");

                // Restore equipment selection if it exists in the filtered list
                if (restoredEquipmentId.HasValue)
                {
                    // A saved equipment ID that is no longer assigned to the observatory is
                    // cleared rather than used. This avoids loading targets for a mismatched pair.
                    if (_filteredEquipment.Any(e => e.Id == restoredEquipmentId.Value))
                    {
                        _selectedEquipmentId = restoredEquipmentId.Value;
                        Console.WriteLine($"Successfully restored equipment: {_selectedEquipmentId}");

                        // Load targets for the restored equipment
                        await LoadTargetsAsync();
                        FilterScheduledTargets();
                    }
                    else
                    {
                        Console.WriteLine($"Restored equipment {restoredEquipmentId} not in filtered list - clearing selection");
                        _selectedEquipmentId = null; // Clear invalid selection
                    }
                }
                else if (!_selectedEquipmentId.HasValue)
                {
                    // Don't auto-select equipment - let user choose to avoid unnecessary data loading
                    // The scheduled sessions will be loaded only when user actually selects equipment
                    Console.WriteLine("No equipment selected after filtering - sessions not loaded");
                }
            }
        }

        /// <summary>
        /// Builds a fresh state object each time and replaces the stored one, so every field is
        /// written on every save. Cached collections and the targets' observatory/equipment tags
        /// fall back to the previous state when the page's lists are empty, which keeps a good
        /// cache from being wiped by an empty view.
        /// </summary>
        private void SaveState()
        {
            var existingState = SessionData.SchedulerDashboardState;

            var sessionState = new SchedulerDashboardState
            {
                SelectedClientId = _selectedClientId,
                SelectedObservatoryId = _selectedObservatoryId,
                SelectedEquipmentId = _selectedEquipmentId,
                SelectedDate = _selectedDate,
                ActiveTab = _selectedTabIndex == 1 ? "schedule" : "targets",

                // Save target list display state for session persistence
                TargetSearchText = _targetSearchText,
                CurrentSortField = _currentSortField.ToString(),
                SortAscending = _sortAscending,
                TargetStatusFilter = _targetStatusFilter,
                CurrentPage = _currentPage,
                PageSize = _pageSize,
                WeatherExpanded = _weatherExpanded,
                ViewMode = _viewMode,
                HideImages = _hideImages,
                LastUpdated = DateTime.UtcNow,

                // Cache API data for session persistence
                // Use existing cache if collections are empty (collection tabs don't load this data)
                CachedObservatories = _observatories.Any() ? _observatories : existingState?.CachedObservatories,
                CachedEquipment = _allEquipment.Any() ? _allEquipment : existingState?.CachedEquipment,
                CachedConfigurations = _schedulerConfigurations.Any() ? _schedulerConfigurations : existingState?.CachedConfigurations,

                // CRITICAL: Track observatory/equipment for targets to prevent showing wrong observatory's targets
                CachedTargets = _allTargets.Any() ? _allTargets : existingState?.CachedTargets,
                CachedTargetsObservatoryId = _allTargets.Any() ? _selectedObservatoryId : existingState?.CachedTargetsObservatoryId,
                CachedTargetsEquipmentId = _allTargets.Any() ? _selectedEquipmentId : existingState?.CachedTargetsEquipmentId,

                DataCacheTime = existingState?.DataCacheTime ?? DateTime.UtcNow
            };

            // Store the state within SessionData
            SessionData.SchedulerDashboardState = sessionState;
        }
    }
}
