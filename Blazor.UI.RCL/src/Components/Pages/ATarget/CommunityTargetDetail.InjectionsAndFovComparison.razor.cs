/*
 * Drives a side-by-side field-of-view comparison of two collaboration contributors on a sky atlas,
 * and supplies small formatting helpers for the contributor rig table, the project chat and the
 * upvote and follow buttons. When the comparison is expanded,
 * ApplyCollaborationFovComparisonAtlasAsync snapshots the overlay settings of the shared
 * SessionData.Equipments list. It then adds two synthetic equipment entries, under
 * _collaborationFovLeftEquipmentId and _collaborationFovRightEquipmentId, that mirror each
 * contributor's rig, centres a pseudo scheduled target between both framings, and asks the atlas
 * component to redraw. Collapsing the comparison, or failing to build the preview target, calls
 * RestoreCollaborationFovOverlayState, which removes the synthetic entries and writes the
 * snapshotted overlay state back. The two contributor-picker handlers re-run the same flow.
 */
namespace Blazor.UI.RCL.Components.Pages.ATarget;

using Blazor.Model.SessionData;
using Blazor.Services.Api.AstroBin;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Blazor fills every [Inject] property after construction. The null! initialisers only quiet
    /// nullable analysis, so none of these services can be used from a constructor.
    /// </summary>
    [Inject]
    private IClipboardService ClipboardService { get; set; } = null!;
    [Inject]
    private INotificationEventService NotificationService { get; set; } = null!;
    [Inject]
    private IAstroManagerLinkService AstroManagerLinkService { get; set; } = null!;
    [Inject]
    private IUrlLauncherService UrlLauncherService { get; set; } = null!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;
    [Inject]
    private IImagingPossibilitiesExecutionService ImagingPossibilitiesExecutionService { get; set; } = null!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject]
    private SessionData SessionData { get; set; } = null!;
    [Inject]
    private IEquipmentApiService EquipmentService { get; set; } = null!;
    [Inject]
    private IObservatoryApiService ObservatoryService { get; set; } = null!;
    [Inject]
    private IClientLicenseApiService ClientLicenseService { get; set; } = null!;
    [Inject]
    private IClientConfigurationApiService ClientConfigurationService { get; set; } = null!;
    [Inject]
    private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
    [Inject]
    private ICapturedImageApiService CapturedImageService { get; set; } = null!;
    [Inject]
    private IAstroBinApiService AstroBinApiService { get; set; } = null!;
    [Inject]
    private ICloudStorageApiService CloudStorageService { get; set; } = null!;
    [Inject]
    private ICommunityTargetApiService CommunityTargetService { get; set; } = null!;
    [Inject]
    private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Rebuilds the comparison atlas from the two selected contributors, or tears the comparison
    /// down when it is collapsed. The loading flag is raised before any awaited atlas call and
    /// lowered in the finally block, so the spinner clears even if an atlas call throws.
    /// </summary>
    private async Task ApplyCollaborationFovComparisonAtlasAsync()
    {
        // Skips all work after disposal, so no render is requested on a component that is going
        // away.
        if (_isDisposed)
        {
            return;
        }

        // A collapsed panel must not keep synthetic entries in the shared equipment list, so they
        // are removed and the earlier overlay state is restored.
        if (!_fovComparisonExpanded)
        {
            RestoreCollaborationFovOverlayState();
            _isCollaborationFovAtlasLoading = false;
            return;
        }

        var leftContributor = SelectedFovComparisonLeftContributor;
        var rightContributor = SelectedFovComparisonRightContributor;
        // If the atlas is not ready yet, or either side lacks a rig, the method returns with the
        // loading flag still set to true, and the panel keeps showing its loading state.
        if (_detail == null || _collaborationFovSkyAtlas == null || !_isCollaborationFovSkyAtlasInteractiveReady
            || leftContributor?.DisplayRig == null || rightContributor?.DisplayRig == null)
        {
            _isCollaborationFovAtlasLoading = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        _isCollaborationFovAtlasLoading = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // The list must exist before the snapshot is taken. The snapshot runs before the
            // synthetic entries are added, so on a first run it only records the user's own
            // equipment.
            SessionData.Equipments ??= [];
            CaptureCollaborationFovOverlaySnapshotsIfNeeded();
            // The two colours are the same ones used by BuildFovComparisonOverlays, so the atlas
            // frames match the mini overlays for each side.
            EnsureCollaborationFovEquipment(leftContributor, _collaborationFovLeftEquipmentId, "#06b6d4");
            EnsureCollaborationFovEquipment(rightContributor, _collaborationFovRightEquipmentId, "#f59e0b");

            // The contributor with the larger covered area supplies the preview target's id, name,
            // rotation and mosaic layout.
            var primaryContributor = SelectPrimaryFovComparisonContributor(leftContributor, rightContributor);
            var previewEquipmentId = ReferenceEquals(primaryContributor, leftContributor)
                ? _collaborationFovLeftEquipmentId
                : _collaborationFovRightEquipmentId;
            var pseudoTarget = BuildCollaborationFovPreviewTarget(primaryContributor, previewEquipmentId);
            // A null target means _detail or the rig vanished after the readiness check. The
            // comparison is then undone rather than left half-applied.
            if (pseudoTarget == null)
            {
                RestoreCollaborationFovOverlayState();
                return;
            }

            // The view is centred between the two framing centres rather than on either rig, so
            // both frames stay on screen.
            var center = GetCoordinateMidpoint(GetContributorFramingCenter(leftContributor), GetContributorFramingCenter(rightContributor));
            pseudoTarget.RightAscension = center.RightAscensionHours;
            pseudoTarget.Declination = center.DeclinationDegrees;

            // The two boolean arguments are passed as false and true exactly as the atlas
            // component's ApplyScheduledTargetSettings expects.
            await _collaborationFovSkyAtlas.ApplyScheduledTargetSettings(pseudoTarget, false, true);

            // The entries are written again after the target settings are applied, so the values
            // the overlay redraw below reads are this method's, whatever that call changed.
            EnsureCollaborationFovEquipment(leftContributor, _collaborationFovLeftEquipmentId, "#06b6d4");
            EnsureCollaborationFovEquipment(rightContributor, _collaborationFovRightEquipmentId, "#f59e0b");

            await _collaborationFovSkyAtlas.EnsureJsAladinActiveAsync();
            await _collaborationFovSkyAtlas.UpdateEquipmentOverlaysOnMap();
        }
        finally
        {
            // Runs on every exit path, including the early return for a null preview target, so
            // the spinner never sticks after a real attempt.
            _isCollaborationFovAtlasLoading = false;
            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Records overlay settings once per comparison session. The flag stops later re-applies from
    /// overwriting the original state with values the comparison itself set.
    /// </summary>
    private void CaptureCollaborationFovOverlaySnapshotsIfNeeded()
    {
        if (_hasCapturedCollaborationFovSnapshots || SessionData.Equipments == null)
        {
            return;
        }

        // Keyed by equipment id, so a duplicate id in the list keeps only the last entry's
        // snapshot.
        _collaborationFovEquipmentSnapshots.Clear();
        foreach (var equipment in SessionData.Equipments)
        {
            _collaborationFovEquipmentSnapshots[equipment.Id] = CreateEquipmentOverlaySnapshot(equipment);
        }

        _hasCapturedCollaborationFovSnapshots = true;
    }

    /// <summary>
    /// Undoes the comparison. The synthetic entries are removed first, whether or not a snapshot
    /// exists, and the surviving equipment then gets its snapshotted overlay state back.
    /// </summary>
    private void RestoreCollaborationFovOverlayState()
    {
        if (SessionData.Equipments == null)
        {
            return;
        }

        SessionData.Equipments.RemoveAll(e => e.Id == _collaborationFovLeftEquipmentId || e.Id == _collaborationFovRightEquipmentId);
        // Without a snapshot, only the removal is needed, because nothing else was changed.
        if (!_hasCapturedCollaborationFovSnapshots)
        {
            return;
        }

        // Equipment added after the snapshot has no entry and keeps its current state.
        foreach (var equipment in SessionData.Equipments)
        {
            if (_collaborationFovEquipmentSnapshots.TryGetValue(equipment.Id, out var snapshot))
            {
                ApplyEquipmentOverlaySnapshot(equipment, snapshot);
            }
        }

        // Clearing the flag lets the next expand take a fresh snapshot.
        _collaborationFovEquipmentSnapshots.Clear();
        _hasCapturedCollaborationFovSnapshots = false;
    }

    /// <summary>
    /// Creates or refreshes one synthetic equipment entry that mirrors a contributor's rig. Every
    /// overlay, position, mosaic and optics field is overwritten on each call, so repeated calls
    /// stay idempotent.
    /// </summary>
    private void EnsureCollaborationFovEquipment(CommunityTargetCollaborationContributionDto contributor, Guid equipmentId, string overlayColor)
    {
        if (_detail == null || contributor.DisplayRig == null)
        {
            return;
        }

        SessionData.Equipments ??= [];
        var rig = contributor.DisplayRig;
        // Lookup is by the fixed comparison id, so at most one entry per side is ever added.
        var equipment = SessionData.Equipments.FirstOrDefault(e => e.Id == equipmentId);
        if (equipment == null)
        {
            equipment = new EquipmentDto
            {
                Id = equipmentId,
                UserId = contributor.UserId,
                Camera = new CameraDto(),
                Telescope = new TelescopeDto(),
            };
            SessionData.Equipments.Add(equipment);
        }

        equipment.NameOfEquipment = GetContributorDisplayName(contributor);
        equipment.ShowAsOverlay = true;
        equipment.IsOverlayVisible = true;
        equipment.OverlayColor = overlayColor;
        equipment.OverlayRotationDegrees = rig.RotationDegrees ?? 0;

        var center = GetContributorFramingCenter(contributor);
        equipment.IsPositionLocked = true;
        // Framing RA is in hours, while LockedRA takes degrees. For example, 5.5 h × 15 = 82.5°.
        // Locking pins the frame at the contributor's centre.
        equipment.LockedRA = center.Ra * 15d;
        equipment.LockedDec = center.Dec;
        equipment.EnableMosaic = rig.IsMosaic;
        // Panel counts are floored at 1, so a rig reporting 0 panels still draws a single frame.
        equipment.MosaicPanelsX = Math.Max(1, rig.MosaicPanelsX);
        equipment.MosaicPanelsY = Math.Max(1, rig.MosaicPanelsY);
        equipment.MosaicOverlapPercent = rig.MosaicOverlapPercent;
        equipment.MosaicUseRotator = rig.MosaicUseRotator;

        equipment.Camera ??= new CameraDto();
        equipment.Telescope ??= new TelescopeDto();
        // Missing rig values fall back to placeholder names and zero sizes. SkyPA is fixed at 0
        // and BarlowReducer at 1, so no earlier value carries over; rotation comes from
        // OverlayRotationDegrees.
        equipment.Camera.Name = rig.CameraName ?? "Camera";
        equipment.Camera.PixelSize = rig.PixelSizeMicrons ?? 0;
        equipment.Camera.PixelX = rig.CameraPixelWidth ?? 0;
        equipment.Camera.PixelY = rig.CameraPixelHeight ?? 0;
        equipment.Camera.SkyPA = 0;
        equipment.Telescope.NameTelescope = rig.TelescopeName ?? "Telescope";
        equipment.Telescope.Aperture = rig.ApertureMm ?? 0;
        equipment.Telescope.FocalLength = ResolveContributorRigFocalLengthMm(rig);
        equipment.Telescope.BarlowReducer = 1;
    }

    /// <summary>
    /// Builds an unsaved scheduled target that drives the atlas framing. It returns null when the
    /// detail or rig is missing, and the caller treats that as a signal to restore state.
    /// </summary>
    private ScheduledTargetDto? BuildCollaborationFovPreviewTarget(CommunityTargetCollaborationContributionDto contributor, Guid equipmentId)
    {
        if (_detail == null || contributor.DisplayRig == null)
        {
            return null;
        }

        var rig = contributor.DisplayRig;
        var (centerRa, centerDec) = GetContributorFramingCenter(contributor);
        // The id falls back from rig to contribution to the synthetic equipment id, so it is never
        // null. A missing selected observatory yields Guid.Empty.
        return new ScheduledTargetDto
        {
            Id = rig.ScheduledTargetId ?? contributor.ScheduledTargetId ?? equipmentId,
            Name = rig.ScheduledTargetName ?? contributor.ScheduledTargetName ?? _detail.Target.Name,
            ObservatoryId = SessionData.SelectedObservatory?.Id ?? Guid.Empty,
            EquipmentId = equipmentId,
            RightAscension = centerRa,
            Declination = centerDec,
            PA = rig.RotationDegrees,
            IsMosaic = rig.IsMosaic,
            MosaicPanelsX = Math.Max(1, rig.MosaicPanelsX),
            MosaicPanelsY = Math.Max(1, rig.MosaicPanelsY),
            MosaicOverlapPercent = rig.MosaicOverlapPercent,
            MosaicUseRotator = rig.MosaicUseRotator,
        };
    }

    /// <summary>
    /// Uses the rig's own centre only when both RA and Dec are present. Otherwise it uses the
    /// community target's coordinates, or (0, 0) when no detail is loaded.
    /// </summary>
    private (double Ra, double Dec) GetContributorFramingCenter(CommunityTargetCollaborationContributionDto contributor)
    {
        if (contributor.DisplayRig?.RightAscension.HasValue == true && contributor.DisplayRig.Declination.HasValue)
        {
            return (contributor.DisplayRig.RightAscension!.Value, contributor.DisplayRig.Declination!.Value);
        }

        return _detail == null
            ? (0, 0)
            : (_detail.Target.RightAscension, _detail.Target.Declination);
    }

    /// <summary>
    /// Area is the covered width × height in arcmin², and a side without a rig counts as 0. Ties go
    /// to the left contributor; for example, two 60×40 fields both give 2400, so the left one is
    /// chosen.
    /// </summary>
    private static CommunityTargetCollaborationContributionDto SelectPrimaryFovComparisonContributor(
        CommunityTargetCollaborationContributionDto leftContributor,
        CommunityTargetCollaborationContributionDto rightContributor)
    {
        var leftArea = leftContributor.DisplayRig == null
            ? 0
            : GetContributorCoverageWidthArcmin(leftContributor.DisplayRig) * GetContributorCoverageHeightArcmin(leftContributor.DisplayRig);
        var rightArea = rightContributor.DisplayRig == null
            ? 0
            : GetContributorCoverageWidthArcmin(rightContributor.DisplayRig) * GetContributorCoverageHeightArcmin(rightContributor.DisplayRig);
        return rightArea > leftArea ? rightContributor : leftContributor;
    }

    /// <summary>
    /// Prefers a positive stated focal length, then derives one from pixel size and pixel scale,
    /// and otherwise returns 0.
    /// </summary>
    private static double ResolveContributorRigFocalLengthMm(CommunityTargetCollaborationContributorRigDto rig)
    {
        if (rig.FocalLengthMm.HasValue && rig.FocalLengthMm.Value > 0)
        {
            return rig.FocalLengthMm.Value;
        }

        if (rig.PixelSizeMicrons.HasValue && rig.PixelSizeMicrons.Value > 0 && rig.PixelScaleArcsecPerPixel.HasValue && rig.PixelScaleArcsecPerPixel.Value > 0)
        {
            // Focal length (mm) = 206.265 × pixel size (µm) ÷ scale (arcsec/px). For example,
            // 206.265 × 3.76 / 1.0 ≈ 775.6 mm.
            return 206.265 * rig.PixelSizeMicrons.Value / rig.PixelScaleArcsecPerPixel.Value;
        }

        return 0;
    }

    /// <summary>
    /// Picker change handlers. The new id is stored and the selection normalised, and the atlas is
    /// only rebuilt while the comparison panel is open.
    /// </summary>
    private async Task OnFovComparisonLeftContributorChanged(ChangeEventArgs args)
    {
        _fovComparisonLeftUserId = ParseNullableGuid(args.Value);
        EnsureFovComparisonSelection();
        if (_fovComparisonExpanded)
        {
            await ApplyCollaborationFovComparisonAtlasAsync();
        }
    }

    private async Task OnFovComparisonRightContributorChanged(ChangeEventArgs args)
    {
        _fovComparisonRightUserId = ParseNullableGuid(args.Value);
        EnsureFovComparisonSelection();
        if (_fovComparisonExpanded)
        {
            await ApplyCollaborationFovComparisonAtlasAsync();
        }
    }

    /// <summary>
    /// Any value that does not parse as a Guid, including null or an empty option, becomes null
    /// instead of throwing.
    /// </summary>
    private static Guid? ParseNullableGuid(object? value)
        => Guid.TryParse(value?.ToString(), out var parsed) ? parsed : null;

    private static string GetContributorSelectionLabel(CommunityTargetCollaborationContributionDto contributor)
        => GetContributorDisplayName(contributor) + (string.IsNullOrWhiteSpace(contributor.UserName) ? string.Empty : $" (@{contributor.UserName})");

    private static string GetContributorDisplayName(CommunityTargetCollaborationContributionDto contributor)
        => contributor.DisplayName ?? contributor.UserName ?? "Unknown contributor";

    /// <summary>
    /// Falls back to the rig's scheduled target name, then to a fixed text, when there is no user
    /// name.
    /// </summary>
    private static string GetContributorHandle(CommunityTargetCollaborationContributionDto contributor)
    {
        if (!string.IsNullOrWhiteSpace(contributor.UserName))
        {
            return $"@{contributor.UserName}";
        }

        return contributor.DisplayRig?.ScheduledTargetName ?? "No scheduled target";
    }

    private static string FormatContributorRigCamera(CommunityTargetCollaborationContributorRigDto rig)
        => !string.IsNullOrWhiteSpace(rig.CameraName) ? rig.CameraName : "-";

    /// <summary>
    /// Uses the telescope name alone when the optics text is only "-", and the optics text alone
    /// when there is no name.
    /// </summary>
    private static string FormatContributorRigTelescope(CommunityTargetCollaborationContributorRigDto rig)
    {
        var telescopeName = string.IsNullOrWhiteSpace(rig.TelescopeName) ? null : rig.TelescopeName;
        var optics = FormatOpticsCompact(rig.ApertureMm, rig.ApertureMm, rig.FocalLengthMm, rig.FocalLengthMm);
        if (string.IsNullOrWhiteSpace(telescopeName))
        {
            return optics;
        }

        return optics == "-" ? telescopeName : $"{telescopeName} {optics}";
    }

    /// <summary>
    /// Null, zero and negative values all show "-". The "0.##" format trims trailing zeros, so 4.50
    /// shows as "4.5".
    /// </summary>
    private static string FormatContributorRigMetric(double? value, string unit)
        => value.HasValue && value.Value > 0 ? $"{value.Value:0.##} {unit}" : "-";

    /// <summary>
    /// Shows a resolution only when both dimensions are known.
    /// </summary>
    private static string FormatContributorRigResolution(CommunityTargetCollaborationContributorRigDto rig)
        => rig.CameraPixelWidth.HasValue && rig.CameraPixelHeight.HasValue
            ? $"{rig.CameraPixelWidth.Value}x{rig.CameraPixelHeight.Value} px"
            : "-";

    /// <summary>
    /// Converts the covered arcmin size to degrees. For example, 120 × 80 arcmin shows as "2.00° x
    /// 1.33°". A zero side shows "-".
    /// </summary>
    private static string FormatContributorRigFov(CommunityTargetCollaborationContributorRigDto rig)
    {
        var width = CalculateCoveredFrameSizeArcmin(rig.FovWidthArcmin ?? 0, rig.IsMosaic ? rig.MosaicPanelsX : 1, rig.MosaicOverlapPercent);
        var height = CalculateCoveredFrameSizeArcmin(rig.FovHeightArcmin ?? 0, rig.IsMosaic ? rig.MosaicPanelsY : 1, rig.MosaicOverlapPercent);
        return width > 0 && height > 0
            ? $"{(width / 60):0.00}° x {(height / 60):0.00}°"
            : "-";
    }

    /// <summary>
    /// For example, a 2×3 mosaic at 15 overlap shows "2 x 3 @ 15% overlap". Panel counts are
    /// floored at 1, as in the equipment mirror.
    /// </summary>
    private static string FormatContributorRigMosaic(CommunityTargetCollaborationContributorRigDto rig)
        => !rig.IsMosaic
            ? "Single frame"
            : $"{Math.Max(1, rig.MosaicPanelsX)} x {Math.Max(1, rig.MosaicPanelsY)} @ {rig.MosaicOverlapPercent:0.#}% overlap";

    /// <summary>
    /// Non-mosaic rigs are passed a panel count of 1, so the covered size is the single-frame
    /// field. A missing field counts as 0.
    /// </summary>
    private static double GetContributorCoverageWidthArcmin(CommunityTargetCollaborationContributorRigDto rig)
        => CalculateCoveredFrameSizeArcmin(rig.FovWidthArcmin ?? 0, rig.IsMosaic ? rig.MosaicPanelsX : 1, rig.MosaicOverlapPercent);

    private static double GetContributorCoverageHeightArcmin(CommunityTargetCollaborationContributorRigDto rig)
        => CalculateCoveredFrameSizeArcmin(rig.FovHeightArcmin ?? 0, rig.IsMosaic ? rig.MosaicPanelsY : 1, rig.MosaicOverlapPercent);

    /// <summary>
    /// Picks the largest of both rigs' covered spans and the target's catalogue size, in degrees,
    /// then pads it to give context around the frames.
    /// </summary>
    private double GetFovComparisonViewportDegrees(CommunityTargetCollaborationContributorRigDto leftRig, CommunityTargetCollaborationContributorRigDto rightRig)
    {
        var overlaySpanDegrees = new[]
        {
            GetContributorCoverageWidthArcmin(leftRig) / 60d,
            GetContributorCoverageHeightArcmin(leftRig) / 60d,
            GetContributorCoverageWidthArcmin(rightRig) / 60d,
            GetContributorCoverageHeightArcmin(rightRig) / 60d,
        }.Max();

        var targetSpanDegrees = Math.Max(_detail?.Target.SizeMinArcmin ?? 0, _detail?.Target.SizeMaxArcmin ?? 0) / 60d;
        var spanDegrees = Math.Max(overlaySpanDegrees, targetSpanDegrees);
        // A zero span falls back to 1.5°. The span is scaled by 1.8 and clamped to 0.75–16°. For
        // example, 1.5° gives 2.7°, and a 10° target would give 18°, which clamps to 16°.
        return Math.Clamp((spanDegrees > 0 ? spanDegrees : 1.5d) * 1.8d, 0.75, 16);
    }

    /// <summary>
    /// Builds 0 to 2 mini-atlas frames. Rigs without a positive width and height are skipped. The
    /// centres may stay null when the rig has no coordinates.
    /// </summary>
    private static List<MiniSkyAtlasFovOverlay> BuildFovComparisonOverlays(CommunityTargetCollaborationContributionDto leftContributor, CommunityTargetCollaborationContributionDto rightContributor)
    {
        var overlays = new List<MiniSkyAtlasFovOverlay>();
        if (leftContributor.DisplayRig?.FovWidthArcmin > 0 && leftContributor.DisplayRig.FovHeightArcmin > 0)
        {
            overlays.Add(new MiniSkyAtlasFovOverlay
            {
                Name = GetContributorDisplayName(leftContributor),
                Color = "#06b6d4",
                CenterRaHours = leftContributor.DisplayRig.RightAscension,
                CenterDecDegrees = leftContributor.DisplayRig.Declination,
                WidthDegrees = GetContributorCoverageWidthArcmin(leftContributor.DisplayRig) / 60d,
                HeightDegrees = GetContributorCoverageHeightArcmin(leftContributor.DisplayRig) / 60d,
                RotationDegrees = leftContributor.DisplayRig.RotationDegrees ?? 0,
            });
        }

        if (rightContributor.DisplayRig?.FovWidthArcmin > 0 && rightContributor.DisplayRig.FovHeightArcmin > 0)
        {
            overlays.Add(new MiniSkyAtlasFovOverlay
            {
                Name = GetContributorDisplayName(rightContributor),
                Color = "#f59e0b",
                CenterRaHours = rightContributor.DisplayRig.RightAscension,
                CenterDecDegrees = rightContributor.DisplayRig.Declination,
                WidthDegrees = GetContributorCoverageWidthArcmin(rightContributor.DisplayRig) / 60d,
                HeightDegrees = GetContributorCoverageHeightArcmin(rightContributor.DisplayRig) / 60d,
                RotationDegrees = rightContributor.DisplayRig.RotationDegrees ?? 0,
            });
        }

        return overlays;
    }

    /// <summary>
    /// Prefers "Collab: &lt;target name&gt;" for a non-empty name, then the project title, then
    /// plain "Collab".
    /// </summary>
    private string GetCollaborationCardTitle()
        => _detail?.Target.Name is { Length: > 0 } targetName
            ? $"Collab: {targetName}"
            : _detail?.CollaborationProject?.Title ?? "Collab";

    /// <summary>
    /// Picks different bubble styling for messages sent by the current user and for messages
    /// received from others.
    /// </summary>
    private static string GetProjectChatMessageBubbleClass(CommunityGroupChatMessageDto message)
        => message.IsSentByCurrentUser
            ? "max-w-[85%] rounded-[26px] bg-[linear-gradient(135deg,#0ea5e9,#0284c7)] px-4 py-3 text-sm text-white shadow-[0_18px_36px_-24px_rgba(2,132,199,0.75)]"
            : "max-w-[85%] rounded-[26px] border border-white/70 bg-[linear-gradient(180deg,rgba(255,255,255,0.96),rgba(241,245,249,0.92))] px-4 py-3 text-sm text-slate-800 shadow-[0_18px_34px_-26px_rgba(15,23,42,0.22)] dark:border-slate-700 dark:bg-[linear-gradient(180deg,rgba(30,41,59,0.95),rgba(15,23,42,0.92))] dark:text-slate-100";

    /// <summary>
    /// Without a loaded target, only the base class is returned. The active and disabled modifiers
    /// are added independently, so an owned and upvoted target carries both.
    /// </summary>
    private string GetDetailUpvoteButtonClass()
    {
        if (_detail?.Target is null)
        {
            return "community-result-card__upvote";
        }

        var buttonClass = "community-result-card__upvote w-9 !px-0 justify-center";
        if (_detail.Target.IsUpvotedByCurrentUser)
        {
            buttonClass += " community-result-card__upvote--active";
        }

        if (_detail.Target.IsOwnedByCurrentUser)
        {
            buttonClass += " community-result-card__upvote--disabled";
        }

        return buttonClass;
    }

    /// <summary>
    /// Owners are told they cannot upvote. Every other case, including no loaded detail, gets the
    /// generic title.
    /// </summary>
    private string GetDetailUpvoteButtonTitle()
    {
        if (_detail?.Target.IsOwnedByCurrentUser == true)
        {
            return "You cannot upvote your own target";
        }

        return "Upvote this community target";
    }

    /// <summary>
    /// Reuses the upvote button classes, adding the active modifier only while the target is
    /// followed.
    /// </summary>
    private string GetDetailFollowButtonClass()
    {
        var buttonClass = "community-result-card__upvote";
        if (_detail?.Target.IsFollowedByCurrentUser == true)
        {
            buttonClass += " community-result-card__upvote--active";
        }

        return buttonClass;
    }

    /// <summary>
    /// The title names the action a click would take, so it reads "Unfollow" while the target is
    /// followed.
    /// </summary>
    private string GetDetailFollowButtonTitle()
        => _detail?.Target.IsFollowedByCurrentUser == true
            ? "Unfollow this community target"
            : "Follow this community target";
}
