/*
 * Handles the scheduler dashboard's target-level UI events. It covers editing, single and bulk
 * deletion, the session and captured-image viewers, AstroBin image assignment, Sky Atlas
 * navigation, and the filter, sort and pagination pipeline. The handlers share component state:
 * _allTargets, the derived _displayedTargets and _pagedTargets lists, _selectedTargets, and the
 * dialog flags and target fields. Update handlers patch the local lists by Id, call
 * FilterAndSortTargets to rebuild the displayed and paged views from _filteredScheduledTargets,
 * and then reload from the server. Deletion is a two-step exchange: HandleDeleteTarget or
 * HandleBulkDelete prepares state and opens the confirmation dialog, and HandleDeleteConfirm later
 * acts on that state.
 */
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboard : ApplicationComponentBase
{
    /// <summary>
    /// The created target is not inserted into any local list; it appears only once the reload
    /// completes, and the argument itself is unused.
    /// </summary>
    private async Task HandleTargetCreated(ScheduledTargetDto target)
    {
        // Reload data from server to ensure consistency
        await LoadTargetsAsync(false);
    }

    /// <summary>
    /// Prefers the instance already held in _allTargets with the same Id and falls back to the
    /// passed object when _allTargets is null or has no match. The edit target is stored before the
    /// flag is raised so the dialog renders with its data.
    /// </summary>
    private void HandleEditTarget(ScheduledTargetDto target)
    {
        if (target == null) return;

        // Find the target in the loaded collections to ensure we have the full object
        var fullTarget = _allTargets?.FirstOrDefault(t => t.Id == target.Id) ?? target;

        _targetToEdit = fullTarget;
        _showEditTargetDialog = true;
    }

    /// <summary>
    /// Clears both fields so the next opening of the dialog starts from the newly chosen target
    /// rather than a stale one.
    /// </summary>
    private void CloseEditTargetDialog()
    {
        _showEditTargetDialog = false;
        _targetToEdit = null;
    }

    /// <summary>
    /// Swaps in the updated object at the matching index of each list. Unlike HandleEditTarget, it
    /// dereferences _allTargets without a null check, so that list must already be loaded.
    /// Displayed and paged entries are patched only when the Id exists in _allTargets.
    /// </summary>
    private async Task HandleTargetUpdated(ScheduledTargetDto updatedTarget)
    {
        // Update the target in the collections
        var allIndex = _allTargets.FindIndex(t => t.Id == updatedTarget.Id);
        if (allIndex >= 0)
        {
            _allTargets[allIndex] = updatedTarget;

            // Also update in displayed and paged collections
            var displayedIndex = _displayedTargets.FindIndex(t => t.Id == updatedTarget.Id);
            if (displayedIndex >= 0)
            {
                _displayedTargets[displayedIndex] = updatedTarget;
            }

            var pagedIndex = _pagedTargets.FindIndex(t => t.Id == updatedTarget.Id);
            if (pagedIndex >= 0)
            {
                _pagedTargets[pagedIndex] = updatedTarget;
            }

            // Re-filter and sort to ensure correct display
            FilterAndSortTargets();

            // Force UI update to show the changes immediately
            StateHasChanged();
        }

        // The dialog closes whether or not the Id was found, and the server reload follows in
        // either case.
        CloseEditTargetDialog();

        // Reload data from server to ensure consistency
        await LoadTargetsAsync(false);
    }

    /// <summary>
    /// Only prepares the confirmation; nothing is deleted until HandleDeleteConfirm receives true.
    /// A non-empty _targetToDeleteId marks this as a single delete, and the message names the
    /// target when it is present in _allTargets.
    /// </summary>
    private async Task HandleDeleteTarget(Guid targetId)
    {
        var targetToDelete = _allTargets.FirstOrDefault(t => t.Id == targetId);

        _targetToDeleteId = targetId;
        _deleteConfirmMessage = targetToDelete != null
            ? $"Are you sure you want to delete '{targetToDelete.Name}'? This will also delete all associated sessions and cannot be undone."
            : "Are you sure you want to delete this target? This cannot be undone.";

        await _deleteConfirmDialog.Show();
    }

    /// <summary>
    /// The path is chosen from shared state. With a non-empty _targetToDeleteId, only that target
    /// is deleted, even if a selection exists. With an empty Id and a non-empty selection, every
    /// selected target is deleted. Cancelling resets the Id, the message and the selection.
    /// </summary>
    private async Task HandleDeleteConfirm(bool confirmed)
    {
        if (!confirmed)
        {
            _targetToDeleteId = Guid.Empty;
            _selectedTargets.Clear();
            _deleteConfirmMessage = "";
            return;
        }

        try
        {
            // Check if we're deleting multiple targets
            if (_targetToDeleteId == Guid.Empty && _selectedTargets.Any())
            {
                // Delete all selected targets
                foreach (var targetId in _selectedTargets.ToList())
                {
                    // Deletes run one at a time. If one throws, the loop stops, the earlier
                    // deletions stay done, and the later ones are skipped.
                    await TargetService.DeleteScheduledTargetAsync(targetId);
                }
                // The selection is cleared only after every delete succeeded; on an exception it
                // survives, because the finally block does not touch it.
                _selectedTargets.Clear();
            }
            else if (_targetToDeleteId != Guid.Empty)
            {
                // Delete single target
                await TargetService.DeleteScheduledTargetAsync(_targetToDeleteId);
            }

            // Runs after either path, but is skipped when any delete throws, so the list may then
            // show targets that were already removed.
            await LoadTargetsAsync(false);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error deleting target(s): {ex.Message}");
        }
        finally
        {
            // Resetting to Guid.Empty here is what lets a later HandleBulkDelete reach the bulk
            // branch, since that method never sets the Id itself.
            _targetToDeleteId = Guid.Empty;
            _deleteConfirmMessage = "";
        }
    }

    /// <summary>
    /// This Guid overload searches only _displayedTargets, so a target hidden by the current filter
    /// does nothing. The overload below takes the object as given.
    /// </summary>
    private void HandleViewSessions(Guid targetId)
    {
        var target = _displayedTargets.FirstOrDefault(t => t.Id == targetId);
        if (target != null)
        {
            _targetToViewSessions = target;
            _showViewSessionsDialog = true;
        }
    }

    private async Task HandleViewSessions(ScheduledTargetDto target)
    {
        _targetToViewSessions = target;
        _showViewSessionsDialog = true;
    }

    /// <summary>
    /// PanelNumber is forwarded so the captured-images dialog can open on a specific panel;
    /// HandleViewCaptures passes null to open it without one.
    /// </summary>
    private async Task HandleViewCapturedImages((ScheduledTargetDto Target, int? PanelNumber) args)
    {
        _targetToViewCapturedImages = args.Target;
        _initialPanelNumberForCapturedImages = args.PanelNumber;
        _showCapturedImagesDialog = true;
    }

    private async Task HandleViewCaptures(ScheduledTargetDto target)
    {
        _targetToViewCapturedImages = target;
        _initialPanelNumberForCapturedImages = null;
        _showCapturedImagesDialog = true;
    }

    /// <summary>
    /// Keeps the history item and reuses the current CapturedImageDto when its Id already matches,
    /// scanning the cache only on a change. FindCapturedImage may return null. The viewer opens at
    /// once. A thumbnail is fetched only when the item carries none and has a real Id; otherwise
    /// the embedded base64 is shown directly.
    /// </summary>
    private async Task HandleCapturedImageClick(Shared.Model.DTO.Client.ImageHistoryItemDto image)
    {
        _selectedImageHistoryItem = image;  // Store the original ImageHistoryItemDto
        
        // Look up the matching CapturedImageDto from the cached collections
        if (_selectedCapturedImage?.Id != image.Id)
        {
            _selectedCapturedImage = FindCapturedImage(image.Id);
        }

        // show the dialog immediately with the lightweight thumbnail
        _showImageViewer = true;

        // Only fetch thumbnail if not already available (from grid or panel cache)
        // Grid thumbnails are already base64, no need to fetch again
        if (string.IsNullOrEmpty(image.ThumbnailBase64) && image.Id != Guid.Empty)
        {
            // Show loading state
            _selectedImageBase64 = null;
            // Renders before the await so the viewer appears in its loading state while the
            // thumbnail request is in flight.
            await InvokeAsync(StateHasChanged);

            // Fetch fresh thumbnail from server
            var thumbnail = await CapturedImageService.GetThumbnailAsync(image.Id);
            _selectedImageBase64 = thumbnail;
        }
        else
        {
            // Thumbnail already available from grid or panel cache
            _selectedImageBase64 = image.ThumbnailBase64;
        }
        
        // ensure UI is refreshed and viewer is visible
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sets the selection without a render or any lookup; the caller's own render cycle shows the
    /// change.
    /// </summary>
    private Task HandleCapturedImageDataClick(CapturedImageDto image)
    {
        _selectedCapturedImage = image;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Helper method to find a CapturedImageDto by ID from all cached collections
    /// </summary>
    private CapturedImageDto? FindCapturedImage(Guid imageId)
    {
        // An empty Id short-circuits. Otherwise each cached per-target list is scanned in the
        // dictionary's enumeration order, and the first image with a matching Id is returned.
        if (imageId == Guid.Empty)
            return null;

        // Search through all cached targets
        foreach (var capturesList in _capturedImagesByTargetCache.Values)
        {
            var img = capturesList.FirstOrDefault(candidate => candidate.Id == imageId);
            if (img != null)
                return img;
        }

        return null;
    }

    /// <summary>
    /// Right ascension is stored in hours, and each hour spans 15 degrees, so 5.5 h becomes 82.5°.
    /// FormattableString.Invariant keeps a '.' decimal separator in ra and dec whatever the current
    /// culture is, and the name is URL-escaped. The full DTO is placed in SessionData before
    /// navigating so the Sky Atlas page can read mosaic and project details that the query string
    /// does not carry.
    /// </summary>
    private async Task HandleViewInSkyAtlas(ScheduledTargetDto Target)
    {
        // Set navigation source
        SessionData.NavigationSource = "Scheduler";

        // Convert coordinates - RA from hours to degrees for Sky Atlas
        var raInDegrees = Target.RightAscension * 15.0;

        // Build URL with coordinate parameters
        var url = FormattableString.Invariant($"/sky-atlas?ra={raInDegrees}&dec={Target.Declination}&name={Uri.EscapeDataString(Target.Name)}");

        // Pass the full target data through session storage for complete mosaic settings and project info
        SessionData.PendingScheduledTarget = Target;

        // Add equipment parameters if available
        url += $"&selectedEquipmentId={Target.EquipmentId}";
        // EquipmentId is appended unconditionally, under two parameter names, with ordinary
        // interpolation rather than the invariant formatting used above.
        url += $"&equipmentId={Target.EquipmentId}";

        // Add mosaic parameters if this is a mosaic
        if (Target.IsMosaic)
        {
            // Mosaic parameters are added only for mosaic targets, along with showMosaic=true so
            // the atlas opens with the mosaic displayed.
            url += $"&mosaicPanelsX={Target.MosaicPanelsX}";
            url += $"&mosaicPanelsY={Target.MosaicPanelsY}";
            url += $"&mosaicOverlap={Target.MosaicOverlapPercent}";
            url += $"&mosaicUseRotator={Target.MosaicUseRotator}";
            url += $"&mosaicPA={Target.PA}";
            url += "&showMosaic=true";
        }

        // Navigate to Sky Atlas
        Navigation.NavigateTo(url);
    }

    /// <summary>
    /// Reloads and then renders explicitly, so the refreshed list shows even when the caller is not
    /// an event callback that triggers a render.
    /// </summary>
    private async Task RefreshTargets()
    {
        // Don't invalidate client config cache on manual refresh - it will refresh itself after expiration
        await LoadTargetsAsync(false);
        StateHasChanged();
    }

    /// <summary>
    /// Resets both fields so that reopening the dialog for another target shows no stale session
    /// data.
    /// </summary>
    private void CloseViewSessionsDialog()
    {
        _showViewSessionsDialog = false;
        _targetToViewSessions = null;
    }

    /// <summary>
    /// Follows the same patch-then-reload sequence as HandleTargetUpdated, but closes no dialog;
    /// the goals dialog is opened through its component reference instead.
    /// </summary>
    private async Task HandleImagingGoalsUpdated(ScheduledTargetDto updatedTarget)
    {
        // Update the target in the collections
        var allIndex = _allTargets.FindIndex(t => t.Id == updatedTarget.Id);
        if (allIndex >= 0)
        {
            _allTargets[allIndex] = updatedTarget;

            // Also update in displayed and paged collections
            var displayedIndex = _displayedTargets.FindIndex(t => t.Id == updatedTarget.Id);
            if (displayedIndex >= 0)
            {
                _displayedTargets[displayedIndex] = updatedTarget;
            }

            var pagedIndex = _pagedTargets.FindIndex(t => t.Id == updatedTarget.Id);
            if (pagedIndex >= 0)
            {
                _pagedTargets[pagedIndex] = updatedTarget;
            }

            // Re-filter and sort to ensure correct display
            FilterAndSortTargets();

            // Force UI update to show the changes immediately
            StateHasChanged();
        }

        // Reload data from server to ensure consistency
        await LoadTargetsAsync(false);
    }

    /// <summary>
    /// Does nothing until the dialog component reference is assigned. It passes the _allTargets
    /// instance when one matches, and null for the two remaining arguments.
    /// </summary>
    private async Task HandleEditImagingGoals(ScheduledTargetDto target)
    {
        // Open the edit imaging goals dialog
        if (_editImagingGoalsDialog != null)
        {
            var fullTarget = _allTargets.FirstOrDefault(t => t.Id == target.Id) ?? target;
            await _editImagingGoalsDialog.ShowAsync(fullTarget, null, null);
        }
    }

    /// <summary>
    /// The target is stored before showing the dialog, because HandleAstroBinImageAssigned reads it
    /// later. If the dialog reference is null, the target is stored but no dialog appears.
    /// </summary>
    private void HandleAssignAstroBinImage(ScheduledTargetDto target)
    {
        _targetForAstroBinAssignment = target;
        _astroBinDialog?.Show();
    }

    /// <summary>
    /// Requires a target stored by HandleAssignAstroBinImage and returns silently without one. Only
    /// the success flag of the result tuple is used. On success, LoadDataAsync reloads the whole
    /// dashboard rather than just the targets.
    /// </summary>
    private async Task HandleAstroBinImageAssigned(string astroBinImageId)
    {
        if (_targetForAstroBinAssignment == null)
            return;

        try
        {
            var targetId = _targetForAstroBinAssignment.Id;
            var (success, _, _) = await TargetService.AssignAstroBinImageAsync(targetId, astroBinImageId);
            if (success)
            {
                await LoadDataAsync();
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error assigning AstroBin image: {ex.Message}");
        }
        finally
        {
            // Cleared on success, on failure and on exception, so a repeated callback does nothing
            // until a new assignment is started.
            _targetForAstroBinAssignment = null;
        }
    }

    /// <summary>
    /// Needs no stored state because the target arrives as the argument. Failure or an exception
    /// leaves the view unchanged.
    /// </summary>
    private async Task HandleRemoveAstroBinImage(ScheduledTargetDto target)
    {
        try
        {
            var success = await TargetService.RemoveAstroBinImageAsync(target.Id);
            if (success)
            {
                await LoadDataAsync();
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error removing AstroBin image: {ex.Message}");
        }
    }

    /// <summary>
    /// Opens only once the component reference exists, passing the loaded configurations and false.
    /// </summary>
    private async Task ShowSchedulerConfigDialog()
    {
        if (_schedulerConfigDialog != null)
        {
            await _schedulerConfigDialog.ShowAsync(_schedulerConfigurations, false);
        }
    }

    private void CloseSchedulerConfigDialog()
    {
    }

    /// <summary>
    /// Returns without changes unless a client and its configuration are selected. The local field
    /// and the DTO both take the new value before saving, and a failed save is only logged, so the
    /// UI keeps showing the unsaved choice. A null value clears the default.
    /// </summary>
    private async Task OnDefaultSchedulerConfigChanged(ChangeEventArgs<Guid?, SchedulerConfigurationDto> args)
    {
        if (_selectedClientConfiguration == null || _selectedClientId == null) return;

        _selectedClientDefaultSchedulerConfigId = args.Value;
        _selectedClientConfiguration.DefaultSchedulerConfigurationId = args.Value;

        // Persist the change to the database
        try
        {
            await ClientConfigService.UpdateConfigurationAsync(_selectedClientConfiguration.Id, _selectedClientConfiguration);
            Logger.LogInformation("Updated default scheduler config for client {ClientId} to {ConfigId}",
                _selectedClientId, args.Value);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to update default scheduler config for client {ClientId}", _selectedClientId);
        }
    }

    /// <summary>
    /// The tab matching _selectedTabIndex gets the filled blue style; every other tab gets the
    /// bordered neutral style with dark-mode variants.
    /// </summary>
    private string GetTabButtonClass(int tabIndex)
    {
        var baseClasses = "px-4 py-2 rounded-lg font-medium text-sm transition-all duration-200 flex items-center";

        if (_selectedTabIndex == tabIndex)
        {
            return $"{baseClasses} bg-blue-600 text-white shadow-sm";
        }
        else
        {
            return $"{baseClasses} bg-white dark:bg-gray-700 text-gray-700 dark:text-gray-200 hover:bg-gray-100 dark:hover:bg-gray-600 border border-gray-200 dark:border-gray-600";
        }
    }

    /// <summary>
    /// The flag is set only on expansion and never cleared on collapse, so it records that the
    /// panel has been opened at least once.
    /// </summary>
    private void OnWeatherAccordionExpanded(ExpandedEventArgs args)
    {
        if (args.IsExpanded)
        {
            _weatherExpanded = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Like the weather handler, the flag stays true after the clients panel collapses.
    /// </summary>
    private void OnClientsAccordionExpanded(ExpandedEventArgs args)
    {
        if (args.IsExpanded)
        {
            _clientsExpanded = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Like the weather handler, the flag stays true after the calendar panel collapses.
    /// </summary>
    private void OnCalendarAccordionExpanded(ExpandedEventArgs args)
    {
        if (args.IsExpanded)
        {
            _calendarExpanded = true;
            StateHasChanged();
        }
    }

    #region Multi-Select Methods

    private void ClearSelection()
    {
        _selectedTargets.Clear();
    }

    /// <summary>
    /// Compares counts, not membership. With 3 targets displayed and 3 selected, one of them now
    /// filtered out, this still returns true.
    /// </summary>
    private bool IsAllSelected()
    {
        return _displayedTargets.Any() && _selectedTargets.Count == _displayedTargets.Count;
    }

    /// <summary>
    /// True when at least one target is selected and fewer are selected than displayed, which
    /// drives the header checkbox's mixed state.
    /// </summary>
    private bool IsPartiallySelected()
    {
        return _selectedTargets.Any() && _selectedTargets.Count < _displayedTargets.Count;
    }

    /// <summary>
    /// Selecting all adds the Id of every filtered target across all pages, not only the current
    /// page.
    /// </summary>
    private void HandleSelectAllChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        if (args.Checked)
        {
            // Select all visible targets
            foreach (var target in _displayedTargets)
            {
                _selectedTargets.Add(target.Id);
            }
        }
        else
        {
            // Deselect all
            _selectedTargets.Clear();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Adds or removes a single Id and re-renders so the header checkbox state recomputes.
    /// </summary>
    private async Task HandleTargetSelected((Guid targetId, bool isSelected) args)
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

    /// <summary>
    /// Leaves _targetToDeleteId untouched and relies on it already being Guid.Empty, so
    /// HandleDeleteConfirm takes the bulk branch.
    /// </summary>
    private async Task HandleBulkDelete()
    {
        if (!_selectedTargets.Any()) return;

        // Set up the delete confirmation for multiple targets
        _deleteConfirmMessage = $"Are you sure you want to delete {_selectedTargets.Count} selected target(s)? This will also delete all associated sessions and cannot be undone.";

        await _deleteConfirmDialog.Show();
    }

    #endregion

    #region Filtering and Sorting

    /// <summary>
    /// Builds the view from _filteredScheduledTargets, not _allTargets. It applies search, status
    /// filter and sort in that order, then slices one page.
    /// </summary>
    private void FilterAndSortTargets()
    {
        var filtered = _filteredScheduledTargets.AsEnumerable();

        // Apply search filter
        if (!string.IsNullOrWhiteSpace(_targetSearchText))
        {
            // Matching is case-insensitive through current-culture ToLower. Description and
            // ObjectType may be null, but Name is assumed non-null.
            var searchLower = _targetSearchText.ToLower();
            filtered = filtered.Where(t =>
                t.Name.ToLower().Contains(searchLower) ||
                (t.Description?.ToLower().Contains(searchLower) ?? false) ||
                (t.ObjectType?.ToLower().Contains(searchLower) ?? false));
        }

        // Apply status filter
        if (_targetStatusFilter != "All")
        {
            // An unparsable status string applies no status filter at all. TryParse here is
            // case-sensitive.
            if (Enum.TryParse<ScheduledTargetStatus>(_targetStatusFilter, out var statusFilter))
            {
                filtered = filtered.Where(t => t.Status == statusFilter);
            }
        }

        // Apply sorting
        filtered = _currentSortField switch
        {
            ScheduledTargetSortField.Priority => _sortAscending
                ? filtered.OrderBy(t => t.Priority)
                : filtered.OrderByDescending(t => t.Priority),
            ScheduledTargetSortField.Name => _sortAscending
                ? filtered.OrderBy(t => t.Name)
                : filtered.OrderByDescending(t => t.Name),
            ScheduledTargetSortField.Status => _sortAscending
                ? filtered.OrderBy(t => t.Status).ThenBy(t => t.Priority)
                : filtered.OrderByDescending(t => t.Status).ThenByDescending(t => t.Priority),
            ScheduledTargetSortField.CreatedDate => _sortAscending
                ? filtered.OrderBy(t => t.CreatedAt)
                : filtered.OrderByDescending(t => t.CreatedAt),
            _ => _sortAscending
                ? filtered.OrderBy(t => t.Priority)
                : filtered.OrderByDescending(t => t.Priority)
        };

        // _displayedTargets holds every match across all pages, which the selection helpers count
        // against.
        _displayedTargets = filtered.ToList();

        // Apply pagination
        _totalPages = (int)Math.Ceiling(_displayedTargets.Count / (double)_pageSize);
        // With 23 matches and a page size of 10, there are 3 pages, and a current page of 5 is
        // clamped to 3. With no matches, _totalPages is 0 and the page is clamped to 1.
        _currentPage = Math.Min(_currentPage, Math.Max(1, _totalPages));

        _pagedTargets = _displayedTargets
            .Skip((_currentPage - 1) * _pageSize)
            .Take(_pageSize)
            .ToList();

        StateHasChanged();
    }

    /// <summary>
    /// Returns to the first page so that a shorter result list is not shown from a page past its
    /// end.
    /// </summary>
    private void OnSearchInput(InputEventArgs args)
    {
        _targetSearchText = args.Value;
        _currentPage = 1;
        FilterAndSortTargets();
    }

    /// <summary>
    /// The handler ignores args and reads the status from _targetStatusFilter, which must already
    /// hold the new value.
    /// </summary>
    private void OnStatusFilterChanged(ChangeEventArgs<string, string> args)
    {
        _currentPage = 1;
        FilterAndSortTargets();
    }

    /// <summary>
    /// The sort field likewise comes from _currentSortField rather than args.
    /// </summary>
    private void OnSortFieldChanged(ChangeEventArgs<ScheduledTargetSortField, ScheduledTargetSortField> args)
    {
        FilterAndSortTargets();
    }

    /// <summary>
    /// Flips the direction and re-sorts in place; the current page number is kept.
    /// </summary>
    private void ToggleSortDirection()
    {
        _sortAscending = !_sortAscending;
        FilterAndSortTargets();
    }

    /// <summary>
    /// Page and size are stored before rebuilding so the new slice uses them. Chart data and, when
    /// enabled, imaging possibilities load on background tasks that are not awaited, so this
    /// returns before they finish.
    /// </summary>
    private async Task OnPageChanged((int PageIndex, int NewPageSize) args)
    {
        _currentPage = args.PageIndex;
        _pageSize = args.NewPageSize;
        FilterAndSortTargets();

        // Load chart data for current page targets
        _ = Task.Run(async () => await LoadChartDataForTargets());

        // Load imaging possibilities ONLY if filter is active
        if (_showImagingPossibilities)
        {
            _ = Task.Run(async () => await LoadInitialImagingPossibilitiesForTargets());
        }
    }

    /// <summary>
    /// Any unlisted sort field falls back to its enum name.
    /// </summary>
    private string GetSortFieldDisplayName(ScheduledTargetSortField field) => field switch
    {
        ScheduledTargetSortField.Priority => "Priority",
        ScheduledTargetSortField.Name => "Name",
        ScheduledTargetSortField.Status => "Status",
        ScheduledTargetSortField.CreatedDate => "Created Date",
        _ => field.ToString()
    };

    /// <summary>
    /// The button is highlighted while sorting descending.
    /// </summary>
    private string GetSortDirectionButtonClass()
    {
        return !_sortAscending ? "e-primary" : "e-outline";
    }

    #endregion

    #region Client String Localizers

    /// <summary>
    /// Offline clients show gray before the state is considered. States not listed, Warning
    /// included, fall through to green.
    /// </summary>
    private string GetClientIndicatorClass(ClientStatusDto client)
    {
        if (!client.IsOnline) return "bg-gray-400";
        return client.State switch
        {
            ClientState.Available => "bg-green-500",
            ClientState.Capturing => "bg-blue-500 animate-pulse",
            ClientState.Exposing or ClientState.Reading or ClientState.DownLoading => "bg-blue-500",
            ClientState.Integrating or ClientState.Stopping => "bg-blue-400",
            ClientState.Error => "bg-red-500 animate-pulse",
            ClientState.Faulted => "bg-orange-500",
            ClientState.Maintenance => "bg-gray-400",
            _ => "bg-green-500",
        };
    }

    /// <summary>
    /// Capturing is green here but blue in the indicator dot. Unlisted states and offline clients
    /// share the neutral gray style.
    /// </summary>
    private string GetClientStateClass(ClientStatusDto client)
    {
        if (!client.IsOnline) return "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300";

        return client.State switch
        {
            ClientState.Capturing => "bg-green-100 text-green-800 dark:bg-green-900/50 dark:text-green-300",
            ClientState.Available => "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300",
            ClientState.Exposing or ClientState.Reading => "bg-orange-100 text-orange-800 dark:bg-orange-900/50 dark:text-orange-300",
            ClientState.Warning => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/50 dark:text-yellow-300",
            ClientState.DownLoading => "bg-purple-100 text-purple-800 dark:bg-purple-900/50 dark:text-purple-300",
            ClientState.Error => "bg-red-100 text-red-800 dark:bg-red-900/50 dark:text-red-300",
            ClientState.Maintenance => "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300",
            _ => "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300",
        };
    }

    /// <summary>
    /// Only Available and Maintenance map to localized text; every other state shows its raw enum
    /// name.
    /// </summary>
    private string GetClientStateText(ClientStatusDto client)
    {
        if (!client.IsOnline) return localizer["Offline"];
        return client.State switch
        {
            ClientState.Available => localizer["Online"],
            ClientState.Maintenance => localizer["Offline"],
            _ => client.State.ToString()
        };
    }

    #endregion Client String Localizers

    #region Card Grouping

    /// <summary>
    /// Picks the icon class that matches the current sort direction.
    /// </summary>
    private string GetSortDirectionIcon()
    {
        return _sortAscending ? "e-icons e-sorting-2" : "e-icons e-sorting-3";
    }

    /// <summary>
    /// Only regroups and re-renders; the filtered and paged lists are not rebuilt.
    /// </summary>
    private void OnCardGroupByChanged(ChangeEventArgs<TargetGroupByOption, TargetGroupByOption> args)
    {
        _cardGroupBy = args.Value;
        StateHasChanged();
    }

    /// <summary>
    /// Unlisted options fall back to their enum name rather than a localized string.
    /// </summary>
    private string GetCardGroupByDisplayName(TargetGroupByOption option)
    {
        return option switch
        {
            TargetGroupByOption.None => localizer["NoGrouping"],
            TargetGroupByOption.ObjectType => localizer["ObjectType"],
            TargetGroupByOption.Status => localizer["Status"],
            TargetGroupByOption.PriorityRange => localizer["PriorityRange"],
            TargetGroupByOption.SchedulerTemplate => localizer["SchedulerTemplate"],
            _ => option.ToString()
        };
    }

    #endregion Card Grouping
}
