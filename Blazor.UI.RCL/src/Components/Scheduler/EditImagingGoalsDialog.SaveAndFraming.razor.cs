/*
 * Handles the save path and framing preview of the imaging goals dialog. Mosaic changes either
 * restore base and per-panel custom goals from deep copies, when the layout is back to its
 * original values, or clear all panel state and reset progress. SaveChanges rejects duplicate
 * goals and sends the target update. It regenerates panels when the grid size changed, then sends
 * one bulk panel update and reloads the target before closing. Framing handlers only set dirty
 * flags, which OnAfterRenderAsync consumes after the next render to push settings to the sky atlas
 * component.
 */
#nullable enable
namespace Blazor.UI.RCL.Components.Scheduler;

using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

/// <summary>
/// Dialog component for editing imaging goals of an existing target.
/// </summary>
public partial class EditImagingGoalsDialog : ApplicationComponentBase
{
    /// <summary>
    /// Copies every goal object, not just the lists, so later edits to the live goals cannot alter
    /// the backup; RestoreFromBackups depends on these lists being filled before any mosaic change
    /// is handled.
    /// </summary>
    private void CreateBackups()
    {
        _backupBaseGoals = _editableGoals.Select(g => DeepCopyGoal(g)).ToList();
        _backupPanelGoalsDict = _panelCustomGoalsDict.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Select(g => DeepCopyGoal(g)).ToList()
        );
    }

    /// <summary>
    ///     Creates a shallow copy of an EditableImagingGoal for backup purposes.
    /// </summary>
    private ImagingGoalsEditor.EditableImagingGoal DeepCopyGoal(ImagingGoalsEditor.EditableImagingGoal source)
    {
        // Builds a new object and copies only the nine properties listed here; any other settable
        // property keeps its default on the copy.
        return new ImagingGoalsEditor.EditableImagingGoal
        {
            Id = source.Id,
            ExposureTemplateId = source.ExposureTemplateId,
            ExposureTemplate = source.ExposureTemplate,
            GoalExposureCount = source.GoalExposureCount,
            CompletedExposures = source.CompletedExposures,
            RepeatCount = source.RepeatCount,
            IsEnabled = source.IsEnabled,
            IsNew = source.IsNew,
            IsCustomGoal = source.IsCustomGoal
        };
    }

    private async Task HandleMosaicConfigChange()
    {
        // The overlap is a double, so it is compared with a 0.01 tolerance instead of equality;
        // all four values, including the mosaic flag, must match for the layout to count as
        // restored.
        bool dimensionsRestored = _mosaicPanelsX == _originalMosaicPanelsX &&
                                   _mosaicPanelsY == _originalMosaicPanelsY &&
                                   Math.Abs(_mosaicOverlapPercent - _originalMosaicOverlapPercent) < 0.01 &&
                                   _isMosaic == _originalIsMosaic;

        if (dimensionsRestored)
        {
            // Restoring brings back the original CompletedExposures and panel goal lists that the
            // else branch would have discarded.
            RestoreFromBackups();
        }
        else
        {
            foreach (ImagingGoalsEditor.EditableImagingGoal goal in _editableGoals)
            {
                // Once the layout differs from the original, base-goal progress is reset to zero
                // for every goal.
                goal.CompletedExposures = 0;
            }

            // Cached base and custom goals and the panel selection are dropped together, so no
            // list or selected number can point at a panel from the old grid.
            _panelCustomGoalsDict.Clear();
            _panelBaseGoalsDict.Clear();
            _panelCustomGoals.Clear();
            _panelBaseGoals.Clear();
            _selectedPanelNumber = null;

            // Seeds one empty custom-goal list per panel, numbered from 1; for example a 3x2 grid
            // creates keys 1 through 6, and a zero dimension creates none.
            for (int i = 1; i <= _mosaicPanelsX * _mosaicPanelsY; i++)
            {
                _panelCustomGoalsDict[i] = new List<ImagingGoalsEditor.EditableImagingGoal>();
            }

            if (_useCustomPanelGoals)
            {
                InitializeAllPanelBaseGoals();
            }

            EnsureAllPanelsExist();
        }

        // Only has an effect while the framing editor is shown.
        MarkFramingPreviewDirty();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    ///     Restores goal lists from backups when mosaic dimensions match original values.
    ///     Preserves original CompletedTimeMinutes since no panels were regenerated.
    /// </summary>
    private void RestoreFromBackups()
    {
        // Copies again rather than reusing the backup objects, so the backup stays intact for any
        // later restore.
        _editableGoals = _backupBaseGoals.Select(g => DeepCopyGoal(g)).ToList();
        _panelCustomGoalsDict = _backupPanelGoalsDict.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Select(g => DeepCopyGoal(g)).ToList()
        );

        // The product check skips base-goal initialization when the grid has no panels.
        if (_useCustomPanelGoals && _mosaicPanelsX * _mosaicPanelsY > 0)
        {
            InitializeAllPanelBaseGoals();
        }

        // Re-points the selected panel's working list at the restored dictionary entry, so both
        // now share one list instance.
        if (_selectedPanelNumber.HasValue && _panelCustomGoalsDict.ContainsKey(_selectedPanelNumber.Value))
        {
            _panelCustomGoals = _panelCustomGoalsDict[_selectedPanelNumber.Value];
            LoadPanelBaseGoals(_selectedPanelNumber.Value);
        }

        EnsureAllPanelsExist();
    }

    /// <summary>
    /// Returns the cached base goals for a panel if present; otherwise it builds them from the
    /// dialog's base goals in FilterPriority order and pulls per-panel progress from the target's
    /// stored panel.
    /// </summary>
    private void LoadPanelBaseGoals(int panelNumber)
    {
        _panelBaseGoals.Clear();

        if (_panelBaseGoalsDict.ContainsKey(panelNumber))
        {
            // A new list is made, but it holds the same goal objects as the cache, so editing a
            // goal's properties also changes the cached entry.
            _panelBaseGoals = new List<ImagingGoalsEditor.EditableImagingGoal>(_panelBaseGoalsDict[panelNumber]);
            return;
        }

        // With no matching panel, every built goal is marked new and gets Guid.Empty as its Id.
        var panel = _target?.Panels?.FirstOrDefault(p => p.PanelNumber == panelNumber);

        foreach (ImagingGoalsEditor.EditableImagingGoal baseGoal in _editableGoals.OrderBy(g => g.FilterPriority))
        {
            // A stored non-custom panel goal counts as this base goal only if both Filter and
            // ExposureTimeSeconds match.
            var distributed = panel?.ImagingGoals.FirstOrDefault(g =>
                !g.IsCustomGoal &&
                g.Filter == baseGoal.Filter &&
                g.ExposureTimeSeconds == baseGoal.ExposureTimeSeconds);

            double panelCompletedMinutes = distributed?.CompletedTimeMinutes ?? 0;

            // Completed exposures are derived from minutes and truncated: 27 minutes at 300 s
            // gives 27*60/300 = 5.4, stored as 5; a zero exposure time yields 0 instead of
            // dividing by zero.
            _panelBaseGoals.Add(new ImagingGoalsEditor.EditableImagingGoal
            {
                Id = distributed?.Id ?? Guid.Empty,
                ExposureTemplateId = baseGoal.ExposureTemplateId,
                ExposureTemplate = baseGoal.ExposureTemplate,
                GoalExposureCount = baseGoal.GoalExposureCount,
                CompletedExposures = baseGoal.ExposureTimeSeconds > 0
                    ? (int)(panelCompletedMinutes * 60 / baseGoal.ExposureTimeSeconds)
                    : 0,
                RepeatCount = _target!.RepeatCount,
                IsEnabled = baseGoal.IsEnabled,
                IsNew = distributed == null,
                IsCustomGoal = false
            });
        }
    }

    private async Task HandlePanelCustomGoalsChanged(List<ImagingGoalsEditor.EditableImagingGoal> updatedCustomGoals)
    {
        // The working field keeps the passed list itself, while the dictionary stores a separate
        // list copy; without a selected panel the change is not recorded per panel.
        _panelCustomGoals = updatedCustomGoals;

        if (_selectedPanelNumber.HasValue)
        {
            _panelCustomGoalsDict[_selectedPanelNumber.Value] =
                new List<ImagingGoalsEditor.EditableImagingGoal>(updatedCustomGoals);
        }

        // Awaits an already completed task, so the method finishes synchronously.
        await Task.CompletedTask;
    }

    private async Task HandlePanelBaseGoalsChanged(List<ImagingGoalsEditor.EditableImagingGoal> updatedBaseGoals)
    {
        _panelBaseGoals = updatedBaseGoals;

        if (_selectedPanelNumber.HasValue)
        {
            _panelBaseGoalsDict[_selectedPanelNumber.Value] =
                new List<ImagingGoalsEditor.EditableImagingGoal>(updatedBaseGoals);
        }

        await Task.CompletedTask;
    }

    private async Task SaveChanges()
    {
        // Without a loaded target the save does nothing, and no message is shown.
        if (_target == null) return;

        // Clears the previous message so a successful retry does not keep showing an old error.
        _validationError = string.Empty;

        // Check for duplicate goals before attempting save
        if (HasDuplicateGoals())
        {
            Logger.LogWarning("Duplicate base goal combinations detected (Filter + ExposureTimeSeconds must be unique)");
            _validationError = "Duplicate imaging goals detected. Each combination of Filter + Exposure Time must be unique.";
            StateHasChanged();
            return;
        }

        // Check for duplicate panel goals
        if (HasDuplicatePanelGoals())
        {
            Logger.LogWarning("Duplicate panel goal combinations detected (Filter + ExposureTimeSeconds must be unique per panel)");
            _validationError = "Duplicate panel goals detected. Each combination of Filter + Exposure Time must be unique per panel.";
            StateHasChanged();
            return;
        }

        // Reset in the finally block, so the flag clears on every exit from the try, including the
        // early return when the update fails.
        _isSaving = true;

        try
        {
            // Compared against the target's stored dimensions, not the dialog's originals, and
            // only for mosaic targets.
            var mosaicDimensionsChanged = _isMosaic && (_target.MosaicPanelsX != _mosaicPanelsX ||
                                                          _target.MosaicPanelsY != _mosaicPanelsY);

            // Coordinates and PA come from the framing fields, so edits made in the framing editor
            // are saved with the goals.
            var updateDto = new UpdateScheduledTargetDto
            {
                Id = _target.Id,
                Name = _target.Name,
                Description = _target.Description,
                Priority = _target.Priority,
                RepeatCount = _target.RepeatCount,
                ObjectType = _target.ObjectType,
                RightAscension = _framingRightAscension,
                Declination = _framingDeclination,
                PA = _framingPa,
                Status = _target.Status,
                UseCustomPanelGoals = _useCustomPanelGoals,
                IsMosaic = _isMosaic,
                MosaicPanelsX = _mosaicPanelsX,
                MosaicPanelsY = _mosaicPanelsY,
                MosaicOverlapPercent = _mosaicOverlapPercent,
                MosaicUseRotator = _mosaicUseRotator,
                MosaicShootingStrategy = _target.MosaicShootingStrategy,
                MosaicPanelOrderingMethod = _target.MosaicPanelOrderingMethod,
                GoalOrderingMethod = _target.GoalOrderingMethod,
                ImagingGoals = _editableGoals.Select(g => new CreateImagingGoalDto
                {
                    Id = g.Id,
                    ExposureTemplateId = g.ExposureTemplateId,
                    GoalExposureCount = g.GoalExposureCount,
                    CompletedExposures = g.CompletedExposures,
                    IsEnabled = g.IsEnabled
                }).ToList()
            };

            var result = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

            // On a null result the method logs and returns without a toast, and the dialog stays
            // open.
            if (result == null)
            {
                Logger.LogError("Failed to update target {TargetId}", _target.Id);
                return;
            }

            // Panel order and enabled state are captured by panel number from the current panels,
            // so they can be reapplied to panels in the reloaded result, which are addressed by
            // Id.
            Dictionary<int, (int? ShootingOrder, bool IsEnabled)> panelPropertiesBeforeRegen = new();
            if (_isMosaic && _panels.Any())
            {
                foreach (var panel in _panels)
                {
                    panelPropertiesBeforeRegen[panel.PanelNumber] = (panel.ShootingOrder, panel.IsEnabled);
                }
            }

            if (_isMosaic && mosaicDimensionsChanged)
            {
                Logger.LogInformation("Regenerating panels for target {TargetId} due to dimension changes", _target.Id);
                // The target is reloaded after regeneration so the bulk update below uses the new
                // panel list and Ids.
                await PanelApiService.RegeneratePanelsAsync(_target.Id);
                result = await ScheduledTargetService.GetScheduledTargetByIdAsync(_target.Id);
            }

            // Runs on every mosaic save, not only after regeneration.
            if (_isMosaic && result?.Panels != null)
            {
                Logger.LogInformation("Bulk saving ALL panel data for target {TargetId} in single API call", _target.Id);

                var bulkUpdate = new BulkPanelUpdateDto();

                foreach (var panel in result.Panels)
                {
                    var shootingOrder = panel.ShootingOrder;
                    var isEnabled = panel.IsEnabled;

                    // Saved values override the server's; a panel number that was not captured,
                    // such as one added by a larger grid, keeps the server values.
                    if (panelPropertiesBeforeRegen.TryGetValue(panel.PanelNumber, out var propertiesBeforeRegen))
                    {
                        shootingOrder = propertiesBeforeRegen.ShootingOrder;
                        isEnabled = propertiesBeforeRegen.IsEnabled;
                    }

                    bulkUpdate.PanelProperties[panel.Id] = new UpdatePanelPropertiesDto
                    {
                        PanelId = panel.Id,
                        ShootingOrder = shootingOrder,
                        IsEnabled = isEnabled
                    };
                }

                // Custom goals are sent only when per-panel custom goals are on, and only for
                // panels that have a dictionary entry.
                if (_useCustomPanelGoals)
                {
                    foreach (var panel in result.Panels)
                    {
                        if (_panelCustomGoalsDict.ContainsKey(panel.PanelNumber))
                        {
                            var customGoals = _panelCustomGoalsDict[panel.PanelNumber];
                            // New goals are sent with Guid.Empty so they are not matched to an
                            // existing Id.
                            bulkUpdate.CustomGoals[panel.Id] = customGoals.Select(g => new PanelImagingGoalDto
                            {
                                Id = g.IsNew ? Guid.Empty : g.Id,
                                ScheduledTargetPanelId = panel.Id,
                                ExposureTemplateId = g.ExposureTemplateId,
                                ExposureTemplate = g.ExposureTemplate,
                                GoalExposureCount = g.GoalExposureCount,
                                CompletedExposures = g.CompletedExposures,
                                IsCustomGoal = true,
                                IsEnabled = g.IsEnabled
                            }).ToList();
                        }
                    }
                }

                // Flushes the selected panel's current base goals into the cache so edits not yet
                // routed through the change handler are included; an empty list is not flushed.
                if (_selectedPanelNumber.HasValue && _panelBaseGoals.Any())
                {
                    _panelBaseGoalsDict[_selectedPanelNumber.Value] = new List<ImagingGoalsEditor.EditableImagingGoal>(_panelBaseGoals);
                }

                if (_panelBaseGoalsDict.Any())
                {
                    foreach (var (panelNum, baseGoals) in _panelBaseGoalsDict)
                    {
                        var panel = result.Panels!.FirstOrDefault(p => p.PanelNumber == panelNum);
                        if (panel != null && baseGoals.Any())
                        {
                            // Goals still marked new are skipped, so only existing panel goals get
                            // completion updates, and a panel whose goals are all new gets no
                            // entry.
                            var baseGoalDtos = baseGoals.Where(g => !g.IsNew).Select(g => new PanelImagingGoalDto
                            {
                                Id = g.Id,
                                ScheduledTargetPanelId = panel.Id,
                                ExposureTemplateId = g.ExposureTemplateId,
                                ExposureTemplate = g.ExposureTemplate,
                                GoalExposureCount = g.GoalExposureCount,
                                CompletedExposures = g.CompletedExposures,
                                IsCustomGoal = false,
                                IsEnabled = g.IsEnabled
                            }).ToList();

                            if (baseGoalDtos.Any())
                            {
                                bulkUpdate.BaseGoalCompletion[panel.Id] = baseGoalDtos;
                            }
                        }
                    }
                }

                // Whenever the reloaded target has at least one panel, PanelProperties is filled,
                // so this call is skipped only for an empty panel list.
                if (bulkUpdate.PanelProperties.Any() || bulkUpdate.CustomGoals.Any() || bulkUpdate.BaseGoalCompletion.Any())
                {
                    await PanelApiService.BulkUpdatePanelsAsync(_target.Id, bulkUpdate);
                }

                // Reloads once more so the callback receives the state after the bulk update.
                result = await ScheduledTargetService.GetScheduledTargetByIdAsync(_target.Id);
            }

            // If the reload returns null, there is no toast or callback and the dialog stays open.
            if (result is not null)
            {
                Logger.LogInformation("Successfully updated imaging goals for target {TargetName}", _target.Name);
                NotificationService.ShowToast(
                    Shared.Model.Common.EToastType.Success,
                    $"Imaging goals for '{_target.Name}' updated successfully.",
                    "Success",
                    5000);

                // The callback runs only when a parent has bound a handler.
                if (OnGoalsUpdated.HasDelegate)
                {
                    await OnGoalsUpdated.InvokeAsync(result);
                }

                CleanupFramingCompareOverlay();
                await _dialog.HideAsync();
            }
        }
        catch (Exception ex)
        {
            // Any exception from the update, regeneration or bulk calls is logged and shown as a
            // toast, and the dialog stays open.
            Logger.LogError(ex, "Error updating imaging goals for target {TargetId}", _target.Id);
            NotificationService.ShowToast(Shared.Model.Common.EToastType.Danger,
                                         $"Failed to update imaging goals: {ex.Message}",
                                          "Error",
                                          5000);
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Resets the framing flags and overlay before hiding, so no pending atlas refresh remains when
    /// the dialog is shown again.
    /// </summary>
    private async Task Cancel()
    {
        _showFramingEditor = false;
        _showMosaicConfiguration = false;
        _framingSkyAtlasNeedsRefresh = false;
        _framingSkyAtlasPreserveViewOnRefresh = false;
        CleanupFramingCompareOverlay();
        await _dialog.HideAsync();
    }

    /// <summary>
    /// Repeats the Cancel cleanup without hiding, for closes that do not go through Cancel.
    /// </summary>
    private void OnDialogClosed(object _)
    {
        _showFramingEditor = false;
        _showMosaicConfiguration = false;
        _framingSkyAtlasNeedsRefresh = false;
        _framingSkyAtlasPreserveViewOnRefresh = false;
        CleanupFramingCompareOverlay();
    }

    /// <summary>
    /// Atlas updates run here, after a render, instead of in the handlers that request them.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (_showFramingEditor && _framingSkyAtlasNeedsRefresh && _framingSkyAtlas is not null && _target is not null)
        {
            // Both flags are cleared before the awaits; a change made during the awaits sets them
            // again and causes another refresh after a later render instead of being lost.
            _framingSkyAtlasNeedsRefresh = false;
            var preserveCurrentView = _framingSkyAtlasPreserveViewOnRefresh;
            _framingSkyAtlasPreserveViewOnRefresh = false;

            // The third argument is the negation of the follows-pan flag.
            await _framingSkyAtlas.ApplyScheduledTargetSettings(
                BuildFramingPreviewTarget(),
                preserveCurrentView,
                !_framingOverlayFollowsPan);
            await ApplyFramingCompareContributorOverlayAsync();
        }
    }

    private void ToggleFramingEditor()
    {
        // Turning the editor on requests a refresh, because marks are ignored while it is hidden
        // and the atlas may show stale settings.
        _showFramingEditor = !_showFramingEditor;
        if (_showFramingEditor)
        {
            MarkFramingPreviewDirty();
        }
    }

    private void ToggleMosaicConfiguration()
    {
        _showMosaicConfiguration = !_showMosaicConfiguration;
    }

    private void OnFramingCoordinatesChanged((double RightAscension, double Declination) coordinates)
    {
        _framingRightAscension = coordinates.RightAscension;
        _framingDeclination = coordinates.Declination;
        MarkFramingPreviewDirty();
    }

    private Task OnFramingCompareContributorChanged(ChangeEventArgs args)
    {
        // An empty or unparseable value becomes null, meaning no contributor is selected.
        _selectedFramingCompareContributorUserId = Guid.TryParse(args.Value?.ToString(), out var userId)
            ? userId
            : null;

        MarkFramingPreviewDirtyKeepView();
        return Task.CompletedTask;
    }

    private Task OnFramingPaInputChangedAsync()
    {
        // A missing PA is treated as 0 before normalization, and the slider is set from the same
        // value so both inputs agree.
        _framingPa = NormalizePa360(_framingPa ?? 0);
        _framingPaSliderValue = _framingPa.Value;
        MarkFramingPreviewDirtyKeepView();
        return Task.CompletedTask;
    }

    private Task OnFramingPaSliderChangedAsync()
    {
        // The slider value is normalized first and then copied into the nullable PA used by the
        // save DTO.
        _framingPaSliderValue = NormalizePa360(_framingPaSliderValue);
        _framingPa = _framingPaSliderValue;
        MarkFramingPreviewDirtyKeepView();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only flags the atlas for refresh; the refresh itself happens in OnAfterRenderAsync, and
    /// while the editor is hidden nothing is recorded.
    /// </summary>
    private void MarkFramingPreviewDirty(bool preserveCurrentView = false)
    {
        if (!_showFramingEditor)
        {
            return;
        }

        _framingSkyAtlasNeedsRefresh = true;
        _framingSkyAtlasPreserveViewOnRefresh = preserveCurrentView;
        // The render request is not awaited, so callers return before the render happens.
        _ = InvokeAsync(StateHasChanged);
    }

    private void MarkFramingPreviewDirtyKeepView()
    {
        MarkFramingPreviewDirty(preserveCurrentView: true);
    }

    private async Task UseCurrentSkyAtlasCenterAsync()
    {
        if (_framingSkyAtlas is null)
        {
            return;
        }

        var center = await _framingSkyAtlas.GetCurrentCenterCoordinatesAsync();
        // A center with right ascension at or below 0 and declination exactly 0 is ignored,
        // leaving the framing coordinates unchanged.
        if (center.RightAscension <= 0d && center.Declination == 0d)
        {
            return;
        }

        _framingRightAscension = center.RightAscension;
        _framingDeclination = center.Declination;
        MarkFramingPreviewDirty(preserveCurrentView: true);
    }

    private string GetFramingSummaryText()
    {
        // For example RA 5.5881, Dec -5.391, PA 12.34 on a 2x3 mosaic gives "5.588h / -5.391° - PA
        // 12.3° - 2x3 mosaic".
        string paText = _framingPa.HasValue ? $"PA {_framingPa.Value:F1}°" : "No PA";
        string mosaicText = _isMosaic ? $"{_mosaicPanelsX}x{_mosaicPanelsY} mosaic" : "Single frame";
        return $"{_framingRightAscension:F3}h / {_framingDeclination:F3}° - {paText} - {mosaicText}";
    }
}
