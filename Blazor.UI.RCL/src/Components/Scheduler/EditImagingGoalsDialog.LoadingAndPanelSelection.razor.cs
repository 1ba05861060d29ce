/*
 * Loads a scheduled target into the dialog's editable state and shows the dialog. It also handles
 * switching the per-panel goal editor between the "all panels" view and single panels. ShowAsync
 * resets every field, then copies the target's mosaic, framing and panel data and filters the
 * comparison contributors. It loads exposure templates before goals, because goal loading looks up
 * template info and per-panel base goals are built from the loaded target goals. Panel switching
 * keeps working lists for the selected panel and copies them back into per-panel dictionaries
 * before loading another panel. Helpers keep repeat counts in sync, build CSS classes, detect
 * mosaic config changes and find duplicate filter/exposure goals.
 */
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;
using static Blazor.UI.RCL.Components.Scheduler.ImagingGoalsEditor;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class EditImagingGoalsDialog : ApplicationComponentBase
{
    private string FramingSkyAtlasHeight => _isMobilePlatform ? "320px" : "460px";

    /// <summary>
    /// Null when no contributor id is selected, or when the selected id is not in the filtered
    /// contributor list.
    /// </summary>
    private CommunityTargetCollaborationContributionDto? SelectedFramingCompareContributor =>
        _selectedFramingCompareContributorUserId.HasValue
            ? _framingCompareContributors.FirstOrDefault(c => c.UserId == _selectedFramingCompareContributorUserId.Value)
            : null;

    [Parameter]
    public EventCallback<ScheduledTargetDto> OnGoalsUpdated { get; set; }

    /// <summary>
    /// Resets all dialog state on every call, so nothing from a previous opening carries over
    /// before the target's values are loaded.
    /// </summary>
    public async Task ShowAsync(
        ScheduledTargetDto target,
        IReadOnlyList<CommunityTargetCollaborationContributionDto>? framingCompareContributors = null,
        Guid? initialSelectedCompareUserId = null)
    {
        _target = target;
        _useCustomPanelGoals = target.UseCustomPanelGoals;
        _validationError = string.Empty;
        _panelCustomGoalsDict.Clear();
        _panelBaseGoalsDict.Clear();
        _selectedPanelNumber = null;
        _isAllPanelsSelected = false;
        _showFramingEditor = false;
        _showMosaicConfiguration = false;
        _framingSkyAtlasNeedsRefresh = false;
        _framingSkyAtlasPreserveViewOnRefresh = false;
        _framingSkyAtlas = null;
        // Each opening gets fresh values for the atlas instance key and the compare equipment id.
        _framingAtlasInstanceKey = Guid.NewGuid();
        _framingCompareEquipmentId = Guid.NewGuid();
        // Keeps only contributors that have a DisplayRig and are not linked to this same target.
        // It keeps the first entry per user and sorts case-insensitively by display name, falling
        // back to user name. A null argument gives an empty list.
        _framingCompareContributors = framingCompareContributors is null
            ? new()
            : framingCompareContributors
                .Where(c => c.DisplayRig is not null && !(c.ScheduledTargetId.HasValue && c.ScheduledTargetId.Value == target.Id))
                .GroupBy(c => c.UserId)
                .Select(g => g.First())
                .OrderBy(c => c.DisplayName ?? c.UserName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToList();
        // The requested user is kept only if it survived the filtering. Otherwise the first
        // contributor is selected, or null if the list is empty.
        _selectedFramingCompareContributorUserId = initialSelectedCompareUserId is { } wantedUserId
            && _framingCompareContributors.Any(c => c.UserId == wantedUserId)
                ? initialSelectedCompareUserId
                : _framingCompareContributors.FirstOrDefault()?.UserId;
        _isMosaic = target.IsMosaic;
        _mosaicPanelsX = target.MosaicPanelsX;
        _mosaicPanelsY = target.MosaicPanelsY;
        _mosaicOverlapPercent = target.MosaicOverlapPercent;
        _mosaicUseRotator = target.MosaicUseRotator;
        // These originals are what HasMosaicConfigChanged compares against.
        _originalIsMosaic = target.IsMosaic;
        _originalMosaicPanelsX = target.MosaicPanelsX;
        _originalMosaicPanelsY = target.MosaicPanelsY;
        _originalMosaicOverlapPercent = target.MosaicOverlapPercent;
        _framingRightAscension = target.RightAscension;
        _framingDeclination = target.Declination;
        // A missing PA is treated as 0 before normalization, and the slider starts at the same
        // normalized angle.
        _framingPa = NormalizePa360(target.PA ?? 0);
        _framingPaSliderValue = _framingPa.Value;
        _framingOverlayFollowsPan = false;
        // ToList makes a new list but shares the panel DTO objects, so the ShootingOrder edits
        // below change the target's panels too.
        _panels = target.Panels?.ToList() ?? [];
        EnsureAllPanelsExist();
        foreach (var panel in _panels)
        {
            // A missing or zero shooting order defaults to the panel number, so panel 3 with order
            // 0 gets order 3.
            if (panel.ShootingOrder == null || panel.ShootingOrder == 0)
                panel.ShootingOrder = panel.PanelNumber;
        }

        // Must finish before LoadImagingGoals, which resolves template info from
        // _availableTemplates.
        await LoadExposureTemplatesAsync();

        LoadImagingGoals();

        // Base goals per panel are derived from _editableGoals, so they can only be built after
        // LoadImagingGoals. Panel 1 is preselected only when the grid has at least one panel.
        if (_useCustomPanelGoals)
        {
            LoadPanelCustomGoals();
            InitializeAllPanelBaseGoals();
            if (_mosaicPanelsX * _mosaicPanelsY > 0)
            {
                SelectPanel(1);
            }
        }

        // Runs after all state is loaded and before the dialog is shown.
        CreateBackups();
        await _dialog.ShowAsync();
    }

    private async Task LoadExposureTemplatesAsync()
    {
        var templates = await ExposureTemplateService.GetTemplatesAsync();
        // A null result from the service becomes an empty list.
        _availableTemplates = templates?.ToList() ?? [];
    }

    private void LoadImagingGoals()
    {
        _editableGoals.Clear();

        if (_target?.ImagingGoals != null)
        {
            // For example, 2.5 completed hours at 300 s per exposure gives 2.5 * 3600 / 300 = 30
            // exposures. The cast truncates, so 1 hour at 420 s gives 8, not 8.57. An exposure
            // time of zero or less yields 0.
            foreach (var goal in _target.ImagingGoals.OrderBy(g => g.FilterPriority))
            {
                // Hole TemplateInfo aus _availableTemplates für verfügbare Templates
                var templateInfo = _availableTemplates.FirstOrDefault(t => t.Id == goal.ExposureTemplateId) 
                    ?? goal.ExposureTemplate;
                
                // Konvertiere completedTimeHours zu CompletedExposures
                // CompletedExposures = CompletedTimeHours * 3600 / ExposureTimeSeconds
                var completedExposures = goal.ExposureTimeSeconds > 0
                    ? (int)((goal.CompletedTimeHours * 3600.0) / goal.ExposureTimeSeconds)
                    : 0;
                
                _editableGoals.Add(new EditableImagingGoal
                {
                    Id = goal.Id,
                    ExposureTemplateId = goal.ExposureTemplateId,
                    ExposureTemplate = templateInfo, // Setze TemplateInfo für UI-Anzeige
                    GoalExposureCount = goal.GoalExposureCount,
                    CompletedExposures = completedExposures, // Konvertiert von CompletedTimeHours
                    RepeatCount = _target.RepeatCount, // Use target-level RepeatCount
                    IsEnabled = goal.IsEnabled,
                    IsNew = false // Existing goals are not new - always preserve their ID
                });
            }
        }
    }

    /// <summary>
    /// Pushes the target-level RepeatCount into every goal collection: the target goals, both
    /// per-panel dictionaries and the two working lists of the selected panel.
    /// </summary>
    private void OnRepeatCountChanged()
    {
        // Wenn RepeatCount geändert wird, aktualisiere alle Goals
        foreach (var goal in _editableGoals)
        {
            goal.RepeatCount = _target.RepeatCount;
        }
        
        // Aktualisiere auch Panel-Goals
        foreach (var panelGoals in _panelCustomGoalsDict.Values)
        {
            foreach (var goal in panelGoals)
            {
                goal.RepeatCount = _target.RepeatCount;
            }
        }
        
        foreach (var panelGoals in _panelBaseGoalsDict.Values)
        {
            foreach (var goal in panelGoals)
            {
                goal.RepeatCount = _target.RepeatCount;
            }
        }
        
        foreach (var goal in _panelCustomGoals)
        {
            goal.RepeatCount = _target.RepeatCount;
        }
        
        foreach (var goal in _panelBaseGoals)
        {
            goal.RepeatCount = _target.RepeatCount;
        }
    }

    /// <summary>
    /// Picks the localized section title; the base section applies to all panels only for a mosaic
    /// with custom panel goals.
    /// </summary>
    private string GetBaseGoalsTitle()
    {
        // When custom panel goals are enabled for a mosaic, this section represents the base goals for ALL panels
        if (_isMosaic && _useCustomPanelGoals)
        {
            return localizer["BaseGoalsForAllPanels"];
        }
        // Otherwise, these are the target's imaging goals (not custom panel goals)
        return localizer["TargetImagingGoals"];
    }

    /// <summary>
    /// Handles order swap when a panel's order is changed - swaps with panel that has the new order
    /// </summary>
    private void HandlePanelOrderChange(ScheduledTargetPanelDto panel, int? newOrder)
    {
        // Valid orders run from 1 to the panel count; a 2x3 grid allows 1..6. Anything else, or
        // null, is ignored.
        if (!newOrder.HasValue || newOrder.Value < 1 || newOrder.Value > _mosaicPanelsX * _mosaicPanelsY)
            return;
            
        // A panel without a shooting order counts as having its panel number as its order.
        var currentOrder = panel.ShootingOrder ?? panel.PanelNumber;
        if (currentOrder == newOrder.Value)
            return;
        
        // Find panel that currently has the new order
        var otherPanel = _panels.FirstOrDefault(p => (p.ShootingOrder ?? 0) == newOrder.Value);
        
        // If panel A goes from order 2 to 5 while panel B holds 5, B takes 2. When no other panel
        // holds the new order, only this panel changes.
        if (otherPanel != null && otherPanel.Id != panel.Id)
        {
            // Swap orders
            otherPanel.ShootingOrder = currentOrder;
            Logger.LogInformation("Swapped panel {Panel1} (order {Order1}) with panel {Panel2} (order {Order2})",
                panel.PanelNumber, newOrder.Value, otherPanel.PanelNumber, currentOrder);
        }
        
        // Set new order for this panel
        panel.ShootingOrder = newOrder.Value;
        StateHasChanged();
    }

    /// <summary>
    /// Turning the mosaic off also turns off custom panel goals before the mosaic config change is
    /// applied.
    /// </summary>
    private async Task HandleMosaicToggle(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        _isMosaic = args.Checked;
        if (!_isMosaic)
        {
            _useCustomPanelGoals = false;
        }
        await HandleMosaicConfigChange();
    }

    /// <summary>
    /// Enabling rebuilds both per-panel dictionaries from the target and opens the all-panels view.
    /// Disabling discards the per-panel data and the selection. Either way, the framing preview is
    /// marked for refresh while keeping the current view.
    /// </summary>
    private void HandleCustomPanelGoalsToggle(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        _useCustomPanelGoals = args.Checked;
        if (_useCustomPanelGoals)
        {
            LoadPanelCustomGoals();
            InitializeAllPanelBaseGoals();
            SelectAllPanels();
        }
        else
        {
            _selectedPanelNumber = null;
            _panelCustomGoalsDict.Clear();
            _panelCustomGoals.Clear();
            _panelBaseGoalsDict.Clear();
        }

        MarkFramingPreviewDirty(preserveCurrentView: true);
    }

    /// <summary>
    /// Builds one list per target panel from its custom goals only, ordered by FilterPriority.
    /// Completed exposures are taken as stored here, not converted from time.
    /// </summary>
    private void LoadPanelCustomGoals()
    {
        _panelCustomGoalsDict.Clear();

        if (_target?.Panels != null)
        {
            if (_target.Panels.Any())
            {
                foreach (var panel in _target.Panels)
                {
                    var panelGoals = new List<EditableImagingGoal>();
                    foreach (var goal in panel.ImagingGoals.Where(g => g.IsCustomGoal).OrderBy(g => g.FilterPriority))
                    {
                        panelGoals.Add(new EditableImagingGoal
                        {
                            Id = goal.Id,
                            ExposureTemplateId = goal.ExposureTemplateId,
                            ExposureTemplate = goal.ExposureTemplate,
                            GoalExposureCount = goal.GoalExposureCount,
                            CompletedExposures = goal.CompletedExposures,
                            RepeatCount = _target.RepeatCount,
                            IsEnabled = goal.IsEnabled,
                            IsNew = false, // Existing goals should preserve their ID
                            IsCustomGoal = true
                        });
                    }
                    _panelCustomGoalsDict[panel.PanelNumber] = panelGoals;
                }
            }
        }

        // Gives every panel number in the current grid an entry, even if empty. Entries for target
        // panels outside the grid are not removed.
        for (int i = 1; i <= _mosaicPanelsX * _mosaicPanelsY; i++)
        {
            if (!_panelCustomGoalsDict.ContainsKey(i))
            {
                _panelCustomGoalsDict[i] = new List<EditableImagingGoal>();
            }
        }
    }

    /// <summary>
    /// For each grid panel, builds one base goal per target goal. It matches an existing non-custom
    /// panel goal by filter and exposure time, so that goal's id and progress are kept.
    /// </summary>
    private void InitializeAllPanelBaseGoals()
    {
        _panelBaseGoalsDict.Clear();

        for (int i = 1; i <= _mosaicPanelsX * _mosaicPanelsY; i++)
        {
            var panelGoals = new List<EditableImagingGoal>();
            var targetPanel = _target?.Panels?.FirstOrDefault(p => p.PanelNumber == i);

            foreach (var baseGoal in _editableGoals.OrderBy(g => g.FilterPriority))
            {
                var existingPanelGoal = targetPanel?.ImagingGoals
                    .FirstOrDefault(g => !g.IsCustomGoal &&
                                        g.Filter == baseGoal.Filter &&
                                        g.ExposureTimeSeconds == baseGoal.ExposureTimeSeconds);

                // For example, 90 completed minutes is 1.5 hours; at 300 s per exposure that
                // becomes 1.5 * 3600 / 300 = 18 exposures.
                var completedHours = existingPanelGoal != null ? existingPanelGoal.CompletedTimeMinutes / 60.0 : 0.0;
                // Unmatched goals get an empty id and are marked new.
                panelGoals.Add(new EditableImagingGoal
                {
                    Id = existingPanelGoal?.Id ?? Guid.Empty,
                    ExposureTemplateId = baseGoal.ExposureTemplateId,
                    ExposureTemplate = baseGoal.ExposureTemplate,
                    GoalExposureCount = baseGoal.GoalExposureCount,
                    CompletedExposures = baseGoal.ExposureTimeSeconds > 0
                        ? (int)((completedHours * 3600.0) / baseGoal.ExposureTimeSeconds)
                        : 0,
                    RepeatCount = _target.RepeatCount,
                    IsEnabled = baseGoal.IsEnabled,
                    IsNew = existingPanelGoal == null,
                    IsCustomGoal = false
                });
            }

            _panelBaseGoalsDict[i] = panelGoals;
        }
    }

    /// <summary>
    /// Saves the selected panel's working lists back as copies before clearing them. Base goals are
    /// saved only when non-empty, so an empty working list never overwrites the stored ones.
    /// </summary>
    private void SelectAllPanels()
    {
        if (_selectedPanelNumber.HasValue)
        {
            _panelCustomGoalsDict[_selectedPanelNumber.Value] = new List<EditableImagingGoal>(_panelCustomGoals);
        }

        if (_selectedPanelNumber.HasValue && _panelBaseGoals.Any())
        {
            _panelBaseGoalsDict[_selectedPanelNumber.Value] = new List<EditableImagingGoal>(_panelBaseGoals);
        }

        _isAllPanelsSelected = true;
        _selectedPanelNumber = null;
        _panelCustomGoals.Clear();
        _panelBaseGoals.Clear();
        StateHasChanged();
    }

    /// <summary>
    /// Uses the same save-back as SelectAllPanels, then loads a copy of the new panel's custom
    /// goals, so edits stay in the working list until the next switch.
    /// </summary>
    private void SelectPanel(int panelNumber)
    {
        if (_selectedPanelNumber.HasValue)
        {
            _panelCustomGoalsDict[_selectedPanelNumber.Value] = new List<EditableImagingGoal>(_panelCustomGoals);
        }

        if (_selectedPanelNumber.HasValue && _panelBaseGoals.Any())
        {
            _panelBaseGoalsDict[_selectedPanelNumber.Value] = new List<EditableImagingGoal>(_panelBaseGoals);
        }

        _isAllPanelsSelected = false;
        _selectedPanelNumber = panelNumber;

        if (_panelCustomGoalsDict.ContainsKey(panelNumber))
        {
            _panelCustomGoals = new List<EditableImagingGoal>(_panelCustomGoalsDict[panelNumber]);
        }
        else
        {
            _panelCustomGoals = new List<EditableImagingGoal>();
        }

        LoadPanelBaseGoals(panelNumber);
        StateHasChanged();
    }

    private string GetAllPanelsButtonClass()
    {
        var baseClass = "am-action-btn am-panel-selector-button am-panel-selector-button--all justify-center";
        if (_isAllPanelsSelected)
        {
            return baseClass + " am-action-btn--active";
        }
        return baseClass;
    }

    /// <summary>
    /// The active style wins over the primary style, which marks unselected panels that have custom
    /// goals.
    /// </summary>
    private string GetPanelButtonClass(int panelNumber)
    {
        var baseClass = "am-action-btn am-panel-selector-button min-w-[4rem] justify-center";
        if (_selectedPanelNumber == panelNumber)
        {
            return baseClass + " am-action-btn--active";
        }
        if (_panelCustomGoalsDict.ContainsKey(panelNumber) && _panelCustomGoalsDict[panelNumber].Any())
        {
            return baseClass + " am-action-btn--primary";
        }
        return baseClass;
    }

    private string GetPanelSelectorCardClass(int panelNumber)
    {
        var baseClass = "am-panel-selector-card";
        if (_selectedPanelNumber == panelNumber)
        {
            return baseClass + " am-panel-selector-card--selected";
        }
        return baseClass;
    }

    /// <summary>
    /// Compares panel counts, the mosaic flag and the overlap. Overlap differences up to 0.01 are
    /// ignored as equal.
    /// </summary>
    private bool HasMosaicConfigChanged()
    {
        if (_target == null) return false;

        return _mosaicPanelsX != _originalMosaicPanelsX ||
               _mosaicPanelsY != _originalMosaicPanelsY ||
               Math.Abs(_mosaicOverlapPercent - _originalMosaicOverlapPercent) > 0.01 ||
               _isMosaic != _originalIsMosaic;
    }

    /// <summary>
    /// Two goals count as duplicates when they share both EffectiveFilterIdentity and exposure
    /// time.
    /// </summary>
    private bool HasDuplicateGoals()
    {
        var groups = _editableGoals
            .GroupBy(g => (g.EffectiveFilterIdentity, g.ExposureTimeSeconds))
            .Where(group => group.Count() > 1)
            .ToList();

        return groups.Any();
    }

    /// <summary>
    /// Always false when custom panel goals are off. Otherwise it checks each stored panel list
    /// separately, so the same filter/exposure on two different panels is allowed.
    /// </summary>
    private bool HasDuplicatePanelGoals()
    {
        if (!_useCustomPanelGoals)
            return false;

        foreach (var panelGoals in _panelCustomGoalsDict.Values)
        {
            var groups = panelGoals
                .GroupBy(g => (g.EffectiveFilterIdentity, g.ExposureTimeSeconds))
                .Where(group => group.Count() > 1)
                .ToList();

            if (groups.Any())
                return true;
        }

        return false;
    }
}
