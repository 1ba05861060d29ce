/*
 * Runs the result-card actions of the target search page, sharing the component's caches, dialog
 * flags and session data with the rest of the partial class. Chart data for uncached targets is
 * fetched in one batch call and stored in _chartDataCache under each target's Id, where
 * GetChartDataForTarget reads it. Imaging possibilities load in two stages per target: first a
 * three-month preview, then a full-year load that replaces it. _imagingLoadingStates and
 * _showFullYearButtons track each target's state, and a failure is cached as an empty list. Edits,
 * copies and deletions change target list items through the service, then reload the lists and
 * rerun the search. Deletions and scheduler adds share one yes/no dialog whose flags must be set
 * before it opens and are reset when it closes, while Sky Atlas opening either calls a parent
 * callback or navigates with the target stored in session and encoded in the URL.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Grids;
using Blazor.UI.RCL.Services.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.Model.ViewModel;
using Shared.Model.DTO.DSO;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Common;
using Syncfusion.Blazor.DropDowns;
using Blazor.Services.Api.Targets.Interfaces;
using Shared.Model.DTO.ATarget;
using Blazor.Services.Api.Scheduler.Interfaces;
using Shared.Model.DTO.Scheduler;
using Shared.Services.Astronomy;
using Shared.Model.DTO.Astro;
using Shared.Services.Astronomy.Interfaces;
using Shared.Model.DTO.Settings;
using System.Collections.Concurrent;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class TargetSearch : ApplicationComponentBase
    {
        /// <summary>
        /// Background task: loads chart data for all uncached targets in one batch request.
        /// Runs independently of imaging possibilities.
        /// </summary>
        private async Task LoadChartDataInBackground(List<TargetSearchResult>? targets = null)
        {
            // This stopwatch covers the whole run, so the completion log reports total time
            // including filtering and setup, while apiSw below times only the batch service call.
            Stopwatch sw = Stopwatch.StartNew();
            
            // Without a selected observatory nothing is loaded or cached; the later check uses the
            // observatory carried by the session's chart request, not this property.
            if (SessionData.SelectedObservatory == null)
            {
                Logger.LogWarning("[TargetSearch] LoadChartDataInBackground SKIPPED - no observatory");
                return;
            }

            // When no list is passed, the current search results are copied with ToList, so later
            // changes to searchResults do not affect this run.
            List<TargetSearchResult> targetsToLoad = targets ?? searchResults.ToList();
            if (!targetsToLoad.Any())
            {
                Logger.LogWarning("[TargetSearch] LoadChartDataInBackground SKIPPED - no results");
                return;
            }

            try
            {
                // Filter to only uncached targets
                List<TargetSearchResult> uncachedTargets = targetsToLoad
                    .Where(t => !_chartDataCache.ContainsKey(t.Id))
                    .ToList();
                
                // The cache check uses target Ids, which lines up with the batch because
                // GetDSOForTarget copies target.Id into the DSO Id sent below.
                if (!uncachedTargets.Any())
                {
                    Logger.LogWarning("[TargetSearch] LoadChartDataInBackground SKIPPED - all cached");
                    return;
                }

                Logger.LogWarning("[TargetSearch] LoadChartDataInBackground START - {Count} targets to load", uncachedTargets.Count);

                // Collect DSO information for the batch request
                List<Guid> dsoIds = new();
                // dsoIds, ras and decs are parallel lists: entry i of each belongs to the same
                // target, so they must be filled together in one loop and never reordered
                // separately.
                List<double> ras = new();
                List<double> decs = new();

                foreach (TargetSearchResult target in uncachedTargets)
                {
                    // The returned DSO already has RightAscension multiplied by 15, so the ras
                    // list holds the scaled value, e.g. 5.5 becomes 82.5.
                    DeepSkyObjectDto dso = GetDSOForTarget(target);
                    dsoIds.Add(dso.Id);
                    ras.Add(dso.RightAscension);
                    decs.Add(dso.Declination);
                }

                BatchChartDataRequestDto? request = SessionData.GetChartDataRequestDto();
                // A missing request or request observatory ends the run silently, after the START
                // log line, with nothing cached.
                if (request?.Observatory == null)
                {
                    return;
                }

                // Load all chart data in one batch request
                Stopwatch apiSw = Stopwatch.StartNew();
                // One call returns data for every DSO id in the batch; the time window comes from
                // GetChartStartTime and GetChartEndTime and the sampling step from the session's
                // request.
                Dictionary<Guid, BatchChartDataResponseDto> allChartData = await AstronomyService.GetBatchChartDataForMultipleDsosAsync(
                    dsoIds,
                    ras,
                    decs,
                    request.Observatory,
                    GetChartStartTime(),
                    GetChartEndTime(),
                    request.TimeStep);
                Logger.LogWarning("[TargetSearch] GetBatchChartDataForMultipleDsosAsync: {ElapsedMs}ms", apiSw.ElapsedMilliseconds);

                // Cache all loaded data
                foreach (KeyValuePair<Guid, BatchChartDataResponseDto> kvp in allChartData)
                {
                    // The indexer overwrites any entry that appeared while the call was awaited,
                    // so a concurrent run for the same target cannot cause a duplicate-key error.
                    _chartDataCache[kvp.Key] = kvp.Value;
                }

                Logger.LogWarning("[TargetSearch] LoadChartDataInBackground COMPLETE - loaded {Count} charts in {ElapsedMs}ms", allChartData.Count, sw.ElapsedMilliseconds);

                // Update UI via InvokeAsync
                await InvokeAsync(() =>
                {
                    // InvokeAsync runs the session update and the re-render on the component's
                    // synchronization context, even when this background task resumed elsewhere
                    // after its awaits.
                    SessionData.UpdateDSOChartData(allChartData);
                    StateHasChanged();
                });
            }
            catch (Exception ex)
            {
                // Failures are only logged; entries already written to the cache stay, and targets
                // still missing are picked up again by the next call because the uncached filter
                // finds them.
                Logger.LogError(ex, "[TargetSearch] Error in background chart data loading");
            }
        }

        /// <summary>
        /// Returns null until LoadChartDataInBackground has stored an entry for this Id, which is
        /// the target Id rather than a catalogue DSO Id.
        /// </summary>
        private BatchChartDataResponseDto? GetChartDataForTarget(Guid dsoId)
        {
            // Chart data is loaded in the background (LoadChartDataInBackground).
            // If data isn't available yet, the chart will be updated when background loading completes.
            return _chartDataCache.TryGetValue(dsoId, out BatchChartDataResponseDto? cachedData) ? cachedData : null;
        }

        // Helper method to convert TargetSearchResult to a temporary DSO object for chart requests
    private DeepSkyObjectDto GetDSOForTarget(TargetSearchResult target)
    {
        // Builds a minimal DSO for astronomy requests: Id and name come from the target, RA is
        // multiplied by 15 (the hours-to-degrees factor, e.g. 2.5 becomes 37.5), Declination is
        // copied unchanged, and a missing ObjectType becomes "Target".
        return new DeepSkyObjectDto
        {
            Id = target.Id,
            Identifier = target.Name,
            RightAscension = target.RightAscension * 15,
            Declination = target.Declination,
            SimbadObjectType = new Shared.Model.DTO.Master.SimbadObjectTypeDto
            {
                BaseType = target.ObjectType ?? "Target"
            }
        };
    }

        /// <summary>
        /// Loads the stored list item by the target's Id and opens the edit dialog with it; when
        /// the service returns null the dialog stays closed, and when the call throws the DSO
        /// details view is shown for the target instead.
        /// </summary>
        private async Task EditTarget(TargetSearchResult target)
        {
            try
            {
                TargetListItemDto? itemToEdit = await TargetListItemService.GetTargetListItemByIdAsync(target.Id);
                if (itemToEdit != null)
                {
                    selectedItemForEdit = itemToEdit;
                    showEditDialog = true;
                }
                // Re-renders in both the found and not-found cases so the dialog flag takes
                // effect.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading target item for editing: {ex.Message}");
                await ViewDSODetails(target);
            }
        }

        /// <summary>
        /// Arms the shared yes/no dialog for a single deletion; OnYesNoDialogClose reads
        /// targetToDelete and isBulkDelete when the user answers.
        /// </summary>
        private void DeleteTarget(TargetSearchResult target)
        {
            targetToDelete = target;
            isBulkDelete = false;
            yesNoContent = $"Are you sure you want to delete '{target.Name}'?";
            // The null-conditional call does nothing if the dialog component reference has not
            // been set, and the armed state then stays until the next close.
            dialogYesNo?.Show();
        }

        /// <summary>
        /// Handles the answer for every use of the yes/no dialog; the flags set before it opened
        /// pick the action, checked in the order scheduler add, bulk delete, single delete.
        /// </summary>
        private async Task OnYesNoDialogClose(bool confirmed)
        {
            // Cancelling resets the same three flags as the finally block below and leaves
            // _selectedTargets untouched.
            if (!confirmed)
            {
                targetToDelete = null;
                isBulkDelete = false;
                isBulkAddToScheduler = false;
                return;
            }

            try
            {
                if (isBulkAddToScheduler)
                {
                    // Add selected targets to scheduler
                    List<TargetSearchResult> targetsToAdd = allFilteredResults.Where(t => _selectedTargets.Contains(t.Id)).ToList();
                    
                    // Get observatory and equipment
                    ObservatoryDto? observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == _selectedObservatoryId);
                    // Observatory and equipment come from the ids chosen on the page, not from
                    // each target, so every target in the batch is scheduled with the same pair.
                    EquipmentDto? equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == _selectedEquipmentId);

                    if (observatory == null || equipment == null)
                    {
                        Console.WriteLine("Observatory or Equipment not found. Cannot add targets to scheduler.");
                        // This return still runs the finally block, so the flags are cleared, but
                        // the selection is kept and no reload happens.
                        return;
                    }

                    int successCount = 0;
                    int failCount = 0;

                    foreach (TargetSearchResult target in targetsToAdd)
                    {
                        // Each target has its own try block, so one failed create is counted and
                        // the loop moves on to the rest.
                        try
                        {
                            // RightAscension is copied as stored on the result, without the factor
                            // of 15 used in GetDSOForTarget; each scheduled target starts as
                            // Planned with one repeat, no imaging goals and a link back to the
                            // list item through SourceTargetListItemId.
                            CreateScheduledTargetDto dto = new()
                            {
                                Name = target.Name,
                                ObjectType = target.ObjectType,
                                RightAscension = target.RightAscension,
                                Declination = target.Declination,
                                PositionAngle = target.PA,
                                Priority = target.Priority,
                                Status = Shared.Model.Enums.ScheduledTargetStatus.Planned,
                                RepeatCount = 1,
                                ObservatoryId = observatory.Id,
                                EquipmentId = equipment.Id,
                                SourceTargetListItemId = target.Id,
                                ImagingGoals = new List<CreateImagingGoalDto>()
                            };

                            await ScheduledTargetService.CreateScheduledTargetAsync(dto);
                            successCount++;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Error adding target {target.Name} to scheduler: {ex.Message}");
                            failCount++;
                        }
                    }

                    _selectedTargets.Clear();
                    Console.WriteLine($"Successfully added {successCount} targets to scheduler. Failed: {failCount}");
                }
                else if (isBulkDelete)
                {
                    // ToList snapshots the selection before deleting; an exception from any delete
                    // jumps to the outer catch, so later ids are not deleted, the selection is not
                    // cleared and no reload happens.
                    foreach (Guid targetId in _selectedTargets.ToList())
                    {
                        await TargetListItemService.DeleteTargetListItemAsync(targetId);
                    }
                    _selectedTargets.Clear();
                    Console.WriteLine("Successfully deleted multiple targets");
                }
                else if (targetToDelete != null)
                {
                    // Single delete is the fallback when neither bulk flag is set; if
                    // targetToDelete is also null, only the reload below runs.
                    await TargetListItemService.DeleteTargetListItemAsync(targetToDelete.Id);
                    Console.WriteLine($"Successfully deleted target: {targetToDelete.Name}");
                }

                // Every confirmed branch that completes reaches this reload of lists and items,
                // followed by a new search.
                await LoadTargetListsAndItems();
                await HandleSearch();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in dialog action: {ex.Message}");
            }
            finally
            {
                // Clears the dialog state after success, error and the early return alike, so a
                // stale flag cannot redirect the next confirmation.
                targetToDelete = null;
                isBulkDelete = false;
                isBulkAddToScheduler = false;
            }
        }

        /// <summary>
        /// Opens Sky Atlas with the selected target.
        /// Priority logic:
        /// 1. If in Sky Atlas integration mode and callback exists, invoke it directly
        /// 2. Otherwise, set session state (SelectedEquipmentId, NavigationSource) and navigate
        /// This ensures compare mode is automatically enabled when target.SelectedEquipmentId == Guid.Empty.
        /// </summary>
        private async Task OpenInSkyAtlas((TargetSearchResult target, Guid? equipmentId) args)
        {
            var (target, equipmentId) = args;
            
            // If in Sky Atlas integration mode, use callback directly
            if (SkyAtlasIntegration && OnApplyTargetToSkyAtlas.HasDelegate)
            {
                // In integration mode the target object itself carries the equipment choice to the
                // callback; no URL is built and the session's navigation state is left unchanged.
                target.SelectedEquipmentId = equipmentId;
                await OnApplyTargetToSkyAtlas.InvokeAsync(target);
                return;
            }

            // Standalone mode - navigate to Sky Atlas
            SessionData.NavigationSource = "TargetSearch";
            // NavigationContext records the page to return to, with the target name stored
            // alongside it.
            SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
            {
                SourcePage = "TargetSearch",
                SourceTitle = "Bookmarks",
                SourceUrl = "/targets/search",
                TargetName = target.Name
            };

            // Same factor of 15 as GetDSOForTarget, e.g. 5.5 becomes ra=82.5.
            double raInTime = target.RightAscension * 15;
            // FormattableString.Invariant keeps '.' as the decimal separator for ra and dec in any
            // culture, and EscapeDataString encodes the name, e.g. a space becomes %20.
            string url = FormattableString.Invariant($"/sky-atlas?ra={raInTime}&dec={target.Declination}&name={Uri.EscapeDataString(target.Name)}");

            // Set equipment on target - this is the primary mechanism for passing equipment selection
            target.SelectedEquipmentId = equipmentId;
            
            // Store target info for Sky Atlas to read and apply settings from in OnInitialized
            SessionData.PendingTargetSettings = target;
            
            // Pass equipment mode to Sky Atlas via URL parameters (as fallback/redundancy)
            if (equipmentId.HasValue)
            {
                // Three cases: a null equipment id adds nothing, Guid.Empty adds
                // equipmentMode=compare, and any other id adds selectedEquipmentId with that Guid.
                if (equipmentId.Value == Guid.Empty)
                {
                    // Compare mode: pass special marker
                    url += $"&equipmentMode=compare";
                }
                else
                {
                    url += $"&selectedEquipmentId={equipmentId.Value}";
                }
            }
            
            // Pass additional equipment IDs if present (for split-view mode)
            if (target.EquipmentIds?.Any() == true)
            {
                // Each id is appended as its own equipmentId parameter, so the same key repeats
                // once per equipment.
                foreach (var id in target.EquipmentIds)
                {
                    url += $"&equipmentId={id}";
                }
            }
            
            // Pass mosaic configuration via URL parameters (as backup, though PendingTargetSettings is primary)
            if (target.IsMosaic)
            {
                // Mosaic parameters are appended only for mosaic targets; mosaicPA reuses the
                // target's PA rather than a separate mosaic angle.
                url += $"&mosaicPanelsX={target.MosaicPanelsX}";
                url += $"&mosaicPanelsY={target.MosaicPanelsY}";
                url += $"&mosaicOverlap={target.MosaicOverlapPercent}";
                url += $"&mosaicUseRotator={target.MosaicUseRotator}";
                url += $"&mosaicPA={target.PA}";
                url += $"&showMosaic=true";
            }

            // PendingTargetSettings and the URL are both set before this call, so the target and
            // equipment choice reach the atlas page through both.
            NavigationManager.NavigateTo(url);
            // The logged equipment count falls back to 0 when EquipmentIds is null.
            Console.WriteLine($"Opening Sky Atlas for {target.Name} with {target.EquipmentIds?.Count ?? 0} equipment{(target.IsMosaic ? " (mosaic)" : "")}");
        }

        private async Task HandleQuickEdit((TargetSearchResult target, string field) args)
        {
            var (target, field) = args;
            Console.WriteLine($"Quick edit: {field} for target {target.Name}");
            
            switch (field)
            {
                case "priority":
                    Console.WriteLine("TODO: Implement priority quick edit");
                    break;
                case "targetlist":
                    Console.WriteLine("TODO: Implement target list quick edit");
                    break;
                case "equipment":
                    Console.WriteLine("TODO: Implement equipment quick edit");
                    break;
                case "observatory":
                    Console.WriteLine("TODO: Implement observatory quick edit");
                    break;
                // Only a field value outside the four named cases opens the full editor through
                // EditTarget; the named cases write a console line and return.
                default:
                    await EditTarget(target);
                    break;
            }
        }

        private async Task HandleObservatoryClick((TargetSearchResult target, Guid observatoryId) args)
        {
            var (target, observatoryId) = args;
            
            // Find the observatory
            ObservatoryDto? observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == observatoryId);
            // Unknown observatory ids are logged and ignored; the lookup also yields null when the
            // session has no observatory list.
            if (observatory == null)
            {
                Console.WriteLine($"Observatory {observatoryId} not found");
                return;
            }

            Console.WriteLine($"Recalculating chart for {target.Name} at {observatory.Name}");
            
            Console.WriteLine($"TODO: Implement observatory-specific chart recalculation");
        }

        private async Task HandleUpdateItem(UpdateTargetListItemRequest request)
        {
            try
            {
                // The whole DTO is rebuilt from the request, so nothing is carried over from the
                // edited item except UserId and CreatedAt, with Guid.Empty and the current UTC
                // time used when no item is selected.
                TargetListItemDto updatedItemDto = new()
                {
                    Id = request.Id,
                    Name = request.Name,
                    Description = request.Description,
                    Notes = request.Notes,
                    Priority = request.Priority,
                    RightAscension = request.RightAscension,
                    Declination = request.Declination,
                    ObjectType = request.ObjectType,
                    MagnitudeV = request.MagnitudeV,
                    Distance = request.Distance,
                    SizeMinArcmin = request.SizeMinArcmin,
                    SizeMaxArcmin = request.SizeMaxArcmin,
                    PA = request.PA,
                    IsMosaic = request.IsMosaic,
                    MosaicPanelsX = request.MosaicPanelsX,
                    MosaicPanelsY = request.MosaicPanelsY,
                    MosaicUseRotator = request.MosaicUseRotator,
                    MosaicOverlapPercent = request.MosaicOverlapPercent,
                    RelevantFilters = request.RelevantFilters,
                    UserId = selectedItemForEdit?.UserId ?? Guid.Empty,
                    TargetListId = request.TargetListId,
                    DeepSkyObject = GetUpdatedDeepSkyObject(request.DeepSkyObjectId),
                    CreatedAt = selectedItemForEdit?.CreatedAt ?? DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                    ObservatoryIds = request.ObservatoryIds,
                    EquipmentIds = request.EquipmentIds
                };

                TargetListItemDto? updatedItemFromServer = await TargetListItemService.UpdateTargetListItemAsync(updatedItemDto);

                // Patches the local copy in place when an item with the returned Id exists; if
                // none matches, the list is left as it is.
                int index = allTargetListItems.FindIndex(i => i.Id == updatedItemFromServer.Id);
                if (index >= 0)
                {
                    allTargetListItems[index] = updatedItemFromServer;
                }

                await LoadTargetListsAndItems();
                await HandleSearch();

                // The dialog closes only after the update and reload succeed; on an exception it
                // stays open.
                showEditDialog = false;
                selectedItemForEdit = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error updating target item: {ex.Message}");
            }
        }

        private async Task HandleCreateCopy(UpdateTargetListItemRequest request)
        {
            try
            {
                // A copy needs the original item as its template, so without one nothing is
                // created and the dialog stays open.
                if (selectedItemForEdit == null) return;

                // DeepCopy merges the request's values and the resolved DSO into a new DTO, which
                // is sent as a new item rather than as an update.
                TargetListItemDto newItemDto = selectedItemForEdit.DeepCopy(
                    updateRequest: request,
                    deepSkyObject: GetUpdatedDeepSkyObject(request.DeepSkyObjectId)
                );

                await TargetListItemService.CreateTargetListItemAsync(newItemDto);
                await LoadTargetListsAndItems();
                await HandleSearch();
                
                showEditDialog = false;
                selectedItemForEdit = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error creating target item copy: {ex.Message}");
            }
        }

        /// <summary>
        /// Discards the edit without saving; clearing selectedItemForEdit also makes later copy
        /// requests return early until another item is opened.
        /// </summary>
        private void HandleEditCancel()
        {
            showEditDialog = false;
            selectedItemForEdit = null;
        }

        private void NavigateToTargetLists()
        {
            NavigationManager.NavigateTo("/target-lists");
        }

        /// <summary>
        /// Resolves the DSO for a save: a null id means no DSO, the id of the item's current DSO
        /// reuses that full object, and any other id yields a DSO with only Id set.
        /// </summary>
        private DeepSkyObjectDto? GetUpdatedDeepSkyObject(Guid? dsoId)
        {
            if (!dsoId.HasValue) return null;
            
            if (selectedItemForEdit?.DeepSkyObject?.Id == dsoId.Value)
            {
                return selectedItemForEdit.DeepSkyObject;
            }

            return new DeepSkyObjectDto { Id = dsoId.Value };
        }

        /// <summary>
        /// Retrieves cached imaging possibilities for a target.
        /// Returns null if not yet calculated (UI shows loading state).
        /// Cache is populated by HandleLoadInitialImagingPossibilities() and HandleImagingPossibilitiesRecalc().
        /// </summary>
        private List<DailyImagingPossibility>? GetImagingPossibilitiesForTarget(TargetSearchResult target)
        {
            // Null means nothing has been stored for this target; an empty list means a
            // calculation failed or a recalc cleared the entry.
            return _imagingPossibilitiesCache.GetValueOrDefault(target.Id);
        }

        /// <summary>
        /// Thread-safe check: returns true if imaging possibility calculation is currently running.
        /// </summary>
        private bool IsLoadingImagingPossibilities(Guid targetId)
        {
            // Targets never seen default to not loading.
            return _imagingLoadingStates.GetValueOrDefault(targetId, false);
        }

        /// <summary>
        /// Thread-safe check: returns true if the "Load Full Year" button should be shown
        /// for a target whose initial 3-month preview has been requested.
        /// </summary>
        private bool ShouldShowLoadFullYearButton(Guid targetId)
        {
            // Defaults to false; HandleLoadInitialImagingPossibilities sets it true and
            // LoadFullYearForTarget sets it false.
            return _showFullYearButtons.GetValueOrDefault(targetId, false);
        }

        /// <summary>
        /// Recalculates imaging possibilities for a target after a filter change.
        /// Clears the cached data and reloads a full year with the current settings.
        /// </summary>
        private async Task HandleImagingPossibilitiesRecalc(Guid targetId)
        {
            Console.WriteLine($"Recalculating imaging possibilities for target {targetId} due to filter change");
            
            // Clear cache to force recalculation
            if (_imagingPossibilitiesCache.ContainsKey(targetId))
            {
                // Only an existing entry is emptied; a target with no entry is not added here, so
                // GetImagingPossibilitiesForTarget keeps returning null for it until the full-year
                // load stores data.
                _imagingPossibilitiesCache[targetId] = new List<DailyImagingPossibility>();
            }
            
            // Recalculate full year
            await LoadFullYearForTarget(targetId);
            
            // StateHasChanged is called directly here, while the loaders themselves re-render
            // through InvokeAsync.
            StateHasChanged();
        }

        /// <summary>
        /// Loads a full year (12 months) of imaging possibility data for a target,
        /// replacing the cached 3-month preview.
        /// </summary>
        private async Task LoadFullYearForTarget(Guid targetId)
        {
            // The target must still be in searchResults; if it or the observatory is missing, no
            // flags change and nothing loads.
            TargetSearchResult? target = searchResults.FirstOrDefault(t => t.Id == targetId);
            if (target == null || SessionData?.SelectedObservatory == null)
            {
                return;
            }

            try
            {
                // Unlike the initial loader there is no running-check here, so a full-year load
                // starts even while another calculation for the target is flagged as running.
                _imagingLoadingStates[targetId] = true;
                _showFullYearButtons[targetId] = false; // Sofort auf Loading-State umschalten
                await InvokeAsync(StateHasChanged); // UI-Update triggern, damit Loading-State angezeigt wird
                
                DeepSkyObjectDto dso = GetDSOForTarget(target);
                
                // Get current month's start date
                DateTime currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // The range runs from the first of the current local month to the first of that
                // month a year later, twelve whole months, starting on the same day as the
                // three-month preview.
                DateTime endDate = currentMonth.AddYears(1); // Move to start of next year month

                // Filter assignments are derived from the target's RelevantFilters in two forms,
                // keyed by camera filter and by name, and both go into the request.
                Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> filterAssignments = GetFilterAssignmentsForTarget(target.RelevantFilters);
                // The result replaces the whole cached list, including any preview entries.
                List<DailyImagingPossibility> dailyPossibilities = await ImagingPossibilitiesExecutionService.CalculateAsync(
                    new Blazor.UI.RCL.Services.Interfaces.ImagingPossibilitiesCalculationRequest(
                        dso,
                        SessionData.SelectedObservatory,
                        currentMonth,
                        endDate,
                        filterAssignments,
                        SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>(),
                        GetNamedFilterAssignmentsForTarget(target.RelevantFilters)));

        _imagingPossibilitiesCache[targetId] = dailyPossibilities;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading full year imaging possibilities for target {targetId}: {ex.Message}");
                // On failure an empty list is cached so the card leaves the loading state instead
                // of waiting for data that will not come.
                _imagingPossibilitiesCache[targetId] = new List<DailyImagingPossibility>();
            }
            finally
            {
                // The flag is cleared even after an error, and InvokeAsync re-renders from
                // whatever context the await resumed on.
                _imagingLoadingStates[targetId] = false;
                await InvokeAsync(StateHasChanged); // Ensure loading state is properly cleared in UI
            }
        }

        /// <summary>
        /// Loads the initial 3-month imaging possibility data for a target.
        /// Skips the calculation if one is already running for the target.
        /// Thread-safe: Accesses per-target state flags and cache via ConcurrentDictionary.
        /// </summary>
        private async Task HandleLoadInitialImagingPossibilities(Guid targetId)
        {
            TargetSearchResult? target = searchResults.FirstOrDefault(t => t.Id == targetId);
            // Same guards as the full-year loader: a target dropped from searchResults or a
            // missing observatory means no flags change.
            if (target == null || SessionData?.SelectedObservatory == null)
            {
                return;
            }

            // Check if already loading to avoid duplicate calcs
            if (_imagingLoadingStates.GetValueOrDefault(targetId, false))
            {
                // A second request while one is running returns at once, leaving the running
                // calculation to fill the cache.
                return;
            }

            try
            {
                _imagingLoadingStates[targetId] = true;
                // Marks the target as having a preview, so ShouldShowLoadFullYearButton returns
                // true for it until a full-year load starts.
                _showFullYearButtons[targetId] = true;
                await InvokeAsync(StateHasChanged);

                DeepSkyObjectDto dso = GetDSOForTarget(target);
                
                DateTime currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // The end is the first day of the month three months after the current one, the
                // same start day used by the full-year range.
                DateTime endDate = currentMonth.AddMonths(3); // Initial: 3 months

                Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> filterAssignments =
                    GetFilterAssignmentsForTarget(target.RelevantFilters);
                // A missing profile list is replaced by an empty one, so the request always gets a
                // list.
                List<MoonAvoidanceProfileDto> availableProfiles = SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>();

                List<DailyImagingPossibility> dailyPossibilities = await ImagingPossibilitiesExecutionService.CalculateAsync(
                    new Blazor.UI.RCL.Services.Interfaces.ImagingPossibilitiesCalculationRequest(
                        dso,
                        SessionData.SelectedObservatory,
                        currentMonth,
                        endDate,
                        filterAssignments,
                        availableProfiles,
                        GetNamedFilterAssignmentsForTarget(target.RelevantFilters)));

                _imagingPossibilitiesCache[targetId] = dailyPossibilities;
            }
            catch (Exception ex)
            {
                // Gracefully handle errors: log and return empty list to prevent UI hang
                Logger.LogError(ex, "[TargetSearch] Error loading initial imaging possibilities for target {TargetId}", targetId);
                // Caches an empty list on failure, as the full-year loader does.
                _imagingPossibilitiesCache[targetId] = new List<DailyImagingPossibility>();
            }
            finally
            {
                _imagingLoadingStates[targetId] = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Event callback from imaging visualization chart: user clicked on a specific date bar.
        /// Current implementation logs the selection.
        /// </summary>
        private void OnImagingDateSelected((TargetSearchResult target, DateTime date) args)
        {
            // Only writes a console line, with the date formatted as year-month-day.
            Console.WriteLine($"Selected imaging date {args.date:yyyy-MM-dd} for target {args.target.Name}");
        }
    }
}
