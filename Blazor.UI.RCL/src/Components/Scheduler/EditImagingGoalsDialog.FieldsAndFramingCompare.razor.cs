/*
 * Holds the dialog's goal-editing and mosaic state, computes goal, completed and progress figures,
 * and drives a framing preview that can overlay a community contributor's rig. The contributor
 * overlay works by placing a synthetic EquipmentDto with a per-dialog id into the shared
 * SessionData.Equipments list, filling it from the contributor's rig, and asking the sky atlas to
 * redraw its equipment overlays. The same id is used to remove that entry before each reapply, so
 * only one compare overlay exists at a time. Hour totals pick one of three computations, depending
 * on _isMosaic and _useCustomPanelGoals. EnsureAllPanelsExist keeps _panels in step with the X by
 * Y grid size.
 */
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using System.Collections.Concurrent;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class EditImagingGoalsDialog : ApplicationComponentBase
{
    /// <summary>
    /// Base goal list. Its enabled entries give single-target totals, inherited mosaic goal totals,
    /// and the top-grid base goals in custom panel mode.
    /// </summary>
    private List<ImagingGoalsEditor.EditableImagingGoal> _editableGoals = new();
    /// <summary>
    /// Custom goals keyed by panel number. A custom goal whose Filter and ExposureTimeSeconds match
    /// a base goal counts as that panel's replacement for the base goal.
    /// </summary>
    private Dictionary<int, List<ImagingGoalsEditor.EditableImagingGoal>> _panelCustomGoalsDict = new();
    /// <summary>
    /// Per-panel base goals keyed by panel number, read by TotalCompletedHours in custom panel
    /// mode.
    /// </summary>
    private Dictionary<int, List<ImagingGoalsEditor.EditableImagingGoal>> _panelBaseGoalsDict = new();
    private List<ImagingGoalsEditor.EditableImagingGoal> _panelCustomGoals = new();
    private List<ImagingGoalsEditor.EditableImagingGoal> _panelBaseGoals = new();
    private string _validationError = string.Empty;
    private Guid _framingAtlasInstanceKey = Guid.NewGuid();
    private List<CommunityTargetCollaborationContributionDto> _framingCompareContributors = new();
    /// <summary>
    /// Random per dialog instance; identifies the synthetic compare equipment in
    /// SessionData.Equipments so it can be found and removed again.
    /// </summary>
    private Guid _framingCompareEquipmentId = Guid.NewGuid();
    /// <summary>
    /// Mosaic grid defaults to 3 by 3 panels with 10 percent overlap.
    /// </summary>
    private int _mosaicPanelsX = 3;
    private int _mosaicPanelsY = 3;
    private double _mosaicOverlapPercent = 10.0;
    private int _originalMosaicPanelsX = 3;
    private int _originalMosaicPanelsY = 3;
    private double _originalMosaicOverlapPercent = 10.0;
    private List<ImagingGoalsEditor.EditableImagingGoal> _backupBaseGoals = new();
    private Dictionary<int, List<ImagingGoalsEditor.EditableImagingGoal>> _backupPanelGoalsDict = new();

    // Template data
    private List<ExposureTemplateDto> _availableTemplates = new();

    // Panel management for mosaic targets
    private List<ScheduledTargetPanelDto> _panels = new();
    
    // Ordering method dropdown
    private List<OrderingMethodItem> _orderingMethods = new()
    {
        new OrderingMethodItem { Value = MosaicPanelOrderingMethod.Manual, Text = "Manual Order" },
        new OrderingMethodItem { Value = MosaicPanelOrderingMethod.AutoMinObservabilityFirst, Text = "Auto: Min Observability First" },
        new OrderingMethodItem { Value = MosaicPanelOrderingMethod.AutoMaxObservabilityFirst, Text = "Auto: Max Observability First" },
    };

    /// <summary>
    /// Shared session state; the compare overlay adds and removes entries in its Equipments list.
    /// </summary>
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    [Inject] private ILogger<EditImagingGoalsDialog> Logger { get; set; } = null!;
    [Inject] private INotificationEventService NotificationService { get; set; } = null!;
    [Inject] private IExposureTemplateApiService ExposureTemplateService { get; set; } = null!;
    [Inject] private IScheduledTargetPanelApiService PanelApiService { get; set; } = null!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;

    [Parameter] public string DialogTarget { get; set; } = "body";

    /// <summary>
    /// Generates a mosaic configuration summary text for the header.
    /// </summary>
    private string GetMosaicConfigurationSummaryText()
    {
        // Non-mosaic targets get only the localized single-target text.
        if (!_isMosaic)
            return localizer["SingleTargetMode"];
        
        var totalPanels = _mosaicPanelsX * _mosaicPanelsY;
        var customSuffix = _useCustomPanelGoals
            ? localizer["EachPanelIndividualGoals"]
            : localizer["AllPanelsInheritGoals"];
        
        // For example, 3x3 at 10.4 percent gives "3x3 - 9 panels - 10% overlap - " followed by the
        // goal-mode suffix, because F0 drops the decimals.
        return $"{_mosaicPanelsX}x{_mosaicPanelsY} - {totalPanels} panels - {_mosaicOverlapPercent:F0}% overlap - {customSuffix}";
    }

    private ScheduledTargetDto BuildFramingPreviewTarget()
    {
        // Builds a new DTO from the current framing coordinates, PA and mosaic settings rather
        // than the target's stored position, so the preview shows unsaved edits.
        return new ScheduledTargetDto
        {
            Id = _target.Id,
            Name = _target.Name,
            ObservatoryId = _target.ObservatoryId,
            EquipmentId = _target.EquipmentId,
            RightAscension = _framingRightAscension,
            Declination = _framingDeclination,
            PA = _framingPa,
            IsMosaic = _isMosaic,
            MosaicPanelsX = _mosaicPanelsX,
            MosaicPanelsY = _mosaicPanelsY,
            MosaicOverlapPercent = _mosaicOverlapPercent,
            MosaicUseRotator = _mosaicUseRotator,
        };
    }
    /// <summary>
    /// C# % keeps the sign of the dividend, so negative results are shifted up once: -30 gives 330,
    /// and 725 gives 5.
    /// </summary>
    private static double NormalizePa360(double angle)
    {
        angle %= 360.0;
        if (angle < 0)
        {
            angle += 360.0;
        }
        return angle;
    }

    /// <summary>
    /// Redraws the atlas with either no compare overlay or one built from the selected
    /// contributor's rig; nothing happens until the atlas exists.
    /// </summary>
    private async Task ApplyFramingCompareContributorOverlayAsync()
    {
        if (_framingSkyAtlas is null)
        {
            return;
        }

        // Drops any earlier compare entry first, so switching contributors never leaves a stale
        // overlay.
        CleanupFramingCompareOverlay();

        var contributor = SelectedFramingCompareContributor;
        var contributorRig = contributor?.DisplayRig;
        // Without a contributor or rig, the redraw clears the removed overlay from the map.
        if (contributor is null || contributorRig is null)
        {
            await _framingSkyAtlas.UpdateEquipmentOverlaysOnMap();
            return;
        }

        // Creates the list if it is null, so the Add below cannot fail.
        SessionData.Equipments ??= [];
        var equipment = SessionData.Equipments.FirstOrDefault(e => e.Id == _framingCompareEquipmentId);
        if (equipment is null)
        {
            equipment = new EquipmentDto
            {
                Id = _framingCompareEquipmentId,
                UserId = contributor.UserId,
                Camera = new CameraDto(),
                Telescope = new TelescopeDto(),
            };
            SessionData.Equipments.Add(equipment);
        }

        var contributorCenter = GetFramingCompareContributorCenter(contributor);
        equipment.NameOfEquipment = GetFramingCompareContributorLabel(contributor);
        equipment.ShowAsOverlay = true;
        equipment.IsOverlayVisible = true;
        equipment.OverlayColor = "#f59e0b";
        // A missing rig rotation is treated as 0 degrees and normalized to 0 to 360.
        equipment.OverlayRotationDegrees = NormalizePa360(contributorRig.RotationDegrees ?? 0.0);
        equipment.IsPositionLocked = true;
        // RA is multiplied by 15 to turn hours into degrees: 5.5 h becomes 82.5 degrees. Dec is
        // used as is.
        equipment.LockedRA = contributorCenter.Ra * 15.0;
        equipment.LockedDec = contributorCenter.Dec;
        equipment.EnableMosaic = contributorRig.IsMosaic;
        // Clamps panel counts to at least 1, so a rig reporting 0 panels still draws one frame.
        equipment.MosaicPanelsX = Math.Max(1, contributorRig.MosaicPanelsX);
        equipment.MosaicPanelsY = Math.Max(1, contributorRig.MosaicPanelsY);
        equipment.MosaicOverlapPercent = contributorRig.MosaicOverlapPercent;
        equipment.MosaicUseRotator = contributorRig.MosaicUseRotator;

        // Guards against null sub-objects before their fields are written.
        equipment.Camera ??= new CameraDto();
        equipment.Telescope ??= new TelescopeDto();

        equipment.Camera.Name = GetFramingCompareContributorLabel(contributor);
        // Missing camera and telescope values become 0. SkyPA is fixed at 0 and the Barlow or
        // reducer factor at 1.0.
        equipment.Camera.PixelSize = contributorRig.PixelSizeMicrons ?? 0.0;
        equipment.Camera.PixelX = contributorRig.CameraPixelWidth ?? 0;
        equipment.Camera.PixelY = contributorRig.CameraPixelHeight ?? 0;
        equipment.Camera.SkyPA = 0.0;

        equipment.Telescope.NameTelescope = GetFramingCompareContributorLabel(contributor);
        equipment.Telescope.Aperture = contributorRig.ApertureMm ?? 0.0;
        equipment.Telescope.FocalLength = contributorRig.FocalLengthMm ?? 0.0;
        equipment.Telescope.BarlowReducer = 1.0;

        // Redraw after all fields are set, so the atlas reads the finished entry.
        await _framingSkyAtlas.UpdateEquipmentOverlaysOnMap();
    }

    /// <summary>
    /// Runs once the atlas is interactive. It skips when the framing editor is hidden or the atlas
    /// reference is null, then reapplies the contributor overlay.
    /// </summary>
    private async Task HandleFramingSkyAtlasInteractiveReadyAsync()
    {
        if (!_showFramingEditor || _framingSkyAtlas is null)
        {
            return;
        }

        await ApplyFramingCompareContributorOverlayAsync();
    }

    /// <summary>
    /// Removes every entry carrying the compare id. A null list means there is nothing to remove.
    /// </summary>
    private void CleanupFramingCompareOverlay()
    {
        if (SessionData.Equipments is null)
        {
            return;
        }

        SessionData.Equipments.RemoveAll(e => e.Id == _framingCompareEquipmentId);
    }

    private (double Ra, double Dec) GetFramingCompareContributorCenter(CommunityTargetCollaborationContributionDto contributor)
    {
        // Rig coordinates are used only when both RA and Dec are present. Otherwise the overlay
        // centers on the dialog's framing position.
        if (contributor.DisplayRig?.RightAscension.HasValue == true && contributor.DisplayRig.Declination.HasValue)
        {
            return (contributor.DisplayRig.RightAscension.Value, contributor.DisplayRig.Declination.Value);
        }

        return (_framingRightAscension, _framingDeclination);
    }

    /// <summary>
    /// Label falls back from DisplayName to UserName to the literal "Contributor"; whitespace-only
    /// names count as missing.
    /// </summary>
    private static string GetFramingCompareContributorLabel(CommunityTargetCollaborationContributionDto contributor)
    {
        if (string.IsNullOrWhiteSpace(contributor.DisplayName))
        {
            return string.IsNullOrWhiteSpace(contributor.UserName) ? "Contributor" : contributor.UserName!;
        }

        return contributor.DisplayName!;
    }

    #region Computed Values
    
    /// <summary>
    /// Planned imaging hours across the target, multiplied out per panel for mosaics.
    /// </summary>
    private double TotalGoalHours
    {
        get
        {
            if (_useCustomPanelGoals && _isMosaic)
            {
                // In custom panel mode, count actual saved goals from dialogs
                var expectedPanelCount = _target?.Panels?.Count(p => p.IsEnabled) ?? (_mosaicPanelsX * _mosaicPanelsY);
                double total = 0;
                
                // Process each base goal from the top grid (primary goal source)
                foreach (var baseGoal in _editableGoals.Where(g => g.IsEnabled))
                {
                    // Check how many panels have this base goal (not modified)
                    var panelCountWithBase = expectedPanelCount;
                    
                    // Each enabled panel holding a custom goal that matches this base goal's
                    // filter and exposure lowers the count. For example, a 2 h base goal, 9 panels
                    // and 2 matches adds 2 × 7 = 14 h.
                    foreach (var (panelNum, customGoals) in _panelCustomGoalsDict)
                    {
                        // Skip disabled panels
                        var panel = _target?.Panels?.FirstOrDefault(p => p.PanelNumber == panelNum);
                        // Panels absent from _target.Panels are treated as enabled.
                        if (panel != null && !panel.IsEnabled)
                            continue;
                        
                        // If this base goal was modified in this panel, don't count it
                        if (customGoals.Any(cg => cg.Filter == baseGoal.Filter && cg.ExposureTimeSeconds == baseGoal.ExposureTimeSeconds))
                        {
                            panelCountWithBase--;
                        }
                    }
                    
                    total += baseGoal.GoalTimeHours * panelCountWithBase;
                }
                
                // Add modified/custom goals from all panels
                foreach (var (panelNum, customGoals) in _panelCustomGoalsDict)
                {
                    var panel = _target?.Panels?.FirstOrDefault(p => p.PanelNumber == panelNum);
                    if (panel != null && !panel.IsEnabled)
                        continue;
                    
                    // Enabled custom goals are then added on top, covering both replacements and
                    // new goals.
                    total += customGoals.Where(g => g.IsEnabled).Sum(g => g.GoalTimeHours);
                }
                
                return total;
            }
            else if (_isMosaic)
            {
                // Mosaic with inherited goals - multiply by panel count
                var panelCount = _target?.Panels?.Count(p => p.IsEnabled) ?? (_mosaicPanelsX * _mosaicPanelsY);
                // For example, enabled goals of 4 h total on 9 enabled panels give 36 h.
                return _editableGoals.Where(g => g.IsEnabled).Sum(g => g.GoalTimeHours) * panelCount;
            }
            else
            {
                // Single target - count all goals once
                return _editableGoals.Where(g => g.IsEnabled).Sum(g => g.GoalTimeHours);
            }
        }
    }

    /// <summary>
    /// Hours already imaged, using the same three modes as TotalGoalHours.
    /// </summary>
    private double TotalCompletedHours
    {
        get
        {
            if (_useCustomPanelGoals && _isMosaic)
            {
                // In custom panel mode, count actual completed time from goals in dialogs
                double total = 0;
                // Custom mode walks panel numbers 1 to X times Y from the grid, not the count of
                // _target.Panels.
                var expectedPanelCount = _mosaicPanelsX * _mosaicPanelsY;
                
                for (int panelNum = 1; panelNum <= expectedPanelCount; panelNum++)
                {
                    var panel = _target?.Panels?.FirstOrDefault(p => p.PanelNumber == panelNum);
                    if (panel != null && !panel.IsEnabled)
                        continue;
                    
                    // A panel missing from either dictionary contributes an empty list instead of
                    // throwing.
                    var baseGoals = _panelBaseGoalsDict.ContainsKey(panelNum) ? _panelBaseGoalsDict[panelNum] : new();
                    var customGoals = _panelCustomGoalsDict.ContainsKey(panelNum) ? _panelCustomGoalsDict[panelNum] : new();
                    
                    // Count base goals NOT modified in this panel
                    foreach (var baseGoal in baseGoals.Where(g => g.IsEnabled))
                    {
                        // Same filter-and-exposure match as TotalGoalHours, so a replaced base
                        // goal's time is not counted twice.
                        var isModified = customGoals.Any(cg =>
                            cg.Filter == baseGoal.Filter &&
                            cg.ExposureTimeSeconds == baseGoal.ExposureTimeSeconds);
                        
                        if (!isModified)
                        {
                            total += baseGoal.CompletedTimeHours;
                        }
                    }
                    
                    // Count custom goals (modified + new)
                    total += customGoals
                        .Where(g => g.IsEnabled)
                        .Sum(g => g.CompletedTimeHours);
                }
                
                return total;
            }
            else if (_isMosaic && _target?.Panels != null)
            {
                // Mosaic with inherited goals - get from panels
                return _target.Panels
                    .Where(p => p.IsEnabled)
                    .SelectMany(p => p.ImagingGoals)
                    .Where(g => g.IsEnabled)
                    .Sum(g => g.CompletedTimeMinutes) / 60.0;
            }
            else
            {
                // Single target - from editable goals
                return _editableGoals.Where(g => g.IsEnabled).Sum(g => g.CompletedTimeHours);
            }
        }
    }

    /// <summary>
    /// Percentage of planned hours done, returning 0 when nothing is planned to avoid dividing by
    /// zero. For example, 12 of 36 h gives about 33.3.
    /// </summary>
    private double CurrentOverallProgress => TotalGoalHours == 0 ? 0 : (TotalCompletedHours / TotalGoalHours) * 100;

    #endregion

    #region Mosaic Panel Management

    /// <summary>
    /// Makes _panels hold exactly panel numbers 1 to X times Y in order. Shrinking 3x3 to 2x2 drops
    /// panels 5 to 9, and growing the grid adds panels with an empty Id, a default name, enabled
    /// state, a shooting order equal to the panel number and no goals.
    /// </summary>
    private void EnsureAllPanelsExist()
    {
        // Calculate expected panel count
        int expectedPanelCount = _mosaicPanelsX * _mosaicPanelsY;
        
        // Ensure _panels list has all panels from 1 to expectedPanelCount
        for (int panelNum = 1; panelNum <= expectedPanelCount; panelNum++)
        {
            // Existing panels are kept as they are, so their goals and settings survive a resize.
            var existingPanel = _panels.FirstOrDefault(p => p.PanelNumber == panelNum);
            if (existingPanel == null)
            {
                // Create missing panel
                _panels.Add(new ScheduledTargetPanelDto
                {
                    Id = Guid.Empty,
                    PanelNumber = panelNum,
                    PanelName = $"Panel {panelNum}",
                    IsEnabled = true,
                    ShootingOrder = panelNum,
                    ImagingGoals = new List<PanelImagingGoalDto>()
                });
            }
        }
        
        // Remove extra panels beyond expected count
        _panels.RemoveAll(p => p.PanelNumber > expectedPanelCount);
        
        // Sort by panel number to ensure consistent order
        _panels = _panels.OrderBy(p => p.PanelNumber).ToList();
    }

    private string GetOrderingMethodDescription(MosaicPanelOrderingMethod method)
    {
        // Gives help text for each ordering option and an empty string for any other value.
        return method switch
        {
            MosaicPanelOrderingMethod.Manual => "User-defined order (enter numbers below)",
            MosaicPanelOrderingMethod.AutoMinObservabilityFirst => "Shoot panels with shortest observation window first (best for difficult targets)",
            MosaicPanelOrderingMethod.AutoMaxObservabilityFirst => "Shoot panels with longest observation window first (save difficult panels for later)",
            _ => "",
        };
    }

    #endregion
}
