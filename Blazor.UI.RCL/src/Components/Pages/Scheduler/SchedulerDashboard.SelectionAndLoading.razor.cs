/*
 * Keeps the scheduler dashboard's client, observatory, equipment and date selections in step and
 * loads the scheduled targets that match them. Selection handlers and the session-restore path
 * write the shared _selected… ids. FilterEquipmentByObservatory then narrows the equipment list
 * and may clear or auto-pick the equipment id. LoadTargetsAsync fetches targets and templates for
 * the chosen pair, and FilterScheduledTargets narrows them for display. The equipment filter has
 * to run before any target load, because it can change the equipment id that the load and the
 * cache checks read. SaveState runs after most selection changes. Safety data, chart data and
 * imaging possibilities are started as background tasks that no caller awaits.
 */
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Schedule;
using Blazor.Model;
using ChangeEventArgs = Syncfusion.Blazor.DropDowns.ChangeEventArgs<System.Nullable<System.Guid>, Shared.Model.DTO.Settings.ObservatoryDto>;
using ChangeEventArgs2 = Syncfusion.Blazor.DropDowns.ChangeEventArgs<System.Nullable<System.Guid>, Shared.Model.DTO.Settings.EquipmentDto>;
using ChangeEventArgs3 = Syncfusion.Blazor.Calendars.ChangedEventArgs<System.Nullable<System.DateTime>>;
using ClientStatusDto = Shared.Model.DTO.Client.ClientStatusDto;
using ChangeEventArgs4 = Syncfusion.Blazor.DropDowns.ChangeEventArgs<System.Nullable<System.Guid>, Shared.Model.DTO.Client.ClientStatusDto>;
using ChangeEventArgs5 = Syncfusion.Blazor.DropDowns.ChangeEventArgs<System.Nullable<System.Guid>, Shared.Model.DTO.Client.ClientStatusDto>;

namespace Blazor.UI.RCL.Components.Pages.Scheduler
    {
    public partial class SchedulerDashboard : ApplicationComponentBase
        {
        #region Session State Restoration

        /// <summary>
        /// Restore state from SessionData
        /// </summary>
        private async Task RestoreStateFromCacheAsync()
            {
            // A missing snapshot returns at once, leaving every field as it was, including
            // _loading.
            var state = SessionData.SchedulerDashboardState;
            if (state == null) return;

            _selectedClientId = state.SelectedClientId;
            _selectedObservatoryId = state.SelectedObservatoryId;
            _selectedEquipmentId = state.SelectedEquipmentId;
            _selectedDate = state.SelectedDate;
            // Only the exact string "schedule" selects tab 1; null or any other value gives tab 0.
            _selectedTabIndex = state.ActiveTab == "schedule" ? 1 : 0;
            _targetSearchText = state.TargetSearchText;
            // The sort field is stored as text; a null or unknown name such as "Foo" fails
            // TryParse and falls back to sorting by Name.
            _currentSortField = Enum.TryParse<ScheduledTargetSortField>(state.CurrentSortField, out var sf) ? sf : ScheduledTargetSortField.Name;
            _sortAscending = state.SortAscending;
            _targetStatusFilter = state.TargetStatusFilter;
            _currentPage = state.CurrentPage;
            _pageSize = state.PageSize;
            _weatherExpanded = state.WeatherExpanded;
            // A snapshot without a view mode falls back to "normal".
            _viewMode = state.ViewMode ?? "normal";
            _hideImages = state.HideImages;

            if (_selectedObservatoryId.HasValue)
                {
                // This runs before the cache check because it may clear an equipment id the
                // observatory no longer lists, or auto-select a lone piece of equipment and load
                // its targets, so the check below sees the corrected id.
                await FilterEquipmentByObservatory();

                // Cached targets are reused only when the snapshot vouches for the current
                // observatory/equipment pair and actually holds a list; otherwise targets are
                // fetched if equipment is selected, and with no equipment _allTargets keeps
                // whatever it held.
                if (state.AreCachedTargetsValid(_selectedObservatoryId, _selectedEquipmentId) && state.CachedTargets != null)
                    {
                    _allTargets = state.CachedTargets;
                    FilterScheduledTargets();
                    }
                else if (_selectedEquipmentId.HasValue)
                    {
                    await LoadTargetsAsync();
                    // LoadTargetsAsync filters on success, but it returns early when it skips or
                    // fails, so filtering again here still refreshes the displayed list.
                    FilterScheduledTargets();
                    }
                }

            // This is reached only when a snapshot existed, so the early return above is the only
            // path that leaves _loading set.
            _loading = false;
            }

        #endregion

        #region Selection Event Handlers

        /// <summary>
        /// Re-selecting the current observatory does nothing. A new one clears the equipment first,
        /// so the filter below can auto-select when exactly one item fits; otherwise no targets
        /// load until equipment is chosen.
        /// </summary>
        private async Task OnObservatoryChanged(ChangeEventArgs args)
            {
            if (_selectedObservatoryId != args.Value)
                {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                Console.WriteLine($"[PERF] OnObservatoryChanged START - new value: {args.Value}");

                _selectedObservatoryId = args.Value;
                _selectedEquipmentId = null;
                await FilterEquipmentByObservatory();
                // UI is now interactive - cached data stays visible
                SaveState(); // Save when observatory changes
                Console.WriteLine($"[PERF] OnObservatoryChanged END - Total: {sw.ElapsedMilliseconds}ms");
                }
            }

        /// <summary>
        /// Builds _filteredEquipment from the observatory's AssignedEquipment ids matched against
        /// _allEquipment. For example, assigned {A, B} and all equipment {A, C} leave just A, which
        /// is then auto-selected and its targets loaded. An observatory id not found in
        /// _observatories leaves the list and selection untouched.
        /// </summary>
        private async Task FilterEquipmentByObservatory()
            {
            if (_selectedObservatoryId.HasValue)
                {
                var observatory = _observatories.FirstOrDefault(o => o.Id == _selectedObservatoryId.Value);
                if (observatory is not null)
                    {
                    var assignedEquipmentIds = observatory.AssignedEquipment.Select(e => e.Id).ToList();
                    _filteredEquipment = _allEquipment.Where(e => assignedEquipmentIds.Contains(e.Id)).ToList();

                    // Clear equipment selection if current equipment is not compatible with new observatory
                    if (_selectedEquipmentId.HasValue && !_filteredEquipment.Any(e => e.Id == _selectedEquipmentId.Value))
                        {
                        // Any stale id is dropped before the single-option check, so a lone
                        // compatible item can replace it.
                        _selectedEquipmentId = null;
                        }

                    // Auto-select equipment if only one option is available
                    if (_filteredEquipment.Count == 1 && !_selectedEquipmentId.HasValue)
                        {
                        // The auto-pick only happens when nothing is already selected, so an
                        // explicit compatible choice is never overridden.
                        _selectedEquipmentId = _filteredEquipment.First().Id;
                        Console.WriteLine($"Auto-selected equipment: {_selectedEquipmentId}");
                        // This branch does its own load, filter and save because the callers do
                        // not load targets after filtering equipment.
                        await LoadTargetsAsync();
                        FilterScheduledTargets();
                        SaveState();
                        }
                    }
                }
            else
                {
                // With no observatory the list is emptied in place; _selectedEquipmentId itself is
                // not touched here.
                _filteredEquipment.Clear();
                }
            }

        /// <summary>
        /// A changed equipment id always misses LoadTargetsAsync's same-pair skip, so targets are
        /// refetched. If the new value is null, the load returns at once and FilterScheduledTargets
        /// empties the displayed list.
        /// </summary>
        private async Task OnEquipmentChanged(ChangeEventArgs2 args)
            {
            if (_selectedEquipmentId != args.Value)
                {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                Console.WriteLine($"[PERF] OnEquipmentChanged START - new value: {args.Value}");

                _selectedEquipmentId = args.Value;
                // Nulling the templates makes LoadTargetsAsync fetch them for the new equipment
                // instead of reusing the previous equipment's set.
                _schedulerTargetTemplates = null; // Reset templates to reload for new equipment
                await LoadTargetsAsync();
                // UI is now interactive - cached data stays visible
                FilterScheduledTargets();
                SaveState(); // Save when equipment changes
                Console.WriteLine($"[PERF] OnEquipmentChanged END - Total: {sw.ElapsedMilliseconds}ms");
                }
            }

        #endregion

        #region Client Selection (for Client Config Dropdown)

        /// <summary>
        /// Returns utility CSS classes for a client button, highlighted in blue only when its id
        /// equals the selected one; a null selection matches no client.
        /// </summary>
        private string GetClientButtonClass(Guid clientId)
            {
            var baseClass = "px-3 py-2 rounded-lg font-medium text-sm transition-all duration-200 flex items-center";
            if (_selectedClientId == clientId)
                return $"{baseClass} bg-blue-600 text-white shadow-sm";
            return $"{baseClass} bg-white dark:bg-gray-700 text-gray-700 dark:text-gray-200 hover:bg-gray-100 dark:hover:bg-gray-600 border border-gray-200 dark:border-gray-600";
            }

        /// <summary>
        /// Same highlight rule as the button classes, in a smaller rounded pill style.
        /// </summary>
        private string GetClientPillClass(Guid clientId)
            {
            var baseClass = "px-2 py-1 rounded-full text-xs font-medium transition-all duration-200 flex items-center gap-1.5";
            if (_selectedClientId == clientId)
                return $"{baseClass} bg-blue-600 text-white shadow-sm";
            return $"{baseClass} bg-white dark:bg-gray-700 text-gray-600 dark:text-gray-300 hover:bg-gray-100 dark:hover:bg-gray-600 border border-gray-200 dark:border-gray-600";
            }

        /// <summary>
        /// Re-selecting the current client returns at once. Otherwise the configuration and
        /// resolved observatory/equipment are cleared and rendered before the await, so stale
        /// details are not shown while the new configuration loads.
        /// </summary>
        private async Task SelectClientAsync(Guid clientId)
            {
            if (_selectedClientId == clientId) return;

            _selectedClientId = clientId;
            // Clear previous configuration
            _selectedClientConfiguration = null;
            _selectedClientDefaultSchedulerConfigId = null;

            // Clear previous observatory/equipment
            _rcSelectedObservatory = null;
            _rcSelectedEquipment = null;

            // Clearing _selectedClientConfiguration beforehand also defeats
            // LoadClientObservatoryEquipment's same-client skip, so the configuration is always
            // fetched again here.
            StateHasChanged();

            // Load configuration to get observatory and equipment (FAST - check config FIRST)
            await LoadClientObservatoryEquipment(clientId);

            // Then update LEGACY filter dropdowns WITHOUT triggering their handlers (which load full night preview)
            var clientStatus = _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == clientId);
            // A client with no status entry leaves the legacy observatory and equipment ids as
            // they were.
            if (clientStatus is not null)
                {
                // These ids are copied straight from the status and may be null; the equipment
                // filter below may still clear or replace the equipment id.
                _selectedObservatoryId = clientStatus.ObservatoryId;
                _selectedEquipmentId = clientStatus.EquipmentId;

                // Filter equipment for legacy dropdown
                if (_selectedObservatoryId.HasValue)
                    {
                    await FilterEquipmentByObservatory();
                    }

                // ⚠️ DO NOT call OnObservatoryChanged/OnEquipmentChanged here - they load full night preview!
                // The client configuration provides minimal metadata.
                // THEN start loading target safety data in the background (only if config loaded)
                if (_selectedObservatoryId.HasValue && _selectedEquipmentId.HasValue)
                {
                    // Fire-and-forget: the handler carries on and saves state without waiting for
                    // the safety data.
                    _ = Task.Run(async () => await LoadTargetSafetyDataAsync());
                }
                }

            // If night preview is already open, refresh it for the new context
            if (_rcNightPreview is not null && _rcSelectedObservatory is not null && _rcSelectedEquipment is not null)
            {
                // Uses the observatory and equipment objects resolved by
                // LoadClientObservatoryEquipment, so the open preview is refreshed only when both
                // were found.
                _ = Task.Run(async () => await _rcNightPreview.RefreshForContextAsync(_rcSelectedObservatory, _rcSelectedEquipment, _selectedClientId));
            }

            SaveState(); // Save when client changes
            }

        /// <summary>
        /// Dropdown version of SelectClientAsync with a nullable value. A real client follows the
        /// same order: clear, render, load configuration, copy legacy ids, filter equipment, then
        /// start background work. Choosing "None" clears both the resolved objects and the legacy
        /// ids. This handler calls SaveState on neither path.
        /// </summary>
        private async Task OnClientChanged(ChangeEventArgs4 args)
            {
            if (_selectedClientId != args.Value)
                {
                _selectedClientId = args.Value;

                // Clear previous configuration
                _selectedClientConfiguration = null;
                _selectedClientDefaultSchedulerConfigId = null;

                // Clear previous observatory/equipment
                _rcSelectedObservatory = null;
                _rcSelectedEquipment = null;

                StateHasChanged();

                // Load config FIRST (fast - gets observatory/equipment from config)
                if (_selectedClientId.HasValue)
                    {
                    // The configuration is cleared above, so this always fetches rather than
                    // hitting the same-client skip.
                    await LoadClientObservatoryEquipment(_selectedClientId.Value);

                    // Then update LEGACY filter dropdowns WITHOUT triggering their handlers (which load full night preview)
                    var clientStatus = _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == _selectedClientId.Value);
                    if (clientStatus is not null)
                        {
                        _selectedObservatoryId = clientStatus.ObservatoryId;
                        _selectedEquipmentId = clientStatus.EquipmentId;

                        // Filter equipment for legacy dropdown
                        if (_selectedObservatoryId.HasValue)
                            {
                            await FilterEquipmentByObservatory();
                            }

                        // ⚠️ DO NOT call OnObservatoryChanged/OnEquipmentChanged here - they load full night preview!
                        // The client configuration provides minimal metadata.
                        // THEN start loading target safety data in the background (only if config loaded)
                        if (_selectedObservatoryId.HasValue && _selectedEquipmentId.HasValue)
                        {
                            // Started only when both ids are known, since the safety data needs an
                            // observatory and equipment pair.
                            _ = Task.Run(async () => await LoadTargetSafetyDataAsync());
                        }
                        }

                    // If night preview is already open, refresh it for the new context
                    if (_rcNightPreview is not null && _rcSelectedObservatory is not null && _rcSelectedEquipment is not null)
                    {
                        // Runs in the background with the values resolved just above; an
                        // unresolved observatory or equipment skips the refresh.
                        _ = Task.Run(async () => await _rcNightPreview.RefreshForContextAsync(_rcSelectedObservatory, _rcSelectedEquipment, _selectedClientId));
                    }
                    }
                else
                    {
                    // Clear all when "None" selected
                    _rcSelectedObservatory = null;
                    _rcSelectedEquipment = null;
                    _selectedObservatoryId = null;
                    _selectedEquipmentId = null;
                    }
                }
            }

        /// <summary>
        /// Targets-tab client picker. It resolves observatory and equipment objects directly from
        /// the status lists and does not fetch the client configuration. A client missing from
        /// _clientStatuses changes only _selectedClientId and saves nothing. Clearing the choice
        /// also empties every target list. Any real change ends with one StateHasChanged.
        /// </summary>
        private async Task OnTargetsTabClientChanged(ChangeEventArgs5 args)
            {
            if (_selectedClientId != args.Value)
                {
                _selectedClientId = args.Value;

                // Set observatory/equipment from the selected client
                if (args.Value.HasValue)
                    {
                    var client = _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == args.Value.Value);
                    if (client is not null)
                        {
                        _selectedObservatoryId = client.ObservatoryId;
                        _selectedEquipmentId = client.EquipmentId;

                        // Either lookup yields null when the status id is null or not in the
                        // loaded lists.
                        _rcSelectedObservatory = _observatories.FirstOrDefault(o => o.Id == client.ObservatoryId);
                        _rcSelectedEquipment = _allEquipment.FirstOrDefault(e => e.Id == client.EquipmentId);

                        // Filter equipment based on observatory
                        if (_selectedObservatoryId.HasValue)
                            {
                            // This may clear the equipment id copied above if that observatory
                            // does not list it, which then stops the safety-data load below.
                            await FilterEquipmentByObservatory();
                            }

                        // Start loading target safety data in the background
                        if (_selectedObservatoryId.HasValue && _selectedEquipmentId.HasValue)
                            {
                            _ = Task.Run(async () => await LoadTargetSafetyDataAsync());
                            }

                        SaveState(); // Save when client changes
                        }
                    }
                else
                    {
                    _selectedObservatoryId = null;
                    _selectedEquipmentId = null;
                    _rcSelectedObservatory = null;
                    _rcSelectedEquipment = null;
                    // The lists are emptied in place rather than replaced.
                    _allTargets.Clear();
                    _filteredScheduledTargets.Clear();
                    _displayedTargets.Clear();
                    }

                StateHasChanged();
                }
            }

        /// <summary>
        /// Resolves the client's observatory and equipment objects and loads its configuration.
        /// Repeat calls for the same client return early once a configuration is held, unless
        /// forceReload is set. Status values take priority, and the configuration fills only what
        /// the status left null. For example, a status whose equipment id is null keeps its
        /// observatory and takes the equipment from config.EquipmentId.
        /// </summary>
        private async Task LoadClientObservatoryEquipment(Guid clientId, bool forceReload = false)
            {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            Console.WriteLine($"[SchedulerDash] LoadClientObservatoryEquipment START for client {clientId}");

            // Skip reload if already loaded for this client (unless forced)
            if (!forceReload && _lastLoadedClientId == clientId && _selectedClientConfiguration is not null)
            {
                Console.WriteLine($"[SchedulerDash] SKIPPED - already loaded. Took {sw.ElapsedMilliseconds}ms");
                return;
            }

            try
                {
                // Get client from status first
                var clientStatus = _clientStatuses.FirstOrDefault(c => c.ClientLicenseId == clientId);
                // Without a status entry, the resolved fields keep whatever the caller left, which
                // for every caller in this file is null.
                if (clientStatus is not null)
                    {
                    // Client is running - use ObservatoryId and EquipmentId from status
                    // Set observatory first (equipment may need it)
                    var newObservatory = _observatories.FirstOrDefault(o => o.Id == clientStatus.ObservatoryId);
                    var newEquipment = _allEquipment.FirstOrDefault(e => e.Id == clientStatus.EquipmentId);

                    // Only update if different to minimize re-renders
                    if (_rcSelectedObservatory?.Id != newObservatory?.Id)
                    {
                        _rcSelectedObservatory = newObservatory;
                    }
                    if (_rcSelectedEquipment?.Id != newEquipment?.Id)
                    {
                        _rcSelectedEquipment = newEquipment;
                    }
                    }

                Console.WriteLine($"[SchedulerDash] Local obs/equip lookup took {sw.ElapsedMilliseconds}ms");

                // Also load the full client configuration
                var config = await ClientConfigService.GetConfigurationByLicenseAsync(clientId);
                Console.WriteLine($"[SchedulerDash] API call completed in {sw.ElapsedMilliseconds}ms");

                if (config is not null)
                    {
                    // The default scheduler configuration id is copied alongside, so both fields
                    // always describe the same client.
                    _selectedClientConfiguration = config;
                    _selectedClientDefaultSchedulerConfigId = config.DefaultSchedulerConfigurationId;

                    // If observatory/equipment weren't found from status, use config values
                    if (_rcSelectedObservatory is null)
                        {
                        var configObservatory = _observatories.FirstOrDefault(o => o.Id == config.ObservatoryId);
                        // The field is null in this branch, so the assignment happens whenever the
                        // configuration's observatory exists in _observatories.
                        if (_rcSelectedObservatory?.Id != configObservatory?.Id)
                        {
                            _rcSelectedObservatory = configObservatory;
                        }
                        }

                    if (_rcSelectedEquipment is null)
                        {
                        var configEquipment = _allEquipment.FirstOrDefault(e => e.Id == config.EquipmentId);
                        if (_rcSelectedEquipment?.Id != configEquipment?.Id)
                        {
                            _rcSelectedEquipment = configEquipment;
                        }
                        }
                    }
                else
                    {
                    // Clear when no config available
                    _selectedClientConfiguration = null;
                    _selectedClientDefaultSchedulerConfigId = null;
                    }

                // Mark as loaded for this client
                _lastLoadedClientId = clientId;
                Console.WriteLine($"[SchedulerDash] LoadClientObservatoryEquipment DONE. Total: {sw.ElapsedMilliseconds}ms");
                }
            catch (Exception ex)
                {
                // On failure _lastLoadedClientId is not updated, and all four client-specific
                // fields are cleared so nothing from a half-finished load remains.
                Console.WriteLine($"[SchedulerDash] LoadClientObservatoryEquipment ERROR after {sw.ElapsedMilliseconds}ms: {ex.Message}");
                Logger.LogWarning(ex, "Failed to load client configuration for client {ClientId}", clientId);
                // Clear client-specific configuration on error
                _rcSelectedObservatory = null;
                _rcSelectedEquipment = null;
                _selectedClientConfiguration = null;
                _selectedClientDefaultSchedulerConfigId = null;
                }
            }

        /// <summary>
        /// A new date is only stored and saved; no targets are reloaded here.
        /// </summary>
        private async Task OnDateChanged(ChangeEventArgs3 args)
            {
            if (_selectedDate != args.Value)
                {
                _selectedDate = args.Value;
                SaveState(); // Save when date changes
                }
            }

        #endregion

        #region Data Loading

        /// <summary>
        /// Requires both ids and otherwise returns without touching any state. It skips when the
        /// same pair was last loaded and _allTargets is non-empty, so an empty result is always
        /// refetched. Targets are fetched by observatory, and templates by equipment in parallel.
        /// _lastLoaded… ids are updated only when the whole sequence succeeds.
        /// </summary>
        private async Task LoadTargetsAsync(bool forceReload = false)
        {
            if (!_selectedObservatoryId.HasValue || !_selectedEquipmentId.HasValue)
                return;

            // Skip if already loaded for same observatory/equipment (unless forced)
            if (!forceReload &&
                _lastLoadedObservatoryId == _selectedObservatoryId &&
                _lastLoadedEquipmentId == _selectedEquipmentId &&
                _allTargets.Any())
            {
                Console.WriteLine($"[PERF] LoadTargetsAsync SKIPPED - data already loaded for Obs={_selectedObservatoryId}, Equip={_selectedEquipmentId}");
                return;
            }

            _loadingTargets = true;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            Console.WriteLine($"[PERF] LoadTargetsAsync START - Obs={_selectedObservatoryId}, Equip={_selectedEquipmentId}");

            try
            {
                var targetsSw = System.Diagnostics.Stopwatch.StartNew();

                // Loading targets with optimized API (single call loads all)
                Console.WriteLine("[PERF] Starting GetScheduledTargetsAsync...");
                // The request is per observatory only; the equipment match happens locally in
                // FilterScheduledTargets.
                var targetsTask = TargetService.GetScheduledTargetsByObservatoryAsync(_selectedObservatoryId.Value, includeCapturedImagesSummary: true);

                // Load templates in parallel
                var shouldLoadTemplates = _schedulerTargetTemplates is null;
                Console.WriteLine($"[PERF] Starting GetTemplatesAsync (load={shouldLoadTemplates})...");
                // Templates already in memory are wrapped in a completed task so both branches can
                // be awaited together.
                var templatesTask = shouldLoadTemplates
                    ? SchedulerTargetTemplateService.GetTemplatesAsync(_selectedEquipmentId)
                    : Task.FromResult(_schedulerTargetTemplates);

                // Wait for both
                await Task.WhenAll(targetsTask, templatesTask);
                Console.WriteLine($"[PERF] API calls completed: {targetsSw.ElapsedMilliseconds}ms");

                // Both tasks have finished at this point, so these awaits just take their results.
                _allTargets = await targetsTask;
                _schedulerTargetTemplates = await templatesTask;
                Console.WriteLine($"[PERF] Loaded {_allTargets.Count} targets, {_schedulerTargetTemplates?.Count ?? 0} templates");

                // Create lookup dictionary for captured images summaries
                var summariesSw = System.Diagnostics.Stopwatch.StartNew();
                // Keyed by target id for quick lookup. A duplicate id makes ToDictionary throw,
                // which reaches the catch after _allTargets has already been replaced but before
                // the loaded-pair ids are updated.
                _capturedImagesSummaries = _allTargets
                    .Where(t => t.CapturedImagesSummary is not null)
                    .ToDictionary(t => t.Id, t => t.CapturedImagesSummary!);
                Console.WriteLine($"[PERF] Build summaries dict: {summariesSw.ElapsedMilliseconds}ms ({_capturedImagesSummaries.Count} summaries)");

                // Populate DSO metadata for popular targets
                var dsoSw = System.Diagnostics.Stopwatch.StartNew();
                PopulateDSOData();
                Console.WriteLine($"[PERF] PopulateDSOData: {dsoSw.ElapsedMilliseconds}ms");

                // Filter for current observatory and equipment
                var filterSw = System.Diagnostics.Stopwatch.StartNew();
                FilterScheduledTargets();
                Console.WriteLine($"[PERF] FilterScheduledTargets: {filterSw.ElapsedMilliseconds}ms ({_filteredScheduledTargets.Count} filtered)");

                // Load chart data for target completion (FAST - loads first)
                if (_filteredScheduledTargets.Any())
                {
                    Console.WriteLine($"[PERF] Starting LoadChartDataForTargets (background) for {_filteredScheduledTargets.Count} targets");
                    // Background work starts only when some target matches the current pair, and
                    // it is not awaited, so this method returns before it finishes.
                    _ = Task.Run(async () => await LoadChartDataForTargets());

                    // Load imaging possibilities in background
                    if (_showImagingPossibilities)
                    {
                        Console.WriteLine("[PERF] Starting LoadInitialImagingPossibilitiesForTargets (background)");
                        _ = Task.Run(async () => await LoadInitialImagingPossibilitiesForTargets());
                    }
                }

                // Mark as loaded for this observatory/equipment combo
                _lastLoadedObservatoryId = _selectedObservatoryId;
                _lastLoadedEquipmentId = _selectedEquipmentId;
            }
            catch (Exception ex)
            {
                // The error is only written to the console and not rethrown, so callers continue
                // as if the load had finished.
                Console.WriteLine($"[PERF] ERROR: {ex.Message}");
            }
            finally
            {
                // Cleared on every path, including skips after the flag was set, errors and
                // success.
                _loadingTargets = false;
                Console.WriteLine($"[PERF] LoadTargetsAsync END - Total: {sw.ElapsedMilliseconds}ms");
            }
        }

        /// <summary>
        /// Keeps only targets whose observatory and equipment both match the selection; for
        /// example, 10 targets fetched for observatory O with 4 on equipment E leave 4. Without
        /// both ids the list is emptied. FilterAndSortTargets runs after either branch.
        /// </summary>
        private void FilterScheduledTargets()
            {
            if (_selectedObservatoryId.HasValue && _selectedEquipmentId.HasValue)
                {
                // The match branch builds a new list, while the else branch below empties the
                // existing one in place.
                _filteredScheduledTargets = _allTargets
                    .Where(t => t.ObservatoryId == _selectedObservatoryId.Value &&
                               t.EquipmentId == _selectedEquipmentId.Value)
                    .ToList();
                }
            else
                {
                _filteredScheduledTargets.Clear();
                }

            FilterAndSortTargets();
            }

        #endregion

        #region Scheduler Actions

        private async Task ShowRunSchedulerDialog()
            {
            // The dialog reference is null until the component has been rendered, and then nothing
            // is shown.
            if (_runSchedulerDialog is not null)
                {
                await _runSchedulerDialog.ShowAsync();
                }
            }

        private void CloseRunSchedulerDialog()
            {
            // Don't reload data here - the dialog is closed by the user without running
            // The OnSchedulerCompleted event handler will handle reloading if scheduler actually ran
            }

        private async Task ShowCreateTargetDialog()
            {
            if (_createTargetDialog is not null)
                {
                // The current ids are passed as they stand, so either may be null.
                await _createTargetDialog.ShowAsync(_selectedObservatoryId, _selectedEquipmentId);
                }
            }

        private void CloseCreateTargetDialog()
            {
            // Don't reload data here - dialog is closed by user cancel
            // OnTargetCreated event handler will handle reloading if target was actually created
            }

        private async Task ShowGlobalCreateTargetDialog()
            {
            if (_createTargetDialog is not null)
                {
                // The cast gives the first null the Guid? type, so this binds like the
                // per-selection call but with no observatory or equipment preset.
                await _createTargetDialog.ShowAsync((Guid?)null, null);
                }
            }

        private void CloseGlobalCreateTargetDialog()
            {
            // Don't reload data here - dialog is closed by user cancel
            // OnTargetCreated event handler will handle reloading if target was actually created
            }

        #endregion

        #region Template Management

        private void ShowManageTemplatesDialog()
            {
            // Only the flag is set; the dialog appears on the next render.
            _showManageTemplatesDialog = true;
            // StateHasChanged is called after method returns, avoiding nested render issues
            }

        /// <summary>
        /// Nulling the templates together with forceReload makes the next load fetch targets and
        /// templates again even for an unchanged pair. With no pair selected the load returns at
        /// once, and the templates stay null until a later load.
        /// </summary>
        private async Task HandleTemplatesChanged()
            {
            // Reload targets with updated templates for current equipment
            _schedulerTargetTemplates = null; // Force reload
            await LoadTargetsAsync(forceReload: true);
            }

        #endregion

        #region Session Scheduling

        /// <summary>
        /// A forced reload bypasses the same-pair skip, so the saved schedule is refetched even
        /// though the selection has not changed; templates already in memory are reused.
        /// </summary>
        private async Task HandleSessionsSaved(System.Collections.Generic.List<ScheduledSessionDto> sessions)
            {
            // Sessions have been saved - reload targets to show updated schedule
            await LoadTargetsAsync(forceReload: true);
            }

        #endregion
        }
    }
