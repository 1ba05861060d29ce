/*
 * Handles the scheduler targets section's UI events: menu and grouping choices, view and panel
 * toggles saved as user preferences, search, filter, sort and paging, target selection and archive
 * confirmation, the create and edit dialogs, in-place target updates, and the captured-image
 * preview. Most handlers change shared fields and then either rerun FilterAndSortTargetsAsync or
 * RefreshTargets, or just request a re-render. Chart and imaging-possibility loads run only for
 * the visible page in _pagedTargets. Imaging loads are started on Task.Run without awaiting,
 * unless UseManualImagingLoadInBrowser leaves them to a per-target manual load. Archiving is two
 * steps: a handler sets the message and opens the confirm dialog, and HandleDeleteConfirm does the
 * work, giving the bulk selection priority over a single pending id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Blazor.Model.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Buttons;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Shared.Services.Astronomy;
using System.Collections.Concurrent;
using System.Linq;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection
{
    /// <summary>
    /// Routes mobile menu item ids to their handlers, and unknown ids do nothing. Each toggle
    /// passes the negation of its current field, so choosing the same item twice restores the first
    /// state. Only the image toggle calls StateHasChanged itself, because ToggleImagesVisibility
    /// just flips a field.
    /// </summary>
    private async Task OnMobileActionsSelected(string itemId)
    {
        switch (itemId)
        {
            case "add_target":
                await ShowCreateTargetDialog();
                break;
            case "view-normal":
                await SetViewModeAsync("normal");
                break;
            case "view-compact":
                await SetViewModeAsync("compact");
                break;
            case "view-tree":
                await SetViewModeAsync("tree");
                break;
            case "toggle-images":
                ToggleImagesVisibility();
                StateHasChanged();
                break;
            case "toggle-charts":
                await OnShowChartsChanged(!_showCharts);
                break;
            case "toggle-imaging":
                await OnShowImagingPossibilitiesChanged(!_showImagingPossibilities);
                break;
            case "toggle-auto-expand-charts":
                await OnAutoExpandChartsDesktopMauiChanged(!_autoExpandChartsDesktopMaui);
                break;
            case "toggle-auto-expand-imaging":
                await OnAutoExpandImagingDesktopMauiChanged(!_autoExpandImagingDesktopMaui);
                break;
            case "manage_templates":
                ShowManageTemplatesDialog();
                break;
            case "refresh_targets":
                await RefreshTargetsFromUi();
                break;
            case "regrade_active":
                await RegradeClientActiveTargetsFromSearchAsync();
                break;
        }
    }

    /// <summary>
    /// Mobile grouping always writes _targetGroupBy, whatever the view mode. Any unrecognized id,
    /// including an empty one, falls back to None.
    /// </summary>
    private Task OnMobileGroupBySelected(string itemId)
    {
        _targetGroupBy = itemId switch
        {
            "group-objecttype" => TargetGroupByOption.ObjectType,
            "group-status" => TargetGroupByOption.Status,
            "group-priority" => TargetGroupByOption.PriorityRange,
            "group-template" => TargetGroupByOption.Template,
            _ => TargetGroupByOption.None
        };

        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The desktop keeps tree grouping (_treeGroupBy) apart from card grouping (_targetGroupBy), so
    /// choosing a grouping in tree view leaves the card view's grouping as it was, and the reverse.
    /// </summary>
    private Task OnDesktopGroupBySelected(string itemId)
    {
        var nextGroupBy = itemId switch
        {
            "group-objecttype" => TargetGroupByOption.ObjectType,
            "group-status" => TargetGroupByOption.Status,
            "group-priority" => TargetGroupByOption.PriorityRange,
            "group-template" => TargetGroupByOption.Template,
            _ => TargetGroupByOption.None
        };

        if (_targetViewMode == "tree")
        {
            _treeGroupBy = nextGroupBy;
        }
        else
        {
            _targetGroupBy = nextGroupBy;
        }

        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds the primary modifier only to the button whose mode matches _targetViewMode, which marks
    /// the active view.
    /// </summary>
    private string GetViewModeButtonClass(string mode) =>
        _targetViewMode == mode
            ? "am-action-btn am-action-btn--primary"
            : "am-action-btn";

    /// <summary>
    /// The button is highlighted while images are shown, that is, when _hideImages is false.
    /// </summary>
    private string GetImageToggleButtonClass() =>
        _hideImages
            ? "am-action-btn"
            : "am-action-btn am-action-btn--primary";

    private void ToggleImagesVisibility()
    {
        _hideImages = !_hideImages;
    }

    /// <summary>
    /// Separate keys let the mobile and desktop platforms remember their view modes independently.
    /// </summary>
    private string GetTargetViewModePreferenceKey()
    {
        return _isMobilePlatform
            ? SchedulerTargetViewModeMobileKey
            : SchedulerTargetViewModeDesktopKey;
    }

    /// <summary>
    /// Converts the string status filter into the enum the tree view uses. Any other string, or
    /// null, gives null.
    /// </summary>
    private Shared.Model.Enums.ScheduledTargetStatus? GetTreeSelectedStatus()
    {
        return _targetStatusFilter switch
        {
            "Active" => Shared.Model.Enums.ScheduledTargetStatus.Active,
            "Paused" => Shared.Model.Enums.ScheduledTargetStatus.Paused,
            "Completed" => Shared.Model.Enums.ScheduledTargetStatus.Completed,
            "Archived" => Shared.Model.Enums.ScheduledTargetStatus.Archived,
            _ => null
        };
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, so this can be called from
    /// non-UI contexts.
    /// </summary>
    private Task OnTreeFiltersChanged()
    {
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The preference save is not awaited, so its failures are not seen here. Chart loading starts
    /// only when the toggle turns on and the page has targets, and turning it off does not clear
    /// charts already loaded.
    /// </summary>
    private Task OnShowChartsChanged(bool value)
    {
        _showCharts = value;
        _ = UserPreferenceService.SetPreferenceAsync(SchedulerTargetsShowChartsKey, value, alsoOnline: true);

        if (value && _pagedTargets.Any())
        {
            StartChartLoadForCurrentPage();
        }

        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// With the toggle on and targets visible, the browser manual mode only logs and leaves loading
    /// to per-target requests. Otherwise a load for the page starts on the thread pool without
    /// being awaited.
    /// </summary>
    private Task OnShowImagingPossibilitiesChanged(bool value)
    {
        _showImagingPossibilities = value;
        _ = UserPreferenceService.SetPreferenceAsync(SchedulerTargetsShowImagingPossibilitiesKey, value, alsoOnline: true);

        if (value && _pagedTargets.Any())
        {
            if (UseManualImagingLoadInBrowser)
            {
                Logger.LogDebug("[SchedulerTargetsSection] Imaging possibilities enabled in browser; waiting for manual target load");
            }
            else
            {
                _ = Task.Run(async () =>
                {
                    await LoadInitialImagingPossibilitiesForTargets();
                });
            }
        }

        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unlike the show toggles, this awaits the preference save before starting loads. Charts load
    /// only if effective chart display is also on and the page has targets.
    /// </summary>
    private async Task OnAutoExpandChartsDesktopMauiChanged(bool value)
    {
        _autoExpandChartsDesktopMaui = value;
        await UserPreferenceService.SetPreferenceAsync(SchedulerTargetsAutoExpandChartsDesktopMauiKey, value, alsoOnline: true);

        if (value && GetEffectiveShowCharts() && _pagedTargets.Any())
        {
            StartChartLoadForCurrentPage();
        }

        StateHasChanged();
    }

    private async Task OnAutoExpandImagingDesktopMauiChanged(bool value)
    {
        _autoExpandImagingDesktopMaui = value;
        await UserPreferenceService.SetPreferenceAsync(SchedulerTargetsAutoExpandImagingDesktopMauiKey, value, alsoOnline: true);

        // Needs all four conditions. In browser manual mode, auto-expand never starts a bulk
        // imaging load.
        if (value && GetEffectiveShowImagingPossibilities() && _pagedTargets.Any() && !UseManualImagingLoadInBrowser)
        {
            _ = Task.Run(async () => await LoadInitialImagingPossibilitiesForTargets());
        }

        StateHasChanged();
    }

    /// <summary>
    /// Going back to page 1 keeps a narrowed result from leaving the user on a page past its end.
    /// Filtering runs without being awaited.
    /// </summary>
    private void OnSearchInput(InputEventArgs args)
    {
        _targetSearchText = args.Value;
        _currentPage = 1;
        _ = FilterAndSortTargetsAsync();
    }

    /// <summary>
    /// The event args are not read. The handler resets to page 1 and reruns RefreshTargets(false)
    /// instead of only re-filtering locally.
    /// </summary>
    private void OnStatusFilterChanged(ChangeEventArgs<string, string> args)
    {
        _currentPage = 1;
        _ = RefreshTargets(false);
    }

    private void OnSortFieldChanged(ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField> args)
    {
        _ = FilterAndSortTargetsAsync();
    }

    private void ToggleSortDirection()
    {
        _sortAscending = !_sortAscending;
        _ = FilterAndSortTargetsAsync();
    }

    /// <summary>
    /// Filtering is awaited first so that _pagedTargets holds the new page before the chart,
    /// image-history and imaging loads read it. Image history loads on every page change, while
    /// charts and imaging depend on their effective toggles.
    /// </summary>
    private async Task OnPageChanged((int Page, int PageSize) args)
    {
        _currentPage = args.Page;
        _pageSize = args.PageSize;
        await FilterAndSortTargetsAsync();

        if (GetEffectiveShowCharts())
        {
            StartChartLoadForCurrentPage();
        }

        StartImageHistoryLoadForCurrentPage();

        if (GetEffectiveShowImagingPossibilities())
        {
            if (UseManualImagingLoadInBrowser)
            {
                Logger.LogDebug("[SchedulerTargetsSection] Page changed in browser; keeping imaging possibilities manual for {TargetCount} visible targets", _pagedTargets.Count);
            }
            else
            {
                _ = Task.Run(async () =>
                {
                    await LoadInitialImagingPossibilitiesForTargets();
                });
            }
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Loads one target's imaging possibilities on demand. It returns silently for an unknown
    /// target, when no observatory is selected, when a load for the target is already marked in
    /// either tracking map, or when the target has no DSO data. The window runs from the first day
    /// of the current month to the same day a year later, so any day in month 5 gives month 5, day
    /// 1, through month 5, day 1 of the next year.
    /// </summary>
    private async Task HandleLoadInitialImagingPossibilities(Guid targetId)
    {
        var target = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        if (target == null || SelectedObservatory == null)
            return;

        if ((_imagingLoadingStates.TryGetValue(targetId, out var isLoading) && isLoading) ||
            _loadingImagingPossibilities.ContainsKey(targetId))
            return;

        var dso = _dsoData.GetValueOrDefault(targetId);
        if (dso == null)
            return;

        try
        {
            // Both loading markers are set before the first render, so the spinner appears and any
            // repeat call stops at the guard above.
            _imagingLoadingStates[targetId] = true;
            _loadingImagingPossibilities.TryAdd(targetId, default);
            await InvokeAsync(StateHasChanged);

            var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var monthEnd = monthStart.AddYears(1);

            var result = await ImagingPossibilitiesExecutionService.CalculateAsync(
                CreateImagingCalculationRequest(target, dso, monthStart, monthEnd));
            
            // On success the result is stored, the target is marked ready for the year overview,
            // and its "load full year" button is removed.
            _imagingPossibilitiesData[targetId] = result;
            
            _yearOverviewReadyTargets[targetId] = default;
            _showLoadFullYearButtons.TryRemove(targetId, out _);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[SchedulerTargetsSection] Error manually loading imaging possibilities for target {TargetId}", targetId);
            // On failure an empty list is stored, so the target has a data entry, and the
            // year-overview markers are left as they were.
            _imagingPossibilitiesData[targetId] = new List<DailyImagingPossibility>();
        }
        finally
        {
            // The finally block clears both loading markers even after an exception, so the target
            // can be loaded again.
            _imagingLoadingStates[targetId] = false;
            _loadingImagingPossibilities.TryRemove(targetId, out _);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Values without a mapping fall back to the enum member's name.
    /// </summary>
    private string GetSortFieldDisplayName(ScheduledTargetSortField field) =>
        field switch
        {
            ScheduledTargetSortField.Priority => "Priority",
            ScheduledTargetSortField.Name => "Name",
            ScheduledTargetSortField.Status => "Status",
            ScheduledTargetSortField.CreatedDate => "Created Date",
            _ => field.ToString()
        };

    /// <summary>
    /// The primary style marks descending order.
    /// </summary>
    private string GetSortDirectionButtonClass() => _sortAscending
        ? "am-action-btn"
        : "am-action-btn am-action-btn--primary";

    private string GetSortDirectionIcon() => _sortAscending
        ? "e-icons e-sorting-2"
        : "e-icons e-sorting-3";

    private void OnCardGroupByChanged(ChangeEventArgs<TargetGroupByOption, TargetGroupByOption> args)
    {
        _targetGroupBy = args.Value;
        StateHasChanged();
    }

    private string GetCardGroupByDisplayName(TargetGroupByOption option) =>
        option switch
        {
            TargetGroupByOption.None => localizer["NoGrouping"],
            TargetGroupByOption.ObjectType => localizer["ObjectType"],
            TargetGroupByOption.Status => localizer["Status"],
            TargetGroupByOption.PriorityRange => localizer["PriorityRange"],
            TargetGroupByOption.Template => localizer["SchedulerTemplate"],
            _ => option.ToString()
        };

    /// <summary>
    /// Returns false for an empty displayed list, so the header checkbox is never checked when
    /// nothing is shown. Selected ids that are not displayed do not affect the result.
    /// </summary>
    private bool IsAllSelected()
    {
        return _displayedTargets.Any() && _displayedTargets.All(t => _selectedTargets.Contains(t.Id));
    }

    /// <summary>
    /// True when anything is selected but not every displayed target is. This includes the case
    /// where every selected id belongs to a target that is not displayed.
    /// </summary>
    private bool IsPartiallySelected()
    {
        return _selectedTargets.Any() && !IsAllSelected();
    }

    /// <summary>
    /// Selecting all replaces the set with the displayed ids only, which drops any selected ids
    /// outside the current display.
    /// </summary>
    private void HandleSelectAllChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        if (args.Checked)
        {
            // Select all currently displayed targets
            _selectedTargets = _displayedTargets.Select(t => t.Id).ToHashSet();
        }
        else
        {
            // Clear selection
            _selectedTargets.Clear();
        }
        StateHasChanged();
    }

    private void HandleTargetSelected((Guid Id, bool IsSelected) args)
    {
        // HashSet Add and Remove ignore duplicates and missing ids, so repeated events leave the
        // set consistent.
        if (args.IsSelected)
        {
            _selectedTargets.Add(args.Id);
        }
        else
        {
            _selectedTargets.Remove(args.Id);
        }
        StateHasChanged();
    }

    private void ClearSelection()
    {
        _selectedTargets.Clear();
    }

    private async Task HandleBulkDelete()
    {
        // Only prepares the message and opens the dialog. The archiving itself happens in
        // HandleDeleteConfirm when the dialog reports its result.
        if (!_selectedTargets.Any()) return;
        _deleteConfirmMessage = $"Archive {_selectedTargets.Count} selected target(s)? They will be hidden from normal scheduler views, and linked community targets will stay intact.";
        if (_deleteConfirmDialog != null)
        {
            await _deleteConfirmDialog.Show();
        }
    }

    private async Task HandleDeleteConfirm(bool confirmed)
    {
        // Cancelling clears both the pending single id and the whole selection, so the next
        // confirmation cannot act on stale choices.
        if (!confirmed)
        {
            _targetToDeleteId = Guid.Empty; // Reset
            _selectedTargets.Clear();
            _deleteConfirmMessage = string.Empty;
            return;
        }

        try
        {
            // When a bulk selection exists it takes priority, and any pending single id is
            // ignored.
            if (_selectedTargets.Any())
            {
                // Bulk delete
                foreach (var targetId in _selectedTargets.ToList())
                {
                    // Iterates over a copy of the set and deletes one target at a time. An
                    // exception stops the remaining deletes and skips the refresh and the
                    // selection clear, while the finally block still resets the id and the
                    // message.
                    await TargetService.DeleteScheduledTargetAsync(targetId);
                }
                _selectedTargets.Clear();
            }
            else if (_targetToDeleteId != Guid.Empty)
            {
                // Single delete
                await TargetService.DeleteScheduledTargetAsync(_targetToDeleteId);
            }

            // A full refresh reloads the list once the deletes have finished.
            await RefreshTargets(true);
        }
        finally
        {
            _targetToDeleteId = Guid.Empty; // Reset
            _deleteConfirmMessage = string.Empty;
        }
    }

    private void HandleDeleteTargetById(Guid targetId)
    {
        // Falls back to a generic message when the id is not in _scheduledTargets. Show is not
        // awaited here.
        var target = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
        _targetToDeleteId = targetId;
        _deleteConfirmMessage = target != null
            ? $"Archive '{target.Name}'? It will be hidden from normal scheduler views, and any linked community target will stay intact."
            : "Archive this target? It will be hidden from normal scheduler views, and any linked community target will stay intact.";
        _deleteConfirmDialog?.Show();
    }

    private async Task ShowCreateTargetDialog()
    {
        // Does nothing if the dialog reference has not been set yet. The observatory and equipment
        // ids are null when none is selected.
        if (_createTargetDialog != null)
        {
            // Pass cached location/equipment from parent as default values
            await _createTargetDialog.ShowAsync(
                SelectedObservatory?.Id,
                SelectedEquipment?.Id,
                null,
                true,
                false);
        }
    }

    /// <summary>
    /// Used by load-completion and update callbacks. It returns without rendering while the edit
    /// dialog is open.
    /// </summary>
    private Task RequestBackgroundUiRefresh()
    {
        // While editing, avoid UI refreshes from load-completion/update callbacks.
        if (_showEditTargetDialog)
        {
            return Task.CompletedTask;
        }

        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Closing needs no cleanup here, so this completes at once.
    /// </summary>
    private Task CloseCreateTargetDialog()
    {
        return Task.CompletedTask;
    }

    private void ShowManageTemplatesDialog()
    {
        _showManageTemplatesDialog = true;
    }

    /// <summary>
    /// A full refresh runs after any template change.
    /// </summary>
    private async Task HandleTemplatesChanged()
    {
        // Refresh targets (if a template was deleted, targets might have changed)
        await RefreshTargets(true);
    }

    private async Task HandleTargetCreated(ScheduledTargetDto createdTarget)
    {
        await RefreshTargets(true);
    }

    /// <summary>
    /// A null target is ignored.
    /// </summary>
    private void HandleEditTarget(ScheduledTargetDto target)
    {
        if (target == null)
        {
            return;
        }

        // Prefer the entry from the unfiltered source list, falling back to the passed target
        _targetToEdit = _scheduledTargets?.FirstOrDefault(t => t.Id == target.Id) ?? target;
        _showEditTargetDialog = true;
    }

    private void CloseEditTargetDialog()
    {
        _showEditTargetDialog = false;
        _targetToEdit = null;
    }

    /// <summary>
    /// Closing first clears _showEditTargetDialog, so RequestBackgroundUiRefresh renders again
    /// during the refresh that follows.
    /// </summary>
    private async Task HandleTargetUpdatedDialog(ScheduledTargetDto updatedTarget)
    {
        CloseEditTargetDialog();
        await RefreshTargets(true);
    }

    /// <summary>
    /// Applies a saved edit without reloading every target. The order matters: replace the DTO in
    /// every list, rebuild the DSO data, drop that target's chart, imaging, summary and
    /// year-overview state, then re-filter so the paged list is current before loads restart, then
    /// snapshot the cache and render.
    /// </summary>
    private async Task HandleTargetUpdated(ScheduledTargetDto target)
    {
        // Update the target in-place instead of a full refresh
        
        // Update the target in all collections for consistency
        UpdateTargetInCollections(target);
        
        // Refresh DSO data
        PopulateDSOData();

        // Clear stale chart and imaging data for this target so it gets recalculated
        _chartDataByTarget.TryRemove(target.Id, out _);
        _imagingPossibilitiesData.TryRemove(target.Id, out _);

        // Clear captured images summary to force refresh on next display
        _capturedImagesSummaries.TryRemove(target.Id, out _);
        // Adding the id back shows the "load full year" button again, and removing it from both
        // year-overview maps lets the year overview start fresh.
        _showLoadFullYearButtons.TryAdd(target.Id, default);
        _yearOverviewReadyTargets.TryRemove(target.Id, out _);
        _yearOverviewLoadingTargets.TryRemove(target.Id, out _);
        
        // If CapturedImagesSummary is included in the response, update it
        if (target.CapturedImagesSummary != null)
        {
            // When the response includes a summary, it replaces the one cleared above, so no
            // refetch is needed.
            _capturedImagesSummaries[target.Id] = target.CapturedImagesSummary;
        }
        
        // Re-filter and sort to ensure display order is correct
        await FilterAndSortTargetsAsync();

        // Reload chart data for the current page if charts are enabled.
        if (GetEffectiveShowCharts() && _pagedTargets.Any())
        {
            StartChartLoadForCurrentPage();
        }

        // Reload imaging possibilities for the current page if imaging possibilities are enabled.
        if (GetEffectiveShowImagingPossibilities() && _pagedTargets.Any() && !UseManualImagingLoadInBrowser)
        {
            _ = Task.Run(async () =>
            {
                await LoadInitialImagingPossibilitiesForTargets();
            });
        }
        
        // Update cached state
        UpdateCachedTargetsState();
        
        // Trigger UI update
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The three lists are kept separately, so the DTO has to be replaced in each. A list without
    /// that id is left unchanged.
    /// </summary>
    private void UpdateTargetInCollections(ScheduledTargetDto updatedTarget)
    {
        ReplaceTarget(_scheduledTargets, updatedTarget);
        ReplaceTarget(_displayedTargets, updatedTarget);
        ReplaceTarget(_pagedTargets, updatedTarget);
    }

    /// <summary>
    /// Replaces only the first entry with a matching Id and does nothing when there is no match.
    /// </summary>
    private static void ReplaceTarget(List<ScheduledTargetDto> targets, ScheduledTargetDto updatedTarget)
    {
        var index = targets.FindIndex(t => t.Id == updatedTarget.Id);
        if (index >= 0)
        {
            targets[index] = updatedTarget;
        }
    }

    /// <summary>
    /// Updates the cached targets state with current in-memory data.
    /// </summary>
    private void UpdateCachedTargetsState()
    {
        // Without a cache key nothing is cached. Otherwise the dictionaries and the target list
        // are copied, so later changes to the live collections do not alter the cached entry,
        // while Templates is assigned as is, not copied.
        if (string.IsNullOrWhiteSpace(_currentCacheKey))
        {
            return;
        }

        // Snapshot the collections into the cache entry.
        _targetsCache[_currentCacheKey] = new CachedTargetsState
        {
            Targets = _scheduledTargets.ToList(),
            Templates = _schedulerTargetTemplates,
            CapturedSummaries = new Dictionary<Guid, CapturedImageSummaryDto>(_capturedImagesSummaries),
            CapturedImagesByTarget = new Dictionary<Guid, List<CapturedImageDto>>(_capturedImagesByTargetCache),
            DsoData = new Dictionary<Guid, DeepSkyObjectDto>(_dsoData),
            ImagingPossibilitiesData = new Dictionary<Guid, List<DailyImagingPossibility>>(_imagingPossibilitiesData),
            ImageHistoryCache = new Dictionary<Guid, List<ImageHistoryItemDto>>(_imageHistoryCache)
        };
    }

    /// <summary>
    /// Handle ViewSessionsClick event - fired when user clicks "View Captured Sessions" button (opens separate dialog)
    /// </summary>
    private void HandleViewSessions(Guid targetId)
    {
        // Only displayed targets are searched, so an id that is filtered out opens nothing.
        var target = _displayedTargets.FirstOrDefault(t => t.Id == targetId);
        if (target != null)
        {
            _targetToViewSessions = target;
            _showViewSessionsDialog = true;
        }
    }

    private void CloseViewSessionsDialog()
    {
        _showViewSessionsDialog = false;
        _targetToViewSessions = null;
    }

    /// <summary>
    /// Handle ViewCaptures event - fired when user clicks captures icon in card (opens CapturedImagesDialog directly)
    /// </summary>
    private void HandleViewCaptures(Shared.Model.DTO.Scheduler.ScheduledTargetDto target)
    {
        // A null panel number opens the captures dialog without a preselected mosaic panel.
        _targetToViewCapturedImages = target;
        _initialPanelNumberForCapturedImages = null;
        _showCapturedImagesDialog = true;
    }

    /// <summary>
    /// Handle ViewCapturedImages event with optional panel number for mosaic panel icon clicks
    /// </summary>
    private Task HandleViewCapturedImagesWithPanel((Shared.Model.DTO.Scheduler.ScheduledTargetDto Target, int? PanelNumber) args)
    {
        // Same as HandleViewCaptures, but keeps the clicked mosaic panel so the dialog can open on
        // it.
        _targetToViewCapturedImages = args.Target;
        _initialPanelNumberForCapturedImages = args.PanelNumber;
        _showCapturedImagesDialog = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handle image click from CapturedImagesDialog - open image preview
    /// </summary>
    private async Task HandleCapturedImageClick(ImageHistoryItemDto image)
    {
        // Cancels any running full-resolution download and clears the generated, original-variant
        // and full-resolution preview state left from the previous image before the new one is
        // assigned.
        CancelAndDisposeFullResolutionDownload();
        ResetGeneratedPreviewImageState();
        ResetOriginalVariantPreviewState(true);
        ResetFullResolutionPreviewState(true);
        _previewImageHistoryItem = image;
        _previewCalibrationVariantInfo = null;
        
        // Also find and set the CapturedImageDto from our cache for metadata access
        if (_previewCapturedImage?.Id != image.Id)
        {
            _previewCapturedImage = FindCapturedImage(image.Id);
        }
        
        // The preview opens and renders first. The generated preview then loads without being
        // awaited and fills in when ready, while the calibration info is awaited and followed by a
        // second render.
        _showImagePreview = true;
        await InvokeAsync(StateHasChanged);
        _ = EnsureGeneratedPreviewImageAsync(image.Id);
        
        // Load calibration variant info
        await LoadCalibrationVariantInfoAsync(image.Id);
        
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleCapturedImageDataClick(CapturedImageDto image)
    {
        // Unlike the history-item click, this does not reset the generated preview, change the
        // history item or open the preview. It swaps the captured image and reloads its
        // calibration info.
        CancelAndDisposeFullResolutionDownload();
        ResetOriginalVariantPreviewState(true);
        ResetFullResolutionPreviewState(true);

        _previewCapturedImage = image;
        _previewCalibrationVariantInfo = null;
        await LoadCalibrationVariantInfoAsync(image.Id);
    }

    /// <summary>
    /// Get the largest available preview image base64 from the captured image and history item thumbnails
    /// </summary>
    private string GetPreviewImageBase64()
    {
        // Picks the longest non-blank thumbnail string. For example, lengths of 0, 4000 and 120
        // select the history item's thumbnail.
        return GetLargestPreviewPayload(
            _previewCapturedImage?.ThumbnailBase64,
            _previewImageHistoryItem?.ThumbnailBase64,
            _previewCapturedImage?.MicroThumbnailBase64);
    }

    /// <summary>
    /// Returns null when every candidate is null or whitespace. Because OrderByDescending is
    /// stable, equal lengths keep the earliest argument.
    /// </summary>
    private static string? GetLargestPreviewPayload(params string?[] candidates)
    {
        return candidates
            .Where(candidate => !string.IsNullOrWhiteSpace(candidate))
            .OrderByDescending(candidate => candidate!.Length)
            .FirstOrDefault();
    }

    private async Task EnsureGeneratedPreviewImageAsync(Guid imageId)
    {
        // Runs only for an eligible history item that is still the one being previewed. This is
        // checked once at the start, so a call for an image the user has already left returns
        // without a request.
        if (_previewImageHistoryItem is not { PreviewEligibility: "eligible" } ||
            _previewImageHistoryItem.Id != imageId)
        {
            return;
        }

        _previewImageStatus = "Loading preview image...";
        await InvokeAsync(StateHasChanged);

        try
        {
            // When the generated result reports that its replacement is the capture bytes, the
            // ViewPreview variant of the captured image is also fetched. Otherwise the same result
            // is reused as the original.
            var previewResult = await ImageRetrievalService.GetGeneratedImageAsync(
                imageId,
                ImagePreviewByteLimits.ClientPreviewMaxPayloadBytes);
            var originalPreviewResult = previewResult.PreviewReplacementIsCaptureBytes
                ? await ImageRetrievalService.GetCapturedImageAsync(
                    imageId,
                    ImageHistoryVariant.ViewPreview,
                    ImagePreviewByteLimits.ClientPreviewMaxPayloadBytes)
                : previewResult;

            // A preview that is not ready only updates the status. The finally block still renders
            // it.
            if (previewResult.GeneratedNotReady)
            {
                _previewImageStatus = "Preview is still generating. Try again shortly.";
                return;
            }

            if (previewResult.Success && previewResult.Data != null && previewResult.Data.Length > 0)
            {
                // If TryCreateDataUrl refuses the payload, the data URL stays null and the status
                // explains that it exceeds the client limit. The retrieval result prefers the
                // original if it succeeded and falls back to the generated one.
                _previewImageDataUrl = ImagePreviewByteLimits.TryCreateDataUrl(
                    previewResult.Data,
                    previewResult.ContentType,
                    out var previewDataUrl)
                    ? previewDataUrl
                    : null;
                _previewImageStatus = _previewImageDataUrl == null
                    ? "Preview image from server; exceeds client display limit."
                    : previewResult.PreviewReplacementIsCaptureBytes
                        ? "Using capture bytes for client display."
                        : "Preview image from server.";
                _imageRetrievalResult = originalPreviewResult.Success
                    ? originalPreviewResult
                    : previewResult;
                return;
            }

            // Used when the request did not succeed or returned no bytes. It falls back to a
            // generic text when the service gives no message.
            _previewImageStatus = previewResult.Message ?? "Preview unavailable.";
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[SchedulerTargetsSection] Error ensuring generated preview image for {ImageId}", imageId);
            _previewImageStatus = "Unable to load preview image.";
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clears only the generated-preview URL and status. _imageRetrievalResult is left as it is.
    /// </summary>
    private void ResetGeneratedPreviewImageState()
    {
        _previewImageDataUrl = null;
        _previewImageStatus = null;
    }
}
