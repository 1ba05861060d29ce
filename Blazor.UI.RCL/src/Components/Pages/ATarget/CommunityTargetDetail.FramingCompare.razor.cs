/*
 * Maintains the framing comparison on a community target page. It adds or refreshes an "Owner"
 * entry in the session equipment list that describes the target owner's setup, locked at the
 * target's coordinates. It then shows only the selected comparison equipment as an overlay next to
 * it and redraws the sky atlas after each edit. A fit score ranks the candidate equipment by
 * mosaic panel count and then by size mismatch, and the best-match routine sets rotation and panel
 * counts so the chosen equipment covers the owner's frame. An optional AstroBin image overlay is
 * prepared from the target's links and added or removed through JS interop, and the rest supplies
 * collaboration project labels and lazy loading of circles and chat.
 */
using System.Collections.Concurrent;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.RichTextEditor;
using System.Globalization;
using System.Linq;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.AstroBin;
using Shared.Model.DTO.Settings;
using Shared.Services;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail
{
    /// <summary>
    /// Finds the owner entry by the id from GetOwnerFramingEquipmentId, or creates it if absent.
    /// Either way it then rewrites every owner-derived field, so an entry left from an earlier call
    /// always matches the current _detail. It does nothing while _detail is null.
    /// </summary>
    private void EnsureOwnerFramingEquipment()
    {
        if (_detail == null)
        {
            return;
        }

        // A null equipment list is replaced with an empty one so the lookup and Add below can run.
        SessionData.Equipments ??= [];
        var ownerEquipmentId = GetOwnerFramingEquipmentId();
        var ownerEquipment = SessionData.Equipments.FirstOrDefault(e => e.Id == ownerEquipmentId);
        if (ownerEquipment == null)
        {
            ownerEquipment = new EquipmentDto
            {
                Id = ownerEquipmentId,
                UserId = _detail.Target.OwnerUserId,
                NameOfEquipment = "Owner",
                Filters = _detail.Target.RelevantFilters?.ToList() ?? [],
                ShowAsOverlay = true,
                IsOverlayVisible = true,
                OverlayColor = "#38bdf8",
                OverlayRotationDegrees = 0,
                IsPositionLocked = true,
                LockedRA = _detail.Target.RightAscension * 15,
                LockedDec = _detail.Target.Declination,
                EnableMosaic = _detail.Target.IsMosaic,
                MosaicPanelsX = Math.Max(1, _detail.Target.MosaicPanelsX),
                MosaicPanelsY = Math.Max(1, _detail.Target.MosaicPanelsY),
                MosaicOverlapPercent = GetPreferredMosaicOverlapPercent(),
                MosaicUseRotator = _detail.Target.MosaicUseRotator,
                Camera = new CameraDto(),
                Telescope = new TelescopeDto()
            };
            SessionData.Equipments.Add(ownerEquipment);
            // Set only when this call added the entry; finding an existing entry leaves the field
            // unchanged.
            _framingInjectedOwnerEquipmentId = ownerEquipment.Id;
        }

        // These assignments repeat the initializer on purpose so that an entry that already
        // existed is also brought up to date.
        ownerEquipment.NameOfEquipment = "Owner";
        ownerEquipment.ShowAsOverlay = true;
        ownerEquipment.IsOverlayVisible = true;
        ownerEquipment.OverlayColor = "#38bdf8";
        ownerEquipment.IsPositionLocked = true;
        // Multiplying by 15 turns right ascension in hours into degrees, for example 5.5 h becomes
        // 82.5°.
        ownerEquipment.LockedRA = _detail.Target.RightAscension * 15;
        ownerEquipment.LockedDec = _detail.Target.Declination;
        ownerEquipment.EnableMosaic = _detail.Target.IsMosaic;
        // Zero or negative panel counts on the target are raised to 1.
        ownerEquipment.MosaicPanelsX = Math.Max(1, _detail.Target.MosaicPanelsX);
        ownerEquipment.MosaicPanelsY = Math.Max(1, _detail.Target.MosaicPanelsY);
        ownerEquipment.MosaicOverlapPercent = GetPreferredMosaicOverlapPercent();
        ownerEquipment.MosaicUseRotator = _detail.Target.MosaicUseRotator;
        ownerEquipment.Camera ??= new CameraDto();
        ownerEquipment.Telescope ??= new TelescopeDto();
        ownerEquipment.Camera.Name = _detail.Target.OwnerCameraName ?? "Camera";
        // Each camera and telescope value takes the Min bound first, then the Max bound, and falls
        // back to 0 when both are null.
        ownerEquipment.Camera.PixelSize = _detail.Target.MinPixelSizeMicrons ?? _detail.Target.MaxPixelSizeMicrons ?? 0;
        ownerEquipment.Camera.PixelX = _detail.Target.MinCameraPixelWidth ?? _detail.Target.MaxCameraPixelWidth ?? 0;
        ownerEquipment.Camera.PixelY = _detail.Target.MinCameraPixelHeight ?? _detail.Target.MaxCameraPixelHeight ?? 0;
        ownerEquipment.Camera.SkyPA = _detail.Target.MinSkyPADegrees ?? _detail.Target.MaxSkyPADegrees ?? 0;
        ownerEquipment.Telescope.NameTelescope = _detail.Target.OwnerTelescopeName ?? "Telescope";
        ownerEquipment.Telescope.Aperture = _detail.Target.MinApertureMm ?? _detail.Target.MaxApertureMm ?? 0;
        ownerEquipment.Telescope.FocalLength = _detail.Target.MinFocalLengthMm ?? _detail.Target.MaxFocalLengthMm ?? 0;
        // The owner telescope's barlow/reducer factor is reset to 1.0 on every call, whatever it
        // held before.
        ownerEquipment.Telescope.BarlowReducer = 1.0;
    }

    /// <summary>
    /// Walks the comparison list and looks up each item's live copy in the session equipment by id,
    /// skipping ids that are not there. Only the selected item is made visible as an overlay and
    /// every other item is hidden, so with no selection all of them are hidden.
    /// </summary>
    private void ApplyCompareEquipmentOverlay()
    {
        if (SessionData.Equipments == null || _detail == null)
        {
            return;
        }

        foreach (var equipment in _framingCompareEquipment)
        {
            var current = SessionData.Equipments.FirstOrDefault(e => e.Id == equipment.Id);
            if (current == null)
            {
                continue;
            }

            var isSelected = _framingCompareEquipmentId.HasValue && current.Id == _framingCompareEquipmentId.Value;
            if (isSelected)
            {
                // Best-match settings are applied once per selection. Clearing the flag keeps
                // later refreshes from overwriting the rotation or mosaic values the user has
                // since edited.
                if (_shouldAutoConfigureFramingCompareSelection)
                {
                    ApplyBestMatchFramingSettings(current);
                    _shouldAutoConfigureFramingCompareSelection = false;
                }

                current.ShowAsOverlay = true;
                current.IsOverlayVisible = true;
            }
            else
            {
                current.ShowAsOverlay = false;
                current.IsOverlayVisible = false;
            }
        }
    }

    /// <summary>
    /// The order matters. Overlay flags are set on the session equipment first, the map then
    /// redraws from them, and the coordinates are refreshed afterwards. StateHasChanged goes
    /// through InvokeAsync so it runs on the component's dispatcher.
    /// </summary>
    private async Task RefreshFramingCompareOverlayAsync()
    {
        if (_detail == null || SelectedFramingCompareEquipment == null || _framingSkyAtlas == null)
        {
            return;
        }

        ApplyCompareEquipmentOverlay();
        await _framingSkyAtlas.UpdateEquipmentOverlaysOnMap();
        await RefreshFramingCompareOverlayCoordinatesAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Preparing the image can force the toggle back to false when no link exists or preparation
    /// fails; the sync then removes the overlay.
    /// </summary>
    private async Task OnFramingAstroBinOverlayChangedAsync(ChangeEventArgs args)
    {
        _showFramingAstroBinOverlay = ParseBool(args.Value);
        await EnsureFramingAstroBinOverlayReadyAsync();
        await SyncFramingAstroBinOverlayAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes the overlay when the component is disposed, the atlas is missing or not interactive
    /// yet, or the toggle is off. Otherwise it builds overlay data at 0.78 opacity without full
    /// quality and replaces any existing overlay that has the same id.
    /// </summary>
    private async Task SyncFramingAstroBinOverlayAsync()
    {
        if (_isDisposed || _framingSkyAtlas == null || !_isFramingSkyAtlasInteractiveReady || !_showFramingAstroBinOverlay)
        {
            await RemoveFramingAstroBinOverlayAsync();
            return;
        }

        await EnsureFramingAstroBinOverlayReadyAsync();

        if (_framingAstroBinOverlayImage == null)
        {
            await RemoveFramingAstroBinOverlayAsync();
            return;
        }

        var overlayData = AstroBinOverlayDataFactory.CreateOverlayData(
            _framingAstroBinOverlayImage,
            NavigationManager,
            useFullQuality: false,
            opacity: 0.78,
            overlayId: FramingAstroBinOverlayId,
            overlayName: _framingAstroBinOverlayImage.Title);

        if (overlayData == null)
        {
            await RemoveFramingAstroBinOverlayAsync();
            return;
        }

        // The JS viewer is activated first so the remove and add calls reach an active Aladin
        // instance.
        await _framingSkyAtlas.EnsureJsAladinActiveAsync();
        // Removing before adding keeps at most one overlay under FramingAstroBinOverlayId.
        await RemoveFramingAstroBinOverlayAsync();
        await JSRuntime.InvokeVoidAsync("addAstroBinImageOverlay", overlayData);
    }

    /// <summary>
    /// Any exception from activating the viewer or from the JS call is discarded. Removal therefore
    /// never throws to callers, including the disposed branch of SyncFramingAstroBinOverlayAsync.
    /// </summary>
    private async Task RemoveFramingAstroBinOverlayAsync()
    {
        try
        {
            if (_framingSkyAtlas != null)
            {
                await _framingSkyAtlas.EnsureJsAladinActiveAsync();
            }

            await JSRuntime.InvokeVoidAsync("removeAstroBinImageOverlay", FramingAstroBinOverlayId);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Picks the best AstroBin link and prepares its image on every call. When there is no link or
    /// preparation returns null, it clears the held image and turns the overlay toggle off so the
    /// UI cannot show an overlay that has no image behind it.
    /// </summary>
    private async Task EnsureFramingAstroBinOverlayReadyAsync()
    {
        var overlayLink = GetFramingAstroBinOverlayLink();
        if (overlayLink == null)
        {
            _framingAstroBinOverlayImage = null;
            _showFramingAstroBinOverlay = false;
            return;
        }

        var preparedImage = await AstroBinOverlayDataFactory.PrepareOverlayImageAsync(
            overlayLink,
            AstroBinApiService);

        if (preparedImage == null)
        {
            _framingAstroBinOverlayImage = null;
            _showFramingAstroBinOverlay = false;
            return;
        }

        _framingAstroBinOverlayImage = preparedImage;
    }

    private CommunityTargetAstroBinLinkDto? GetFramingAstroBinOverlayLink()
    {
        return AstroBinOverlayDataFactory.GetBestOverlayLink(_detail?.AstroBinLinks);
    }

    /// <summary>
    /// Both overlay availability checks depend only on whether a prepared image is currently held.
    /// </summary>
    private bool CanShowFramingAstroBinOverlay()
    {
        return _framingAstroBinOverlayImage != null;
    }

    private bool CanToggleFramingAstroBinOverlay()
    {
        return _framingAstroBinOverlayImage != null;
    }

    private void TogglePlanningPreviewExpanded()
    {
        _planningPreviewExpanded = !_planningPreviewExpanded;
    }

    /// <summary>
    /// Coordinates are resolved before the lock flips. Locking stores them with right ascension
    /// converted to degrees, and unlocking zeroes both locked values.
    /// </summary>
    private async Task ToggleFramingCompareLockAsync()
    {
        if (_detail == null || SelectedFramingCompareEquipment == null)
        {
            return;
        }

        var coordinates = await ResolveFramingCompareCoordinatesAsync(SelectedFramingCompareEquipment);
        SelectedFramingCompareEquipment.IsPositionLocked = !SelectedFramingCompareEquipment.IsPositionLocked;
        if (SelectedFramingCompareEquipment.IsPositionLocked)
        {
            SelectedFramingCompareEquipment.LockedRA = coordinates.RightAscension * 15;
            SelectedFramingCompareEquipment.LockedDec = coordinates.Declination;
        }
        else
        {
            SelectedFramingCompareEquipment.LockedRA = 0;
            SelectedFramingCompareEquipment.LockedDec = 0;
        }

        await RefreshFramingCompareOverlayAsync();
    }

    /// <summary>
    /// Returns an id only when exactly one distinct observatory lists this equipment; none or
    /// several gives null.
    /// </summary>
    private Guid? GetSingleAssignedObservatoryId(Guid equipmentId)
    {
        var assignedObservatories = (SessionData.Observatories ?? [])
            .Where(o => o.AssignedEquipment != null && o.AssignedEquipment.Any(e => e.Id == equipmentId))
            .Select(o => o.Id)
            .Distinct()
            .ToList();

        return assignedObservatories.Count == 1 ? assignedObservatories[0] : null;
    }

    /// <summary>
    /// Picks the comparison equipment with the lowest fit score. OrderBy is stable, so ties go to
    /// the earlier item in the list.
    /// </summary>
    private EquipmentDto? GetSuggestedFramingCompareEquipment()
    {
        if (_detail == null || _framingCompareEquipment.Count == 0)
        {
            return null;
        }

        return _framingCompareEquipment
            .Select(equipment => new
            {
                Equipment = equipment,
                Score = CalculateFramingFitScore(equipment)
            })
            .OrderBy(x => x.Score)
            .Select(x => x.Equipment)
            .FirstOrDefault();
    }

    /// <summary>
    /// Rotation is the owner's PA minus the equipment's own sky PA, plus 90° when the two frames
    /// differ in orientation. Example: owner frame 120×80 arcmin, equipment FOV 50×75 and 10%
    /// overlap gives a rotation, then panelsX = ceil((80−50)/45 + 1) = 2 and panelsY =
    /// ceil((120−75)/67.5 + 1) = 2.
    /// </summary>
    private void ApplyBestMatchFramingSettings(EquipmentDto equipment)
    {
        if (_detail == null)
        {
            return;
        }

        var ownerFrameSize = GetOwnerReferenceFrameSizeArcmin();
        var effectiveRotation = GetOwnerEffectiveFramingRotationDegrees();
        var equipmentSkyPa = equipment.Camera?.SkyPA ?? 0;
        var relativeRotation = effectiveRotation - equipmentSkyPa;

        var rotateForMatch = ShouldRotateFramingOverlayForBetterMatch(ownerFrameSize.WidthArcmin, ownerFrameSize.HeightArcmin, equipment);
        if (rotateForMatch)
        {
            relativeRotation += 90;
        }

        equipment.OverlayRotationDegrees = NormalizeDegrees(relativeRotation);

        var equipmentFov = equipment.CalculateEquipmentFOV();
        var preferredOverlap = GetPreferredMosaicOverlapPercent();
        // After a 90° turn the equipment's width lies along the owner's height, so the owner
        // dimensions are swapped for the panel counts.
        var panelsX = CalculateRequiredPanels(rotateForMatch ? ownerFrameSize.HeightArcmin : ownerFrameSize.WidthArcmin, equipmentFov.Width, preferredOverlap);
        var panelsY = CalculateRequiredPanels(rotateForMatch ? ownerFrameSize.WidthArcmin : ownerFrameSize.HeightArcmin, equipmentFov.Height, preferredOverlap);

        // Mosaic stays on when the owner's target is a mosaic, even if a single panel would cover
        // it.
        equipment.EnableMosaic = panelsX > 1 || panelsY > 1 || _detail.Target.IsMosaic;
        equipment.MosaicPanelsX = Math.Max(1, panelsX);
        equipment.MosaicPanelsY = Math.Max(1, panelsY);
        equipment.MosaicOverlapPercent = preferredOverlap;
        equipment.MosaicUseRotator = _detail.Target.MosaicUseRotator;
    }

    /// <summary>
    /// A missing PA counts as 0°, and the result is kept in [0, 360).
    /// </summary>
    private double GetOwnerEffectiveFramingRotationDegrees()
    {
        if (_detail != null)
        {
            return NormalizeDegrees(_detail.Target.PA ?? 0);
        }

        return 0;
    }

    /// <summary>
    /// Returns true when one frame is landscape and the other portrait; a square frame counts as
    /// wider.
    /// </summary>
    private static bool ShouldRotateFramingOverlayForBetterMatch(double ownerWidthArcmin, double ownerHeightArcmin, EquipmentDto equipment)
    {
        var equipmentFov = equipment.CalculateEquipmentFOV();
        var ownerIsWider = ownerWidthArcmin >= ownerHeightArcmin;
        var equipmentIsWider = equipmentFov.Width >= equipmentFov.Height;

        return ownerIsWider != equipmentIsWider;
    }

    /// <summary>
    /// Scores equipment without any rotation, as panel count × 10000 plus the summed arcmin
    /// mismatch between covered and owner size. Example: owner 120×80, FOV 70×50 and 10% overlap
    /// need 2×2 panels, covering 133×95, so the score is 40000 + 13 + 15 = 40028.
    /// </summary>
    private double CalculateFramingFitScore(EquipmentDto equipment)
    {
        var ownerFrameSize = GetOwnerReferenceFrameSizeArcmin();
        var equipmentFov = equipment.CalculateEquipmentFOV();
        var overlapPercent = GetPreferredMosaicOverlapPercent();
        var panelsX = CalculateRequiredPanels(ownerFrameSize.WidthArcmin, equipmentFov.Width, overlapPercent);
        var panelsY = CalculateRequiredPanels(ownerFrameSize.HeightArcmin, equipmentFov.Height, overlapPercent);
        var panelCount = Math.Max(1, panelsX) * Math.Max(1, panelsY);

        var coveredWidthArcmin = CalculateCoveredFrameSizeArcmin(equipmentFov.Width, panelsX, overlapPercent);
        var coveredHeightArcmin = CalculateCoveredFrameSizeArcmin(equipmentFov.Height, panelsY, overlapPercent);
        var errorArcmin = Math.Abs(coveredWidthArcmin - ownerFrameSize.WidthArcmin) + Math.Abs(coveredHeightArcmin - ownerFrameSize.HeightArcmin);

        // With this weighting fewer panels always ranks first unless the mismatch difference
        // reaches 10000 arcmin.
        return panelCount * 10000d + errorArcmin;
    }

    /// <summary>
    /// The owner frame is the averaged single-panel FOV extended by the owner's panel counts.
    /// Example: width range 60 to 80 averages to 70, and 2 panels at 10% overlap give 70 + 63 = 133
    /// arcmin.
    /// </summary>
    private (double WidthArcmin, double HeightArcmin) GetOwnerReferenceFrameSizeArcmin()
    {
        var fieldWidthArcmin = GetAverageRange(_detail?.Target.MinFovWidthArcmin, _detail?.Target.MaxFovWidthArcmin);
        var fieldHeightArcmin = GetAverageRange(_detail?.Target.MinFovHeightArcmin, _detail?.Target.MaxFovHeightArcmin);
        var overlapPercent = GetPreferredMosaicOverlapPercent();
        var panelsX = Math.Max(1, _detail?.Target.MosaicPanelsX ?? 1);
        var panelsY = Math.Max(1, _detail?.Target.MosaicPanelsY ?? 1);

        return (
            CalculateCoveredFrameSizeArcmin(fieldWidthArcmin, panelsX, overlapPercent),
            CalculateCoveredFrameSizeArcmin(fieldHeightArcmin, panelsY, overlapPercent));
    }

    /// <summary>
    /// A missing bound takes the other bound's value. If either bound is ≤ 0 the larger one is
    /// returned rather than an average, and two nulls give 0.
    /// </summary>
    private static double GetAverageRange(double? min, double? max)
    {
        var currentMin = min ?? max ?? 0;
        var currentMax = max ?? min ?? 0;
        if (currentMin <= 0 || currentMax <= 0)
        {
            return Math.Max(currentMin, currentMax);
        }

        return (currentMin + currentMax) / 2;
    }

    /// <summary>
    /// Counts panels so the first frame plus (n−1) overlapping steps reach the target size.
    /// Example: target 100, frame 40 and 20% overlap give a step of 32, so ceil(60/32 + 1) = 3
    /// panels covering 104. A non-positive size, or a target that fits in one frame, gives 1.
    /// </summary>
    private static int CalculateRequiredPanels(double targetArcmin, double frameArcmin, double overlapPercent)
    {
        if (targetArcmin <= 0 || frameArcmin <= 0)
        {
            return 1;
        }

        if (targetArcmin <= frameArcmin)
        {
            return 1;
        }

        // The step factor never drops below 5% of the frame, so an overlap of 95% or more cannot
        // produce a zero or negative step.
        var effectiveStep = frameArcmin * Math.Max(0.05, 1 - (overlapPercent / 100d));
        if (effectiveStep <= 0)
        {
            return 1;
        }

        var panels = (int)Math.Ceiling((targetArcmin - frameArcmin) / effectiveStep + 1);
        return Math.Max(1, panels);
    }

    /// <summary>
    /// Inverse of CalculateRequiredPanels, using the same 5% floor on the step. Example: frame 40,
    /// 3 panels and 20% overlap cover 40 + 40×2×0.8 = 104. A frame ≤ 0 gives 0, and panel counts
    /// below 1 are treated as 1.
    /// </summary>
    private static double CalculateCoveredFrameSizeArcmin(double frameArcmin, int panels, double overlapPercent)
    {
        if (frameArcmin <= 0)
        {
            return 0;
        }

        panels = Math.Max(1, panels);
        if (panels == 1)
        {
            return frameArcmin;
        }

        var effectiveStep = Math.Max(0.05, 1 - (overlapPercent / 100d));
        return frameArcmin + frameArcmin * (panels - 1) * effectiveStep;
    }

    /// <summary>
    /// C# % keeps the sign of the dividend, so −30 stays −30 and is shifted to 330, while 450
    /// becomes 90.
    /// </summary>
    private static double NormalizeDegrees(double degrees)
    {
        var normalized = degrees % 360;
        return normalized < 0 ? normalized + 360 : normalized;
    }

    private async Task OnFramingCompareRotationChanged(ChangeEventArgs args)
    {
        if (SelectedFramingCompareEquipment == null)
        {
            return;
        }

        // The invariant culture makes "12.5" parse the same under any locale. Input that does not
        // parse leaves the rotation unchanged and skips the refresh.
        if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var rotation))
        {
            SelectedFramingCompareEquipment.OverlayRotationDegrees = rotation;
            await RefreshFramingCompareOverlayAsync();
        }
    }

    private async Task OnFramingCompareEnableMosaicChanged(ChangeEventArgs args)
    {
        if (SelectedFramingCompareEquipment == null)
        {
            return;
        }

        SelectedFramingCompareEquipment.EnableMosaic = ParseBool(args.Value);
        await RefreshFramingCompareOverlayAsync();
    }

    private async Task OnFramingCompareUseRotatorChanged(ChangeEventArgs args)
    {
        if (SelectedFramingCompareEquipment == null)
        {
            return;
        }

        SelectedFramingCompareEquipment.MosaicUseRotator = ParseBool(args.Value);
        await RefreshFramingCompareOverlayAsync();
    }

    private async Task OnFramingComparePanelsXChanged(ChangeEventArgs args)
    {
        if (SelectedFramingCompareEquipment == null)
        {
            return;
        }

        // Non-integer input is ignored, and values below 1 are raised to 1.
        if (int.TryParse(args.Value?.ToString(), out var panelsX))
        {
            SelectedFramingCompareEquipment.MosaicPanelsX = Math.Max(1, panelsX);
            await RefreshFramingCompareOverlayAsync();
        }
    }

    private async Task OnFramingComparePanelsYChanged(ChangeEventArgs args)
    {
        if (SelectedFramingCompareEquipment == null)
        {
            return;
        }

        if (int.TryParse(args.Value?.ToString(), out var panelsY))
        {
            SelectedFramingCompareEquipment.MosaicPanelsY = Math.Max(1, panelsY);
            await RefreshFramingCompareOverlayAsync();
        }
    }

    private async Task OnFramingCompareOverlapChanged(ChangeEventArgs args)
    {
        if (SelectedFramingCompareEquipment == null)
        {
            return;
        }

        if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var overlap))
        {
            // Overlap is kept between 0 and 95 percent.
            SelectedFramingCompareEquipment.MosaicOverlapPercent = Math.Clamp(overlap, 0, 95);
            await RefreshFramingCompareOverlayAsync();
        }
    }

    private static string GetProjectTargetingModeDescription(CommunityTargetCollaborationTargetingMode targetingMode) =>
        targetingMode switch
        {
            CommunityTargetCollaborationTargetingMode.Anyone => "Any eligible community user can apply.",
            CommunityTargetCollaborationTargetingMode.AcceptedGroups => "Only members of the selected collaboration groups can apply.",
            CommunityTargetCollaborationTargetingMode.TrustedUsers => "Only users you already marked as trusted collaborators can apply.",
            CommunityTargetCollaborationTargetingMode.ExplicitInvites => "Only the explicitly invited users can apply.",
            _ => "Project targeting is controlled by the owner."
        };

    private static IReadOnlyList<CommunityTargetCollaborationProjectStatus> GetEditableProjectStatuses() =>
        new[]
        {
            CommunityTargetCollaborationProjectStatus.Open,
            CommunityTargetCollaborationProjectStatus.Closed
        };

    /// <summary>
    /// Recruiting is shown as Closed, so the status picker only ever has to offer Open and Closed.
    /// </summary>
    private static CommunityTargetCollaborationProjectStatus NormalizeProjectStatusForUi(CommunityTargetCollaborationProjectStatus status) =>
        status == CommunityTargetCollaborationProjectStatus.Recruiting
            ? CommunityTargetCollaborationProjectStatus.Closed
            : status;

    /// <summary>
    /// Statuses other than Open and Closed fall back to their enum name.
    /// </summary>
    private static string GetProjectStatusLabel(CommunityTargetCollaborationProjectStatus status) =>
        NormalizeProjectStatusForUi(status) switch
        {
            CommunityTargetCollaborationProjectStatus.Open => "Open",
            CommunityTargetCollaborationProjectStatus.Closed => "Closed",
            _ => status.ToString()
        };

    private static string GetProjectTargetingLabel(CommunityTargetCollaborationTargetingMode targetingMode) =>
        targetingMode switch
        {
            CommunityTargetCollaborationTargetingMode.Anyone => "Anyone",
            CommunityTargetCollaborationTargetingMode.AcceptedGroups => "Selected groups",
            CommunityTargetCollaborationTargetingMode.TrustedUsers => "Trusted only",
            CommunityTargetCollaborationTargetingMode.ExplicitInvites => "Explicit invites",
            _ => targetingMode.ToString()
        };

    /// <summary>
    /// ExplicitInvites is listed only when the saved project or the editor already uses it. This
    /// keeps the current value selectable without offering it as a fresh choice.
    /// </summary>
    private IReadOnlyList<CommunityTargetCollaborationTargetingMode> GetEditableProjectTargetingModes()
    {
        var modes = new List<CommunityTargetCollaborationTargetingMode>
        {
            CommunityTargetCollaborationTargetingMode.Anyone,
            CommunityTargetCollaborationTargetingMode.AcceptedGroups,
            CommunityTargetCollaborationTargetingMode.TrustedUsers
        };

        if (_detail?.CollaborationProject?.TargetingMode == CommunityTargetCollaborationTargetingMode.ExplicitInvites ||
            _collaborationProjectEditor.TargetingMode == CommunityTargetCollaborationTargetingMode.ExplicitInvites)
        {
            modes.Add(CommunityTargetCollaborationTargetingMode.ExplicitInvites);
        }

        return modes;
    }

    /// <summary>
    /// Exceptions from the service call propagate to the caller. The owned circles are sorted by
    /// name.
    /// </summary>
    private async Task TryLoadCollaborationHubAsync()
    {
        _collaborationHub = await CommunityTargetService.GetMyCollaborationHubAsync();
        _ownedCollaborationCircles = _collaborationHub.OwnedCircles
            .OrderBy(c => c.Name)
            .ToList();
    }

    /// <summary>
    /// Both flags stop repeated or overlapping loads. The loaded flag is set only after success, so
    /// a failed load is tried again on the next call, and its message is stored in _error.
    /// </summary>
    private async Task EnsureOwnedCollaborationCirclesLoadedAsync()
    {
        if (_hasLoadedOwnedCollaborationCircles || _isOwnedCollaborationCirclesLoading)
        {
            return;
        }

        try
        {
            _isOwnedCollaborationCirclesLoading = true;
            await TryLoadCollaborationHubAsync();
            _hasLoadedOwnedCollaborationCircles = true;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isOwnedCollaborationCirclesLoading = false;
        }
    }

    /// <summary>
    /// The chat loads only on expand when it has not been loaded and no load is in progress.
    /// Collapsing keeps whatever was already loaded.
    /// </summary>
    private async Task ToggleProjectChatExpandedAsync()
    {
        _projectChatExpanded = !_projectChatExpanded;

        if (_projectChatExpanded && _projectChat == null && !_isProjectChatLoading)
        {
            await TryLoadProjectChatAsync();
        }
    }
}
