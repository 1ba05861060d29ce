/*
 * Drives two sky-atlas framing previews on a community target page: the owner's framing shown
 * against a chosen comparison equipment, and an applicant's proposed framing shown against the
 * owner's. Both previews work by temporarily changing the shared SessionData.Equipments list. Each
 * Capture method records every entry's overlay state before changes. The Ensure methods then
 * inject or overwrite entries with fixed colors, locked positions and mosaic settings. Each
 * Restore method removes the entries it injected and writes the recorded states back, so Capture
 * must run before injection and Restore after the preview is done. Equipment is fetched from the
 * API at most once, and change handlers set pending-refresh flags and request a render instead of
 * redrawing directly.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Builds a name-keyed map of moon avoidance profiles. It combines the planning-context
    /// equipment, the session's filter moon profiles and the target's relevant filters through the
    /// helper, passing no V2 assignments.
    /// </summary>
    private Dictionary<string, Shared.Model.DTO.Settings.MoonAvoidanceProfileDto> GetPlanningMoonProfilesIncludingUnmapped()
    {
        if (_detail == null)
        {
            // With no loaded detail, callers still get an empty case-insensitive map rather than
            // null, so lookups need no null check.
            return new Dictionary<string, Shared.Model.DTO.Settings.MoonAvoidanceProfileDto>(StringComparer.OrdinalIgnoreCase);
        }

        return Blazor.UI.RCL.Helpers.EquipmentFilterContextHelper.GetMappedProfilesByNameIncludingUnmapped(
            GetPlanningContextEquipment(),
            assignmentsV2: null,
            SessionData.FilterMoonAvoidanceProfiles,
            _detail.Target.RelevantFilters);
    }

    private async Task EnsureFramingContextAsync()
    {
        // Guards against overlapping loads. A second call made while one is running returns at
        // once without waiting, so ApplyFramingAtlasAsync may go on before the equipment list is
        // filled.
        if (_isDisposed || _isFramingContextLoading)
        {
            return;
        }

        try
        {
            _isFramingContextLoading = true;
            // Drops cached compare coordinates so stale positions are not shown.
            // ApplyFramingAtlasAsync recomputes them as its last step.
            _framingCompareOverlayCoordinates = null;

            if (!_hasLoadedFramingEquipmentFromApi)
            {
                // The fetch replaces the whole session list. The flag keeps later calls from
                // refetching, which would discard injected entries and snapshot-restored state.
                SessionData.Equipments = (await EquipmentService.GetAllEquipmentAsync()).ToList();
                _hasLoadedFramingEquipmentFromApi = true;
            }

            // The awaited fetch may outlast the component, so disposal is checked again before any
            // more state is touched.
            if (_isDisposed)
            {
                return;
            }

            // Compare choices exclude the owner framing entry and are sorted by name. A null
            // session list yields an empty list.
            _framingCompareEquipment = (SessionData.Equipments ?? [])
                .Where(e => e.Id != GetOwnerFramingEquipmentId())
                .OrderBy(e => e.NameOfEquipment)
                .ToList();

            // A suggestion is made only while nothing is selected. Clearing the selection sets the
            // id back to null, so a later load can suggest again.
            if (_framingCompareEquipmentId == null)
            {
                var suggestedEquipment = GetSuggestedFramingCompareEquipment();
                if (suggestedEquipment != null)
                {
                    _framingCompareEquipmentId = suggestedEquipment.Id;
                    _shouldAutoConfigureFramingCompareSelection = true;
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are surfaced through _error rather than thrown. The finally block still
            // resets the loading flag so later calls are not blocked.
            _error = $"Unable to load framing equipment: {ex.Message}";
        }
        finally
        {
            _isFramingContextLoading = false;

            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    private async Task OnFramingCompareEquipmentChanged(ChangeEventArgs args)
    {
        // A missing or unparseable select value becomes null, meaning no comparison equipment.
        _framingCompareEquipmentId = Guid.TryParse(args.Value?.ToString(), out var equipmentId) ? equipmentId : null;
        _shouldAutoConfigureFramingCompareSelection = _framingCompareEquipmentId != null;

        if (_framingCompareEquipmentId != null)
        {
            var compareEquipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == _framingCompareEquipmentId.Value);
            if (compareEquipment != null && _detail != null)
            {
                compareEquipment.IsPositionLocked = true;
                // Target RA is held in hours and the lock expects degrees, so it is scaled by 15:
                // for example 5.5 h gives 82.5°. This changes the shared session object in place.
                compareEquipment.LockedRA = _detail.Target.RightAscension * 15.0;
                compareEquipment.LockedDec = _detail.Target.Declination;
            }
        }
        else
        {
            _framingCompareOverlayCoordinates = null;
        }

        // The atlas is not redrawn here; the pending flag and the render request let the refresh
        // happen later.
        _pendingFramingAtlasRefresh = true;
        await InvokeAsync(StateHasChanged);
    }

    private async Task ApplyFramingAtlasAsync()
    {
        if (_isDisposed || _framingSkyAtlas == null || _detail == null)
        {
            return;
        }

        await EnsureFramingContextAsync();
        // The load above may have failed and left the list null, and the later steps need a list.
        SessionData.Equipments ??= [];
        // State is captured before the owner entry is ensured and the compare overlay applied, so
        // RestoreFramingOverlayState can undo both.
        CaptureFramingOverlaySnapshotsIfNeeded();

        var previewTarget = BuildOwnerFramingPreviewTarget();
        if (previewTarget == null)
        {
            // Without a buildable owner target the atlas is left untouched.
            return;
        }

        EnsureOwnerFramingEquipment();
        // The view is re-centered on the target and not preserved. The overlay steps that follow
        // run in sequence after the target settings are applied, and the compare coordinates are
        // refreshed last.
        await _framingSkyAtlas.ApplyScheduledTargetSettings(previewTarget, preserveCurrentView: false, centerOnTarget: true);
        ApplyCompareEquipmentOverlay();
        await _framingSkyAtlas.UpdateEquipmentOverlaysOnMap();
        await EnsureFramingAstroBinOverlayReadyAsync();
        await SyncFramingAstroBinOverlayAsync();
        await RefreshFramingCompareOverlayCoordinatesAsync();

        if (!_isDisposed)
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    private void CaptureFramingOverlaySnapshotsIfNeeded()
    {
        // Capture happens once until Restore clears the flag. Repeated applies therefore keep the
        // pre-preview values instead of recording already-modified ones.
        if (_hasCapturedFramingSnapshots || SessionData.Equipments == null)
        {
            return;
        }

        _framingEquipmentSnapshots.Clear();
        foreach (var equipment in SessionData.Equipments)
        {
            _framingEquipmentSnapshots[equipment.Id] = CreateEquipmentOverlaySnapshot(equipment);
        }

        _hasCapturedFramingSnapshots = true;
    }

    private void RestoreFramingOverlayState()
    {
        if (SessionData.Equipments == null)
        {
            return;
        }

        // An owner entry this component injected is removed by its recorded id. Otherwise any
        // entry carrying the synthetic owner id is removed.
        if (_framingInjectedOwnerEquipmentId != null)
        {
            SessionData.Equipments.RemoveAll(e => e.Id == _framingInjectedOwnerEquipmentId.Value);
            _framingInjectedOwnerEquipmentId = null;
        }
        else
        {
            SessionData.Equipments.RemoveAll(e => e.Id == _syntheticOwnerEquipmentId);
        }

        // Without a snapshot only the removal above is done.
        if (!_hasCapturedFramingSnapshots)
        {
            return;
        }

        foreach (var equipment in SessionData.Equipments)
        {
            // Entries added after the capture have no snapshot and are left as they are.
            if (_framingEquipmentSnapshots.TryGetValue(equipment.Id, out var snapshot))
            {
                ApplyEquipmentOverlaySnapshot(equipment, snapshot);
            }
        }

        // Clearing the snapshots and the flag lets the next apply capture fresh state.
        _framingEquipmentSnapshots.Clear();
        _hasCapturedFramingSnapshots = false;
    }

    private void MarkApplicationFramingPreviewDirty(bool preserveCurrentView = false)
    {
        if (_selectedApplicationPreviewEquipment == null)
        {
            // With no applicant equipment selected there is nothing to preview, so any pending
            // refresh is cancelled.
            _pendingApplicationFramingAtlasRefresh = false;
            _applicationFramingAtlasPreserveViewOnRefresh = false;
            return;
        }

        _pendingApplicationFramingAtlasRefresh = true;
        _applicationFramingAtlasPreserveViewOnRefresh = preserveCurrentView;
        // The render request is not awaited, so this method can stay synchronous for event
        // callbacks.
        _ = InvokeAsync(StateHasChanged);
    }

    private void MarkApplicationFramingPreviewDirtyKeepView()
        => MarkApplicationFramingPreviewDirty(preserveCurrentView: true);

    private async Task ApplyApplicationFramingAtlasAsync(bool preserveCurrentView)
    {
        if (_isDisposed || _applicationFramingSkyAtlas == null || _detail == null)
        {
            return;
        }

        var previewTarget = BuildApplicationFramingPreviewTarget();

        if (previewTarget == null)
        {
            // No applicant selection means no preview, so injected entries are removed and
            // snapshot values put back.
            RestoreApplicationFramingOverlayState();
            return;
        }

        SessionData.Equipments ??= [];
        CaptureApplicationFramingOverlaySnapshotsIfNeeded();

        // Both overlay entries must exist in the list before the atlas applies settings and
        // redraws overlays.
        EnsureApplicationFramingApplicantEquipment();
        EnsureApplicationFramingOwnerEquipment();

        // The view is centered on the target only when the overlay does not follow panning.
        await _applicationFramingSkyAtlas.ApplyScheduledTargetSettings(previewTarget, preserveCurrentView, !_applicationFramingOverlayFollowsPan);
        // Called a second time after the atlas has applied the target settings, so the owner
        // entry's values are set again before the overlays are redrawn.
        EnsureApplicationFramingOwnerEquipment();
        await _applicationFramingSkyAtlas.UpdateEquipmentOverlaysOnMap();

        if (!_isDisposed)
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    private void CaptureApplicationFramingOverlaySnapshotsIfNeeded()
    {
        // Same once-only capture rule as the owner preview, kept in a separate snapshot set so the
        // two previews restore independently.
        if (_hasCapturedApplicationFramingSnapshots || SessionData.Equipments == null)
        {
            return;
        }

        _applicationFramingEquipmentSnapshots.Clear();
        foreach (var equipment in SessionData.Equipments)
        {
            _applicationFramingEquipmentSnapshots[equipment.Id] = CreateEquipmentOverlaySnapshot(equipment);
        }

        _hasCapturedApplicationFramingSnapshots = true;
    }

    private void RestoreApplicationFramingOverlayState()
    {
        if (SessionData.Equipments == null)
        {
            return;
        }

        // The applicant entry is removed only if this component injected it. A user's own
        // equipment stays in the list and gets its snapshot values back below.
        if (_applicationFramingInjectedApplicantEquipmentId != null)
        {
            SessionData.Equipments.RemoveAll(e => e.Id == _applicationFramingInjectedApplicantEquipmentId.Value);
            _applicationFramingInjectedApplicantEquipmentId = null;
        }

        if (_applicationFramingInjectedOwnerEquipmentId != null)
        {
            SessionData.Equipments.RemoveAll(e => e.Id == _applicationFramingInjectedOwnerEquipmentId.Value);
            _applicationFramingInjectedOwnerEquipmentId = null;
        }
        else
        {
            // With no recorded injection, any entry with the fixed owner-framing id is still
            // removed.
            SessionData.Equipments.RemoveAll(e => e.Id == _applicationFramingOwnerEquipmentId);
        }

        if (!_hasCapturedApplicationFramingSnapshots)
        {
            return;
        }

        foreach (var equipment in SessionData.Equipments)
        {
            if (_applicationFramingEquipmentSnapshots.TryGetValue(equipment.Id, out var snapshot))
            {
                ApplyEquipmentOverlaySnapshot(equipment, snapshot);
            }
        }

        _applicationFramingEquipmentSnapshots.Clear();
        _hasCapturedApplicationFramingSnapshots = false;
    }

    private ScheduledTargetDto? BuildApplicationFramingPreviewTarget()
    {
        if (_detail == null || _selectedApplicationPreviewEquipment == null)
        {
            return null;
        }

        // Editor coordinates override the target's, and RA stays in hours here. Mosaic values fall
        // back to 1×1 panels with 10% overlap when mosaic is off. Otherwise panels are at least 1
        // and overlap is clamped to 0–95, so 120 becomes 95. A missing client configuration gives
        // an empty observatory id. The editor is assumed non-null.
        return new ScheduledTargetDto
        {
            Id = _detail.Target.ScheduledTargetId ?? _detail.Target.Id,
            Name = _detail.Target.Name,
            ObservatoryId = SelectedApplicationClientConfiguration?.ObservatoryId ?? Guid.Empty,
            EquipmentId = _selectedApplicationPreviewEquipment.Id,
            RightAscension = _collaborationApplicationEditor!.RightAscension ?? _detail.Target.RightAscension,
            Declination = _collaborationApplicationEditor!.Declination ?? _detail.Target.Declination,
            PA = NormalizeDegrees(_collaborationApplicationEditor!.RotationDegrees),
            IsMosaic = _collaborationApplicationEditor!.IsMosaic,
            MosaicPanelsX = _collaborationApplicationEditor.IsMosaic ? Math.Max(1, _collaborationApplicationEditor.MosaicPanelsX) : 1,
            MosaicPanelsY = _collaborationApplicationEditor.IsMosaic ? Math.Max(1, _collaborationApplicationEditor.MosaicPanelsY) : 1,
            MosaicOverlapPercent = _collaborationApplicationEditor.IsMosaic
                ? Math.Clamp(_collaborationApplicationEditor.MosaicOverlapPercent, 0d, 95d)
                : 10d,
            MosaicUseRotator = _collaborationApplicationEditor.IsMosaic && _collaborationApplicationEditor.MosaicUseRotator
        };
    }

    private void EnsureApplicationFramingApplicantEquipment()
    {
        if (_detail == null || _selectedApplicationPreviewEquipment == null)
        {
            return;
        }

        SessionData.Equipments ??= [];

        var applicationEquipment = SessionData.Equipments.FirstOrDefault(e => e.Id == _selectedApplicationPreviewEquipment.Id);
        if (applicationEquipment == null)
        {
            // Selected equipment not in the session list is added as a copy, and its id is
            // recorded so Restore removes only what was injected.
            applicationEquipment = CreateApplicationFramingOverlayEquipment(_selectedApplicationPreviewEquipment);
            SessionData.Equipments.Add(applicationEquipment);
            _applicationFramingInjectedApplicantEquipmentId = applicationEquipment.Id;
        }

        // These settings are written on every call, including onto an existing user entry.
        // Snapshots let Restore undo them.
        applicationEquipment.ShowAsOverlay = true;
        applicationEquipment.IsOverlayVisible = true;
        applicationEquipment.OverlayColor = "#f59e0b";
        applicationEquipment.OverlayRotationDegrees = NormalizeDegrees(_collaborationApplicationEditor!.RotationDegrees);
        applicationEquipment.IsPositionLocked = true;
        // RA is converted from hours to degrees: an editor RA of null with a target RA of 10 h
        // locks at 150°.
        applicationEquipment.LockedRA = (_collaborationApplicationEditor!.RightAscension ?? _detail.Target.RightAscension) * 15.0;
        applicationEquipment.LockedDec = _collaborationApplicationEditor!.Declination ?? _detail.Target.Declination;
        applicationEquipment.EnableMosaic = _collaborationApplicationEditor!.IsMosaic;
        // Same mosaic fallback and clamping as BuildApplicationFramingPreviewTarget, so the
        // overlay and the preview target agree.
        applicationEquipment.MosaicPanelsX = _collaborationApplicationEditor.IsMosaic ? Math.Max(1, _collaborationApplicationEditor.MosaicPanelsX) : 1;
        applicationEquipment.MosaicPanelsY = _collaborationApplicationEditor.IsMosaic ? Math.Max(1, _collaborationApplicationEditor.MosaicPanelsY) : 1;
        applicationEquipment.MosaicOverlapPercent = _collaborationApplicationEditor.IsMosaic
            ? Math.Clamp(_collaborationApplicationEditor.MosaicOverlapPercent, 0d, 95d)
            : 10d;
        applicationEquipment.MosaicUseRotator = _collaborationApplicationEditor.IsMosaic && _collaborationApplicationEditor.MosaicUseRotator;
    }

    private void EnsureApplicationFramingOwnerEquipment()
    {
        if (_detail == null)
        {
            return;
        }

        SessionData.Equipments ??= [];

        var ownerEquipment = SessionData.Equipments.FirstOrDefault(e => e.Id == _applicationFramingOwnerEquipmentId);
        // A placeholder owner entry with the fixed id is created only when missing. Every field
        // below is then rewritten on each call, so later target changes are reflected.
        if (ownerEquipment == null)
        {
            ownerEquipment = new EquipmentDto
            {
                Id = _applicationFramingOwnerEquipmentId,
                UserId = _detail.Target.OwnerUserId,
                NameOfEquipment = "Owner Framing",
                Filters = _detail.Target.RelevantFilters?.ToList() ?? [],
                ShowAsOverlay = true,
                IsOverlayVisible = true,
                OverlayColor = "#06b6d4",
                IsPositionLocked = true,
                Camera = new CameraDto(),
                Telescope = new TelescopeDto()
            };

            SessionData.Equipments.Add(ownerEquipment);
            _applicationFramingInjectedOwnerEquipmentId = ownerEquipment.Id;
        }

        ownerEquipment.NameOfEquipment = "Owner Framing";
        ownerEquipment.ShowAsOverlay = true;
        ownerEquipment.IsOverlayVisible = true;
        ownerEquipment.OverlayColor = "#06b6d4";
        ownerEquipment.OverlayRotationDegrees = GetOwnerEffectiveFramingRotationDegrees();
        ownerEquipment.IsPositionLocked = true;
        ownerEquipment.LockedRA = _detail.Target.RightAscension * 15.0;
        ownerEquipment.LockedDec = _detail.Target.Declination;
        ownerEquipment.EnableMosaic = _detail.Target.IsMosaic;
        ownerEquipment.MosaicPanelsX = Math.Max(1, _detail.Target.MosaicPanelsX);
        ownerEquipment.MosaicPanelsY = Math.Max(1, _detail.Target.MosaicPanelsY);
        ownerEquipment.MosaicOverlapPercent = GetPreferredMosaicOverlapPercent();
        ownerEquipment.MosaicUseRotator = _detail.Target.MosaicUseRotator;
        ownerEquipment.Camera ??= new CameraDto();
        ownerEquipment.Telescope ??= new TelescopeDto();
        ownerEquipment.Camera.Name = _detail.Target.OwnerCameraName ?? "Camera";
        // Each camera and telescope value takes the target's minimum, then its maximum, then zero.
        // For example, pixel size null/3.76 gives 3.76.
        ownerEquipment.Camera.PixelSize = _detail.Target.MinPixelSizeMicrons ?? _detail.Target.MaxPixelSizeMicrons ?? 0d;
        ownerEquipment.Camera.PixelX = _detail.Target.MinCameraPixelWidth ?? _detail.Target.MaxCameraPixelWidth ?? 0;
        ownerEquipment.Camera.PixelY = _detail.Target.MinCameraPixelHeight ?? _detail.Target.MaxCameraPixelHeight ?? 0;
        ownerEquipment.Camera.SkyPA = _detail.Target.MinSkyPADegrees ?? _detail.Target.MaxSkyPADegrees ?? 0d;
        ownerEquipment.Telescope.NameTelescope = _detail.Target.OwnerTelescopeName ?? "Telescope";
        ownerEquipment.Telescope.Aperture = _detail.Target.MinApertureMm ?? _detail.Target.MaxApertureMm ?? 0d;
        ownerEquipment.Telescope.FocalLength = _detail.Target.MinFocalLengthMm ?? _detail.Target.MaxFocalLengthMm ?? 0d;
        // A factor of 1 leaves the focal length above unchanged.
        ownerEquipment.Telescope.BarlowReducer = 1d;
    }

    /// <summary>
    /// Copies the selected equipment so the injected entry has its own filter list, camera and
    /// telescope objects. Overlay edits to it therefore do not reach the source's nested objects,
    /// and a missing camera or telescope becomes an empty one.
    /// </summary>
    private static EquipmentDto CreateApplicationFramingOverlayEquipment(EquipmentDto source)
        => new()
        {
            Id = source.Id,
            UserId = source.UserId,
            NameOfEquipment = source.NameOfEquipment,
            Filters = source.Filters?.ToList() ?? [],
            HasRotator = source.HasRotator,
            ShowAsOverlay = source.ShowAsOverlay,
            IsOverlayVisible = source.IsOverlayVisible,
            OverlayColor = source.OverlayColor,
            OverlayRotationDegrees = source.OverlayRotationDegrees,
            IsPositionLocked = source.IsPositionLocked,
            LockedRA = source.LockedRA,
            LockedDec = source.LockedDec,
            EnableMosaic = source.EnableMosaic,
            MosaicPanelsX = source.MosaicPanelsX,
            MosaicPanelsY = source.MosaicPanelsY,
            MosaicOverlapPercent = source.MosaicOverlapPercent,
            MosaicUseRotator = source.MosaicUseRotator,
            Camera = source.Camera != null
                ? new CameraDto
                {
                    Name = source.Camera.Name,
                    PixelSize = source.Camera.PixelSize,
                    PixelX = source.Camera.PixelX,
                    PixelY = source.Camera.PixelY,
                    SkyPA = source.Camera.SkyPA
                }
                : new CameraDto(),
            Telescope = source.Telescope != null
                ? new TelescopeDto
                {
                    NameTelescope = source.Telescope.NameTelescope,
                    Aperture = source.Telescope.Aperture,
                    FocalLength = source.Telescope.FocalLength,
                    BarlowReducer = source.Telescope.BarlowReducer
                }
                : new TelescopeDto()
        };

    private ScheduledTargetDto? BuildOwnerFramingPreviewTarget()
    {
        // Returns null when the detail is absent or CanBuildOwnerFramingTarget fails.
        // ApplyFramingAtlasAsync then stops before touching the atlas.
        if (_detail == null || !CanBuildOwnerFramingTarget())
        {
            return null;
        }

        // Uses the owner's stored values directly: RA in hours, PA as stored, and overlap not
        // clamped, while panel counts are still kept at least 1.
        return new ScheduledTargetDto
        {
            Id = _detail.Target.ScheduledTargetId ?? _detail.Target.Id,
            Name = _detail.Target.Name,
            ObservatoryId = _detail.Target.OwnerObservatoryId ?? Guid.Empty,
            EquipmentId = GetOwnerFramingEquipmentId(),
            RightAscension = _detail.Target.RightAscension,
            Declination = _detail.Target.Declination,
            PA = _detail.Target.PA,
            IsMosaic = _detail.Target.IsMosaic,
            MosaicPanelsX = Math.Max(1, _detail.Target.MosaicPanelsX),
            MosaicPanelsY = Math.Max(1, _detail.Target.MosaicPanelsY),
            MosaicOverlapPercent = _detail.Target.MosaicOverlapPercent,
            MosaicUseRotator = _detail.Target.MosaicUseRotator
        };
    }
}
