/*
 * Backs the target search page's bulk actions, quick sort and per-filter moon avoidance lookups.
 * Edits from a child component are copied onto the matching entry of three in-memory result lists,
 * and the page state is saved afterwards. Selected target ids in `_selectedTargets` drive the bulk
 * actions. Destructive and scheduler actions only set an `isBulk…` flag and a message, then open
 * the shared yes/no dialog, whose handler does the actual work. Moon avoidance lookups combine the
 * session's filter profiles, a lazily loaded v2 assignment list and the equipment set from
 * observatory context or the picked equipment.
 */
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using FluentValidation.Validators;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.RichTextEditor;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class TargetSearch : ApplicationComponentBase
{
    /// <summary>
    /// Used only to record, at debug level, a failed load of the v2 moon avoidance assignments.
    /// </summary>
    [Inject] private ILogger<TargetSearch> Logger { get; set; } = default!;
    /// <summary>
    /// Source of `_moonAvoidanceAssignmentsV2`, fetched at most once per successful non-empty load.
    /// </summary>
    [Inject] private IMoonAvoidanceProfileApiService MoonAvoidanceProfileApiService { get; set; } = default!;
    #region Injected Services
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = default!;
    [Inject] private UserPreferenceService UserPreferenceService { get; set; } = default!;
    [Inject] private ITargetSearchExecutionService TargetSearchExecutionService { get; set; } = default!;
    [Inject] private ITargetSearchService TargetSearchService { get; set; } = default!;
    [Inject] private IDeepSkyObjectSearchApiService DSOSearchService { get; set; } = default!;
    [Inject] private IImagingPossibilitiesExecutionService ImagingPossibilitiesExecutionService { get; set; } = default!;
    [Inject] private IAstronomyService AstronomyService { get; set; } = default!;
    #endregion

    /// <summary>
    /// Copies the edited fields onto the entry with the same Id in each list, mutating it in place
    /// rather than replacing it. FindIndex returns the first match only, so a later duplicate Id in
    /// the same list is left untouched.
    /// </summary>
    private void HandleTargetUpdated(TargetSearchResult updatedTarget)
    {
        // Update in allTargetListItems
        var targetListItemIndex = allTargetListItems.FindIndex(i => i.Id == updatedTarget.Id);
        // A target missing from a list (index -1) leaves that list unchanged, so an edit to a
        // target outside the current search still updates the item list.
        if (targetListItemIndex >= 0)
        {
            allTargetListItems[targetListItemIndex].Name = updatedTarget.Name;
            allTargetListItems[targetListItemIndex].Description = updatedTarget.Description;
            allTargetListItems[targetListItemIndex].ObjectType = updatedTarget.ObjectType;
            allTargetListItems[targetListItemIndex].MagnitudeV = updatedTarget.MagnitudeV;
            allTargetListItems[targetListItemIndex].SizeMinArcmin = updatedTarget.SizeMinArcmin;
            allTargetListItems[targetListItemIndex].SizeMaxArcmin = updatedTarget.SizeMaxArcmin;
            allTargetListItems[targetListItemIndex].PA = updatedTarget.PA;
            allTargetListItems[targetListItemIndex].Priority = updatedTarget.Priority;
            allTargetListItems[targetListItemIndex].TargetListId = updatedTarget.TargetListId;
            allTargetListItems[targetListItemIndex].TargetListName = updatedTarget.TargetListName;
            allTargetListItems[targetListItemIndex].RelevantFilters = updatedTarget.RelevantFilters;
            allTargetListItems[targetListItemIndex].ObservatoryIds = updatedTarget.ObservatoryIds;
            allTargetListItems[targetListItemIndex].EquipmentIds = updatedTarget.EquipmentIds;
            allTargetListItems[targetListItemIndex].AstroBinImageId = updatedTarget.AstroBinImageId;
            allTargetListItems[targetListItemIndex].AstroBinImageUrl = updatedTarget.AstroBinImageUrl;
            allTargetListItems[targetListItemIndex].HipsImageDataBase64 = updatedTarget.HipsImageDataBase64;
            allTargetListItems[targetListItemIndex].HipsImageContentType = updatedTarget.HipsImageContentType;
            allTargetListItems[targetListItemIndex].ShowImage = updatedTarget.ShowImage;
            allTargetListItems[targetListItemIndex].RightAscension = updatedTarget.RightAscension;
            allTargetListItems[targetListItemIndex].Declination = updatedTarget.Declination;
            allTargetListItems[targetListItemIndex].IsMosaic = updatedTarget.IsMosaic;
            allTargetListItems[targetListItemIndex].MosaicPanelsX = updatedTarget.MosaicPanelsX;
            allTargetListItems[targetListItemIndex].MosaicPanelsY = updatedTarget.MosaicPanelsY;
            allTargetListItems[targetListItemIndex].MosaicOverlapPercent = updatedTarget.MosaicOverlapPercent;
            allTargetListItems[targetListItemIndex].MosaicUseRotator = updatedTarget.MosaicUseRotator;
            allTargetListItems[targetListItemIndex].ActiveReminder = updatedTarget.ActiveReminder;
        }

        // Update in allFilteredResults
        var filteredIndex = allFilteredResults.FindIndex(i => i.Id == updatedTarget.Id);
        // The filtered list is patched separately because it may hold different objects from
        // allTargetListItems, for example after a projection.
        if (filteredIndex >= 0)
        {
            allFilteredResults[filteredIndex].Name = updatedTarget.Name;
            allFilteredResults[filteredIndex].Description = updatedTarget.Description;
            allFilteredResults[filteredIndex].ObjectType = updatedTarget.ObjectType;
            allFilteredResults[filteredIndex].MagnitudeV = updatedTarget.MagnitudeV;
            allFilteredResults[filteredIndex].SizeMinArcmin = updatedTarget.SizeMinArcmin;
            allFilteredResults[filteredIndex].SizeMaxArcmin = updatedTarget.SizeMaxArcmin;
            allFilteredResults[filteredIndex].PA = updatedTarget.PA;
            allFilteredResults[filteredIndex].Priority = updatedTarget.Priority;
            allFilteredResults[filteredIndex].TargetListId = updatedTarget.TargetListId;
            allFilteredResults[filteredIndex].TargetListName = updatedTarget.TargetListName;
            allFilteredResults[filteredIndex].RelevantFilters = updatedTarget.RelevantFilters;
            allFilteredResults[filteredIndex].ObservatoryIds = updatedTarget.ObservatoryIds;
            allFilteredResults[filteredIndex].EquipmentIds = updatedTarget.EquipmentIds;
            allFilteredResults[filteredIndex].AstroBinImageId = updatedTarget.AstroBinImageId;
            allFilteredResults[filteredIndex].AstroBinImageUrl = updatedTarget.AstroBinImageUrl;
            allFilteredResults[filteredIndex].HipsImageDataBase64 = updatedTarget.HipsImageDataBase64;
            allFilteredResults[filteredIndex].HipsImageContentType = updatedTarget.HipsImageContentType;
            allFilteredResults[filteredIndex].ShowImage = updatedTarget.ShowImage;
            allFilteredResults[filteredIndex].RightAscension = updatedTarget.RightAscension;
            allFilteredResults[filteredIndex].Declination = updatedTarget.Declination;
            allFilteredResults[filteredIndex].IsMosaic = updatedTarget.IsMosaic;
            allFilteredResults[filteredIndex].MosaicPanelsX = updatedTarget.MosaicPanelsX;
            allFilteredResults[filteredIndex].MosaicPanelsY = updatedTarget.MosaicPanelsY;
            allFilteredResults[filteredIndex].MosaicOverlapPercent = updatedTarget.MosaicOverlapPercent;
            allFilteredResults[filteredIndex].MosaicUseRotator = updatedTarget.MosaicUseRotator;
            allFilteredResults[filteredIndex].ActiveReminder = updatedTarget.ActiveReminder;
        }

        // Update in searchResults
        var resultIndex = searchResults.FindIndex(i => i.Id == updatedTarget.Id);
        // Same field set as the two blocks above, in a different order; a field added to one block
        // must be added to all three.
        if (resultIndex >= 0)
        {
            searchResults[resultIndex].Name = updatedTarget.Name;
            searchResults[resultIndex].Description = updatedTarget.Description;
            searchResults[resultIndex].ObjectType = updatedTarget.ObjectType;
            searchResults[resultIndex].MagnitudeV = updatedTarget.MagnitudeV;
            searchResults[resultIndex].SizeMinArcmin = updatedTarget.SizeMinArcmin;
            searchResults[resultIndex].SizeMaxArcmin = updatedTarget.SizeMaxArcmin;
            searchResults[resultIndex].PA = updatedTarget.PA;
            searchResults[resultIndex].Priority = updatedTarget.Priority;
            searchResults[resultIndex].TargetListId = updatedTarget.TargetListId;
            searchResults[resultIndex].TargetListName = updatedTarget.TargetListName;
            searchResults[resultIndex].RelevantFilters = updatedTarget.RelevantFilters;
            searchResults[resultIndex].ObservatoryIds = updatedTarget.ObservatoryIds;
            searchResults[resultIndex].EquipmentIds = updatedTarget.EquipmentIds;
            searchResults[resultIndex].RightAscension = updatedTarget.RightAscension;
            searchResults[resultIndex].Declination = updatedTarget.Declination;
            searchResults[resultIndex].AstroBinImageId = updatedTarget.AstroBinImageId;
            searchResults[resultIndex].AstroBinImageUrl = updatedTarget.AstroBinImageUrl;
            searchResults[resultIndex].HipsImageDataBase64 = updatedTarget.HipsImageDataBase64;
            searchResults[resultIndex].HipsImageContentType = updatedTarget.HipsImageContentType;
            searchResults[resultIndex].ShowImage = updatedTarget.ShowImage;
            searchResults[resultIndex].IsMosaic = updatedTarget.IsMosaic;
            searchResults[resultIndex].MosaicPanelsX = updatedTarget.MosaicPanelsX;
            searchResults[resultIndex].MosaicPanelsY = updatedTarget.MosaicPanelsY;
            searchResults[resultIndex].MosaicOverlapPercent = updatedTarget.MosaicOverlapPercent;
            searchResults[resultIndex].MosaicUseRotator = updatedTarget.MosaicUseRotator;
            searchResults[resultIndex].ActiveReminder = updatedTarget.ActiveReminder;
        }

        // Save the updated state
        SavePageState();
        // Saving comes after all three lists are patched, so the saved state includes the edit;
        // StateHasChanged then re-renders the rows.
        StateHasChanged();
    }

    /// <summary>
    /// Adds or removes the Id according to the checkbox state passed with the event; the selection
    /// count shown in bulk messages comes from this collection.
    /// </summary>
    private void HandleTargetSelected((Guid targetId, bool isSelected) args)
    {
        if (args.isSelected)
        {
            _selectedTargets.Add(args.targetId);
        }
        else
        {
            _selectedTargets.Remove(args.targetId);
        }
        StateHasChanged();
    }

    private void ClearSelection()
    {
        // Also called at the end of a successful bulk priority change or bulk move, so the
        // selection does not carry over to the reloaded rows.
        _selectedTargets.Clear();
        StateHasChanged();
    }

    private async Task HandleAddToScheduler(TargetSearchResult target)
    {
        // Show scheduler dialog without pre-existing scheduled target ID and FILTER SUPPORT ENABLED
        if (_createScheduledTargetDialog != null)
        {
            // The three nulls leave the dialog without an existing scheduled target. If the dialog
            // reference has not been set by rendering yet, the call is skipped silently.
            await _createScheduledTargetDialog.ShowAsync(target, null, null, null);
        }
    }

    // Bulk scheduler actions
    private void HandleBulkAddToScheduler()
    {
        // Check if we have any observatories and equipment configured
        if (SessionData.Observatories?.Any() != true)
        {
            // Failures here go only to the console and return before the dialog opens, so the user
            // sees no change on screen.
            Console.WriteLine("No observatories configured. Please add an observatory in Settings first.");
            return;
        }

        if (SessionData.Equipments?.Any() != true)
        {
            Console.WriteLine("No equipment configured. Please add equipment in Settings first.");
            return;
        }

        // Preselect the first observatory and equipment and open the bulk add dialog
        if (_selectedTargets.Any())
        {
            // Preselects the first observatory and equipment in session order. With no selected
            // targets the dialog does not open, and both ids keep their earlier values.
            _selectedObservatoryId = SessionData.Observatories.First().Id;
            _selectedEquipmentId = SessionData.Equipments.First().Id;
            _showBulkAddDialog = true;
        }
    }

    private void ConfirmBulkAddToScheduler()
    {
        // Looks up the objects by the ids picked in the bulk dialog. After CancelBulkAddDialog
        // both ids are Guid.Empty, so the lookup finds nothing unless an entry has that Id.
        var selectedObservatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == _selectedObservatoryId);
        var selectedEquipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == _selectedEquipmentId);

        if (selectedObservatory == null || selectedEquipment == null)
        {
            Console.WriteLine("Please select both observatory and equipment.");
            return;
        }

        // Always show confirmation dialog first
        isBulkAddToScheduler = true;
        yesNoContent = $"Add {_selectedTargets.Count} selected targets to scheduler?\\n\\n" +
                      $"Settings:\\n" +
                      $"• Observatory: {selectedObservatory.Name}\\n" +
                      $"• Equipment: {selectedEquipment.NameOfEquipment}\\n" +
                      $"• Imaging Goal: Luminance (5 hours)\\n\\n" +
                      $"You can customize these later in the Scheduler Dashboard.";
        // The bulk dialog closes before the confirmation opens, but both selected ids stay set so
        // the confirm handler can still read them.
        _showBulkAddDialog = false;

        // Null-conditional: if the dialog is not rendered, the flag and message stay set with no
        // prompt shown.
        dialogYesNo?.Show();
    }

    private void CancelBulkAddDialog()
    {
        _showBulkAddDialog = false;
        // Resetting to Guid.Empty also changes GetCurrentContextEquipmentSet, which then passes
        // null instead of a picked equipment.
        _selectedObservatoryId = Guid.Empty;
        _selectedEquipmentId = Guid.Empty;
    }

    private async Task HandleTargetAddedToScheduler(ScheduledTargetDto createdTarget)
    {
    }

    private void HandleSchedulerDialogClose()
    {
    }

    private void BulkDelete()
    {
        // Deletion itself happens in the yes/no confirm handler keyed on this flag; the count
        // reflects the selection at the time of asking.
        isBulkDelete = true;
        yesNoContent = $"Are you sure you want to delete {_selectedTargets.Count} selected targets?";
        dialogYesNo?.Show();
    }

    private async Task ApplyBulkPriority()
    {
        // Accepts 1 through 99 inclusive, so 0 and 100 are rejected without any call.
        if (_bulkPriority < 1 || _bulkPriority > 99)
        {
            Console.WriteLine("Invalid priority value. Must be between 1 and 99.");
            return;
        }

        try
        {
            // Selected ids that are not in allTargetListItems are skipped, so the count logged
            // below is the number matched, not the selection size.
            var selectedItems = allTargetListItems.Where(i => _selectedTargets.Contains(i.Id)).ToList();

            foreach (var item in selectedItems)
            {
                // The local item is changed before the update call. If a later call throws, items
                // already processed stay updated both locally and on the server, and the reload
                // below is skipped.
                item.Priority = _bulkPriority;
                // Items are updated one at a time, waiting for each call before starting the next.
                await TargetListItemService.UpdateTargetListItemAsync(item);
            }

            Console.WriteLine($"Successfully updated priority to {_bulkPriority} for {selectedItems.Count} targets");

            // Reload data
            await LoadTargetListsAndItems();
            // Reload runs before re-search so the search works from freshly loaded items rather
            // than the locally mutated ones.
            await HandleSearch();
            ClearSelection();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error updating bulk priority: " + ex.Message);
        }
    }

    private async Task ApplyBulkMove()
    {
        // Guid.Empty means no destination list was picked.
        if (_bulkTargetListId == Guid.Empty)
        {
            Console.WriteLine("Please select a target list first.");
            return;
        }

        try
        {
            var selectedItems = allTargetListItems.Where(i => _selectedTargets.Contains(i.Id)).ToList();

            foreach (var item in selectedItems)
            {
                // Same sequential, partial-on-failure behaviour as ApplyBulkPriority; only
                // TargetListId is changed locally, so TargetListName stays stale until the reload.
                item.TargetListId = _bulkTargetListId;
                await TargetListItemService.UpdateTargetListItemAsync(item);
            }

            Console.WriteLine($"Successfully moved {selectedItems.Count} targets to new list");

            // Reload data
            await LoadTargetListsAndItems();
            await HandleSearch();
            ClearSelection();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error moving targets: " + ex.Message);
        }
    }

    // Quick sort controls
    private async Task OnQuickSortFieldChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<TargetSortField, TargetSortField> args)
    {
        // Only the field changes here; the direction comes from the existing sortAscending value.
        currentSortField = args.Value;
        await ApplySorting();
        SavePageState();
        StateHasChanged();
    }

    /// <summary>
    /// Fields without a case here fall back to the enum member name, unlocalized.
    /// </summary>
    private string GetQuickSortFieldDisplayName(TargetSortField field) => field switch
    {
        TargetSortField.Priority => localizer["Priority"],
        TargetSortField.Name => localizer["Name"],
        TargetSortField.ObjectType => localizer["ObjectType"],
        TargetSortField.Magnitude => localizer["Magnitude"],
        TargetSortField.RightAscension => localizer["RightAscension"],
        TargetSortField.Declination => localizer["Declination"],
        _ => field.ToString()
    };

    private async Task ApplySorting()
    {
        // With nothing filtered, allFilteredResults and the current page keep their previous
        // order.
        if (currentFilteredTargetItems == null || !currentFilteredTargetItems.Any())
            return;

        // The projection replaces allFilteredResults wholesale; loading the current page and
        // queueing visible data afterwards keeps the shown page in step with the new order.
        allFilteredResults = await TargetSearchExecutionService.ProjectAsync(
            currentFilteredTargetItems,
            currentSortField,
            sortAscending);

        LoadCurrentPage();
        QueueVisiblePageDataLoads();
        SavePageState();
    }


    /// <summary>
    /// Narrows the session's per-standard-filter profiles to the filters allowed for this target.
    /// Equipment assignments that carry a standard filter win. For example, with session profiles
    /// {L, R, Ha} and equipment giving {L, R}, the result is {L, R} whatever relevantFilters says.
    /// </summary>
    private Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetFilterAssignmentsForTarget(
        List<ECameraFilter>? relevantFilters)
    {
        var assignments = SessionData.FilterMoonAvoidanceProfiles ?? new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>();
        var allowedStandardFilters = Helpers.EquipmentFilterContextHelper
            .GetRelevantAssignments(GetCurrentContextEquipmentSet(), relevantFilters)
            .Where(a => a.StandardFilter.HasValue)
            .Select(a => a.StandardFilter!.Value)
            .ToHashSet();

        // When the equipment context yields no standard filters, the target's own relevantFilters
        // decide; with relevantFilters [Ha] the example above gives {Ha}.
        if (allowedStandardFilters.Count == 0)
        {
            if (relevantFilters == null || !relevantFilters.Any())
            {
                // Returns the session dictionary instance itself, or a fresh empty one, so a
                // caller changing it changes SessionData too.
                return assignments;
            }

            return assignments
                .Where(kvp => relevantFilters.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        return assignments
            .Where(kvp => allowedStandardFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    /// <summary>
    /// Delegates to the helper with the current equipment set, the v2 assignments and the session
    /// profiles. Before EnsureMoonAvoidanceAssignmentsLoadedAsync has filled the v2 list, the
    /// helper receives an empty list.
    /// </summary>
    private Dictionary<string, MoonAvoidanceProfileDto> GetNamedFilterAssignmentsForTarget(
        List<ECameraFilter>? relevantFilters)
    {
        return Helpers.EquipmentFilterContextHelper.GetMappedProfilesByName(
            GetCurrentContextEquipmentSet(),
            _moonAvoidanceAssignmentsV2,
            SessionData.FilterMoonAvoidanceProfiles,
            relevantFilters);
    }

    /// <summary>
    /// Takes the same inputs as GetNamedFilterAssignmentsForTarget and differs only in the helper
    /// method it calls.
    /// </summary>
    private Dictionary<string, MoonAvoidanceProfileDto> GetFilterProfilesByNameForTarget(
        List<ECameraFilter>? relevantFilters)
    {
        return Helpers.EquipmentFilterContextHelper.GetMappedProfilesByNameIncludingUnmapped(
            GetCurrentContextEquipmentSet(),
            _moonAvoidanceAssignmentsV2,
            SessionData.FilterMoonAvoidanceProfiles,
            relevantFilters);
    }

    /// <summary>
    /// Uses only equipment and relevantFilters, so the result does not depend on whether moon
    /// avoidance data is loaded.
    /// </summary>
    private IReadOnlyList<string> GetAllowedFilterNamesForTarget(
        List<ECameraFilter>? relevantFilters)
    {
        return Helpers.EquipmentFilterContextHelper.GetAllowedFilterNames(
            GetCurrentContextEquipmentSet(),
            relevantFilters);
    }

    /// <summary>
    /// Its result depends on the v2 list, so calling it before loading can report a different set
    /// than after.
    /// </summary>
    private IReadOnlyList<string> GetMissingMoonAvoidanceFiltersForTarget(
        List<ECameraFilter>? relevantFilters)
    {
        return Helpers.EquipmentFilterContextHelper.GetMissingMoonAvoidanceFilters(
            GetCurrentContextEquipmentSet(),
            _moonAvoidanceAssignmentsV2,
            SessionData.FilterMoonAvoidanceProfiles,
            relevantFilters);
    }

    /// <summary>
    /// Prefers equipment resolved from the observatory context. Only when that yields nothing does
    /// it fall back to the equipment picked in the bulk dialog.
    /// </summary>
    private IReadOnlyList<EquipmentDto> GetCurrentContextEquipmentSet()
    {
        var observatoryContextEquipments = Helpers.EquipmentFilterContextHelper.ResolveObservatoryContextEquipment(SessionData);
        if (observatoryContextEquipments.Count > 0)
        {
            return observatoryContextEquipments;
        }

        var selectedEquipment = Helpers.EquipmentFilterContextHelper.ResolveEquipment(
            SessionData,
            _selectedEquipmentId == Guid.Empty ? null : _selectedEquipmentId);

        // Returns at most one item on the fallback path, and an empty array when nothing resolves,
        // so callers can enumerate the result without a null check.
        return selectedEquipment == null
            ? Array.Empty<EquipmentDto>()
            : new[] { selectedEquipment };
    }

    private async Task EnsureMoonAvoidanceAssignmentsLoadedAsync()
    {
        // Count is the cache test, so an empty list, whether loaded from the service or set after
        // a failure, is requested again on the next call.
        if (_moonAvoidanceAssignmentsV2.Count > 0)
        {
            return;
        }

        try
        {
            _moonAvoidanceAssignmentsV2 = await MoonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "[TargetSearch] Unable to load v2 moon avoidance assignments");
            // A failure is replaced with an empty list so the getters above can still run with
            // session profiles alone.
            _moonAvoidanceAssignmentsV2 = new List<UserFilterMoonAvoidanceAssignmentDto>();
        }
    }
}
