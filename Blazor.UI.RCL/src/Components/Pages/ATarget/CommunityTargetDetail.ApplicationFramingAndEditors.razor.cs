/*
 * Handles the inputs of the collaboration application framing editor and the application review
 * compare dialog, plus helpers for the project editor, the review editor and capture labels. Each
 * framing handler writes its parsed, bounded value into `_collaborationApplicationEditor` and then
 * calls `MarkApplicationFramingPreviewDirtyKeepView`. Opening the compare dialog stores the chosen
 * application and its rig snapshot and flags an atlas refresh.
 * `ApplyApplicationReviewFramingAtlasAsync` records the overlay state of the session equipment
 * once, adds two temporary overlay entries (the applicant's rig and the owner's framing) to
 * `SessionData.Equipments`, and pushes a preview target to the review atlas.
 * `RestoreApplicationReviewFramingOverlayState` removes those entries and writes the recorded
 * overlay state back. Closing the dialog calls it, and so does an apply that cannot build a
 * target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// Copies the coordinates reported by the framing atlas into the editor as they are, with
        /// no range checks, and marks the preview dirty.
        /// </summary>
        private void OnApplicationFramingCoordinatesChanged((double RightAscension, double Declination) coordinates)
        {
            _collaborationApplicationEditor.RightAscension = coordinates.RightAscension;
            _collaborationApplicationEditor.Declination = coordinates.Declination;
            MarkApplicationFramingPreviewDirtyKeepView();
        }

        /// <summary>
        /// A null rotation counts as 0 degrees before it goes through NormalizeDegrees. The
        /// normalized value is also copied into the slider field, so the numeric input and the
        /// slider show the same angle.
        /// </summary>
        private Task OnApplicationFramingRotationChangedAsync(double? rotationDegrees)
        {
            _collaborationApplicationEditor.RotationDegrees = NormalizeDegrees(rotationDegrees ?? 0d);
            _applicationFramingPaSliderValue = _collaborationApplicationEditor.RotationDegrees;
            MarkApplicationFramingPreviewDirtyKeepView();
            return Task.CompletedTask;
        }

        private Task OnApplicationFramingRotationInputChanged(ChangeEventArgs args)
        {
            // Parsing uses the invariant culture, so "12.5" reads the same under any user locale.
            // Text that fails to parse leaves the editor unchanged and the preview is not marked
            // dirty.
            if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedValue))
            {
                _collaborationApplicationEditor.RotationDegrees = NormalizeDegrees(parsedValue);
                _applicationFramingPaSliderValue = _collaborationApplicationEditor.RotationDegrees;
                MarkApplicationFramingPreviewDirtyKeepView();
            }

            return Task.CompletedTask;
        }

        private Task OnApplicationFramingPaSliderChanged(ChangeEventArgs args)
        {
            // This mirrors the rotation input handler in the other direction: the slider value is
            // normalized first and then copied into the editor, so both fields end up equal.
            if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedValue))
            {
                _applicationFramingPaSliderValue = NormalizeDegrees(parsedValue);
                _collaborationApplicationEditor.RotationDegrees = _applicationFramingPaSliderValue;
                MarkApplicationFramingPreviewDirtyKeepView();
            }

            return Task.CompletedTask;
        }

        private Task OnApplicationFramingMosaicChanged(ChangeEventArgs args)
        {
            _collaborationApplicationEditor.IsMosaic = ParseBool(args.Value);
            MarkApplicationFramingPreviewDirtyKeepView();
            return Task.CompletedTask;
        }

        private Task OnApplicationFramingOverlayFollowChanged(ChangeEventArgs args)
        {
            // Overlay-follows-pan is a view setting kept in a component field, not on the editor
            // DTO, yet it still marks the preview dirty so the overlay is redrawn.
            _applicationFramingOverlayFollowsPan = ParseBool(args.Value);
            MarkApplicationFramingPreviewDirtyKeepView();
            return Task.CompletedTask;
        }

        private Task OnApplicationFramingPanelsXChanged(ChangeEventArgs args)
        {
            // Non-numeric text is ignored. Counts below one are raised to one, so "0" or "-3"
            // becomes a single column.
            if (int.TryParse(args.Value?.ToString(), out var parsedValue))
            {
                _collaborationApplicationEditor.MosaicPanelsX = Math.Max(1, parsedValue);
                MarkApplicationFramingPreviewDirtyKeepView();
            }

            return Task.CompletedTask;
        }

        private Task OnApplicationFramingPanelsYChanged(ChangeEventArgs args)
        {
            // Same rule as the column count: parsed rows are held at a minimum of one, and
            // unparseable text is ignored.
            if (int.TryParse(args.Value?.ToString(), out var parsedValue))
            {
                _collaborationApplicationEditor.MosaicPanelsY = Math.Max(1, parsedValue);
                MarkApplicationFramingPreviewDirtyKeepView();
            }

            return Task.CompletedTask;
        }

        private Task OnApplicationFramingOverlapChanged(ChangeEventArgs args)
        {
            // Overlap is clamped to the range 0 to 95 percent, so 120 becomes 95 and -5 becomes 0.
            // The invariant culture keeps the decimal point stable.
            if (double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedValue))
            {
                _collaborationApplicationEditor.MosaicOverlapPercent = Math.Clamp(parsedValue, 0, 95);
                MarkApplicationFramingPreviewDirtyKeepView();
            }

            return Task.CompletedTask;
        }

        private Task OnApplicationFramingUseRotatorChanged(ChangeEventArgs args)
        {
            _collaborationApplicationEditor.MosaicUseRotator = ParseBool(args.Value);
            MarkApplicationFramingPreviewDirtyKeepView();
            return Task.CompletedTask;
        }

        private async Task UseCurrentApplicationSkyAtlasCenterAsync()
        {
            // With no atlas component reference there is nothing to read, so the editor keeps its
            // current coordinates.
            if (_applicationFramingSkyAtlas is null)
            {
                return;
            }

            var (rightAscension, declination) = await _applicationFramingSkyAtlas.GetCurrentCenterCoordinatesAsync();
            // A result with non-positive right ascension and zero declination is treated as no
            // usable center and dropped. For example (0, 0) is ignored, while (0, 10) is accepted.
            if (rightAscension <= 0 && declination == 0)
            {
                return;
            }

            _collaborationApplicationEditor.RightAscension = rightAscension;
            _collaborationApplicationEditor.Declination = declination;
            MarkApplicationFramingPreviewDirtyKeepView();
        }

        private async Task ToggleApplicationSkyAtlasFullscreenAsync()
        {
            if (_applicationFramingSkyAtlas is not null)
            {
                await _applicationFramingSkyAtlas.ToggleFullscreenAsync();
            }
        }

        private void ToggleApplicationPreviewRigExpanded()
        {
            _applicationPreviewRigExpanded = !_applicationPreviewRigExpanded;
        }

        /// <summary>
        /// Both states keep the top margin. The collapsed state adds "hidden md:block", which hides
        /// the body on small screens and still shows it from the md breakpoint up.
        /// </summary>
        private string GetApplicationPreviewRigPanelBodyClass()
        {
            return _applicationPreviewRigExpanded ? "mt-3" : "mt-3 hidden md:block";
        }

        private async Task OpenApplicationReviewCompareDialogAsync(CommunityTargetCollaborationApplicationDto application)
        {
            // Applications without a rig snapshot cannot be framed, so the dialog does not open
            // for them.
            var snapshot = GetApplicationRigSnapshot(application);
            if (snapshot is null)
            {
                return;
            }

            _selectedApplicationReviewId = application.Id;
            _selectedApplicationReviewApplication = application;
            _selectedApplicationReviewRigSnapshot = snapshot;
            _applicationReviewCompareDialogVisible = true;
            // The atlas readiness flag is reset and a framing refresh is flagged. The ready
            // handler below sets the refresh flag again once the atlas reports it is interactive.
            _isApplicationReviewFramingSkyAtlasInteractiveReady = false;
            _pendingApplicationReviewFramingAtlasRefresh = true;
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleApplicationReviewCompareDialogClose()
        {
            // Closing clears the refresh and ready flags, then removes the temporary overlays and
            // restores the recorded overlay state before the selection fields are cleared.
            _applicationReviewCompareDialogVisible = false;
            _pendingApplicationReviewFramingAtlasRefresh = false;
            _isApplicationReviewFramingSkyAtlasInteractiveReady = false;
            RestoreApplicationReviewFramingOverlayState();
            _selectedApplicationReviewApplication = null;
            _selectedApplicationReviewRigSnapshot = null;
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleApplicationReviewFramingSkyAtlasInteractiveReadyAsync()
        {
            // Readiness sets the refresh flag again, so the framing is applied to an atlas that
            // can now take it.
            _isApplicationReviewFramingSkyAtlasInteractiveReady = true;
            _pendingApplicationReviewFramingAtlasRefresh = true;
            await InvokeAsync(StateHasChanged);
        }

        private async Task ApplyApplicationReviewFramingAtlasAsync()
        {
            // The method stops if the component is disposed, the atlas reference or the detail is
            // missing, or no rig snapshot is selected.
            if (_isDisposed || _applicationReviewFramingSkyAtlas is null || _detail is null || _selectedApplicationReviewRigSnapshot is null)
            {
                return;
            }

            var previewTarget = BuildApplicationReviewFramingPreviewTarget(_selectedApplicationReviewRigSnapshot);
            if (previewTarget is null)
            {
                // If no preview target can be built, any temporary overlays are removed and the
                // recorded overlay state is written back.
                RestoreApplicationReviewFramingOverlayState();
                return;
            }

            SessionData.Equipments ??= [];
            // Overlay state is recorded only on the first apply after a restore, so later
            // refreshes do not overwrite the state that will be put back.
            CaptureApplicationReviewFramingOverlaySnapshotsIfNeeded();
            // Both helpers find or create their entries by a stable id, so repeated refreshes
            // update the same two equipment entries instead of adding duplicates.
            EnsureApplicationReviewApplicantEquipment(_selectedApplicationReviewRigSnapshot);
            EnsureApplicationReviewOwnerEquipment();
            await _applicationReviewFramingSkyAtlas.ApplyScheduledTargetSettings(previewTarget, true, true);
            // The owner overlay is rewritten after the target settings are applied, so the values
            // in place when the overlays are drawn are the owner's framing values.
            EnsureApplicationReviewOwnerEquipment();
            await _applicationReviewFramingSkyAtlas.UpdateEquipmentOverlaysOnMap();

            // The awaits above can finish after disposal, so the re-render is skipped when the
            // component is already disposed.
            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private Shared.Model.DTO.Scheduler.ScheduledTargetDto? BuildApplicationReviewFramingPreviewTarget(ApplicantRigSnapshot snapshot)
        {
            // Without the target detail there are no fallback coordinates, so no preview target is
            // built.
            if (_detail is null)
            {
                return null;
            }

            // This also creates or refreshes the applicant overlay equipment, and its id links the
            // preview target to that rig. Snapshot coordinates fall back to the community target's
            // own. A non-mosaic snapshot is forced to 1x1 panels, 10 percent overlap and no
            // rotator, so stale mosaic values such as 3x2 do not leak into the preview.
            var equipmentId = EnsureApplicationReviewApplicantEquipment(snapshot);
            return new Shared.Model.DTO.Scheduler.ScheduledTargetDto
            {
                Id = _selectedApplicationReviewApplication?.Id ?? Guid.NewGuid(),
                Name = _selectedApplicationReviewApplication?.ApplicantDisplayName
                    ?? _selectedApplicationReviewApplication?.ApplicantUserName
                    ?? "Applicant framing",
                ObservatoryId = Guid.Empty,
                EquipmentId = equipmentId,
                RightAscension = snapshot.RightAscension ?? _detail.Target.RightAscension,
                Declination = snapshot.Declination ?? _detail.Target.Declination,
                PA = NormalizeDegrees(snapshot.RotationDegrees),
                IsMosaic = snapshot.IsMosaic,
                MosaicPanelsX = snapshot.IsMosaic ? Math.Max(1, snapshot.MosaicPanelsX) : 1,
                MosaicPanelsY = snapshot.IsMosaic ? Math.Max(1, snapshot.MosaicPanelsY) : 1,
                MosaicOverlapPercent = snapshot.IsMosaic ? Math.Clamp(snapshot.MosaicOverlapPercent, 0, 95) : 10,
                MosaicUseRotator = snapshot.IsMosaic && snapshot.MosaicUsesRotator
            };
        }

        private Guid EnsureApplicationReviewApplicantEquipment(ApplicantRigSnapshot snapshot)
        {
            // The applicant id is created lazily and reused until the restore clears it. This lets
            // every call in one dialog session address the same equipment entry.
            SessionData.Equipments ??= [];
            _applicationReviewApplicantEquipmentId ??= Guid.NewGuid();
            var equipment = SessionData.Equipments.FirstOrDefault(e => e.Id == _applicationReviewApplicantEquipmentId.Value);
            if (equipment is null)
            {
                equipment = new EquipmentDto
                {
                    Id = _applicationReviewApplicantEquipmentId.Value,
                    UserId = _selectedApplicationReviewApplication?.ApplicantUserId ?? Guid.Empty,
                    Camera = new CameraDto(),
                    Telescope = new TelescopeDto()
                };
                SessionData.Equipments.Add(equipment);
            }

            // Every overlay field is overwritten on each call, so an existing entry always
            // reflects the current snapshot.
            var (rightAscension, declination) = GetApplicantApplicationAtlasCenter(snapshot);
            equipment.NameOfEquipment = _selectedApplicationReviewApplication?.ApplicantDisplayName
                ?? _selectedApplicationReviewApplication?.ApplicantUserName
                ?? "Applicant framing";
            equipment.ShowAsOverlay = true;
            equipment.IsOverlayVisible = true;
            equipment.OverlayColor = "#f59e0b";
            equipment.OverlayRotationDegrees = NormalizeDegrees(snapshot.RotationDegrees);
            equipment.IsPositionLocked = true;
            // Right ascension is converted from hours to degrees for the lock, so 5.5 h becomes
            // 82.5°.
            equipment.LockedRA = rightAscension * 15d;
            equipment.LockedDec = declination;
            equipment.EnableMosaic = snapshot.IsMosaic;
            // The mosaic fields follow the same rule as the preview target: non-mosaic rigs get
            // 1x1 panels, 10 percent overlap and no rotator.
            equipment.MosaicPanelsX = snapshot.IsMosaic ? Math.Max(1, snapshot.MosaicPanelsX) : 1;
            equipment.MosaicPanelsY = snapshot.IsMosaic ? Math.Max(1, snapshot.MosaicPanelsY) : 1;
            equipment.MosaicOverlapPercent = snapshot.IsMosaic ? Math.Clamp(snapshot.MosaicOverlapPercent, 0, 95) : 10;
            equipment.MosaicUseRotator = snapshot.IsMosaic && snapshot.MosaicUsesRotator;

            equipment.Camera ??= new CameraDto();
            equipment.Telescope ??= new TelescopeDto();
            equipment.Camera.Name = snapshot.CameraName ?? "Camera";
            // Missing sensor values become 0, and the camera name falls back to the placeholder
            // "Camera".
            equipment.Camera.PixelSize = snapshot.CameraPixelSizeMicrons ?? 0;
            equipment.Camera.PixelX = snapshot.CameraPixelWidth ?? 0;
            equipment.Camera.PixelY = snapshot.CameraPixelHeight ?? 0;
            equipment.Camera.SkyPA = 0;
            equipment.Telescope.NameTelescope = snapshot.TelescopeName ?? "Telescope";
            equipment.Telescope.Aperture = snapshot.TelescopeApertureMm ?? 0;
            // The reducer is fixed at 1, so the focal length from
            // GetApplicationEffectiveFocalLengthMm is used as given. A missing focal length
            // becomes 0.
            equipment.Telescope.FocalLength = GetApplicationEffectiveFocalLengthMm(snapshot) ?? 0;
            equipment.Telescope.BarlowReducer = 1d;
            return equipment.Id;
        }

        private void EnsureApplicationReviewOwnerEquipment()
        {
            if (_detail is null)
            {
                return;
            }

            SessionData.Equipments ??= [];
            // The owner entry is keyed by the fixed `_applicationReviewOwnerEquipmentId`, so at
            // most one owner overlay is created and it is updated in place.
            var equipment = SessionData.Equipments.FirstOrDefault(e => e.Id == _applicationReviewOwnerEquipmentId);
            if (equipment is null)
            {
                equipment = new EquipmentDto
                {
                    Id = _applicationReviewOwnerEquipmentId,
                    UserId = _detail.Target.OwnerUserId,
                    Camera = new CameraDto(),
                    Telescope = new TelescopeDto()
                };
                SessionData.Equipments.Add(equipment);
            }

            equipment.NameOfEquipment = "Owner Framing";
            equipment.ShowAsOverlay = true;
            equipment.IsOverlayVisible = true;
            equipment.OverlayColor = "#06b6d4";
            equipment.OverlayRotationDegrees = GetOwnerEffectiveFramingRotationDegrees();
            equipment.IsPositionLocked = true;
            // The target's right ascension is converted from hours to degrees, the same way as for
            // the applicant overlay.
            equipment.LockedRA = _detail.Target.RightAscension * 15d;
            equipment.LockedDec = _detail.Target.Declination;
            equipment.EnableMosaic = _detail.Target.IsMosaic;
            // Panel counts are held at a minimum of one. The overlap comes from
            // GetPreferredMosaicOverlapPercent rather than straight from the target.
            equipment.MosaicPanelsX = Math.Max(1, _detail.Target.MosaicPanelsX);
            equipment.MosaicPanelsY = Math.Max(1, _detail.Target.MosaicPanelsY);
            equipment.MosaicOverlapPercent = GetPreferredMosaicOverlapPercent();
            equipment.MosaicUseRotator = _detail.Target.MosaicUseRotator;

            equipment.Camera ??= new CameraDto();
            equipment.Telescope ??= new TelescopeDto();
            equipment.Camera.Name = _detail.Target.OwnerCameraName ?? "Camera";
            // Each rig value takes the target's minimum bound, then its maximum, then 0. For
            // example, a null MinFocalLengthMm with a MaxFocalLengthMm of 800 gives 800.
            equipment.Camera.PixelSize = _detail.Target.MinPixelSizeMicrons ?? _detail.Target.MaxPixelSizeMicrons ?? 0;
            equipment.Camera.PixelX = _detail.Target.MinCameraPixelWidth ?? _detail.Target.MaxCameraPixelWidth ?? 0;
            equipment.Camera.PixelY = _detail.Target.MinCameraPixelHeight ?? _detail.Target.MaxCameraPixelHeight ?? 0;
            equipment.Camera.SkyPA = _detail.Target.MinSkyPADegrees ?? _detail.Target.MaxSkyPADegrees ?? 0;
            equipment.Telescope.NameTelescope = _detail.Target.OwnerTelescopeName ?? "Telescope";
            equipment.Telescope.Aperture = _detail.Target.MinApertureMm ?? _detail.Target.MaxApertureMm ?? 0;
            equipment.Telescope.FocalLength = _detail.Target.MinFocalLengthMm ?? _detail.Target.MaxFocalLengthMm ?? 0;
            equipment.Telescope.BarlowReducer = 1d;
        }

        private void CaptureApplicationReviewFramingOverlaySnapshotsIfNeeded()
        {
            // While the capture flag is set, the first capture is kept. The restore clears the
            // flag so the next dialog session captures again.
            if (_hasCapturedApplicationReviewFramingSnapshots || SessionData.Equipments is null)
            {
                return;
            }

            _applicationReviewFramingEquipmentSnapshots.Clear();
            // Snapshots are keyed by equipment id, so if two entries share an id, the one later in
            // the list wins.
            foreach (var equipment in SessionData.Equipments)
            {
                _applicationReviewFramingEquipmentSnapshots[equipment.Id] = CreateEquipmentOverlaySnapshot(equipment);
            }

            _hasCapturedApplicationReviewFramingSnapshots = true;
        }

        private void RestoreApplicationReviewFramingOverlayState()
        {
            if (SessionData.Equipments is null)
            {
                return;
            }

            // The applicant id is cleared after removal, so the next review session creates a new
            // entry with a fresh id.
            if (_applicationReviewApplicantEquipmentId.HasValue)
            {
                SessionData.Equipments.RemoveAll(e => e.Id == _applicationReviewApplicantEquipmentId.Value);
                _applicationReviewApplicantEquipmentId = null;
            }

            SessionData.Equipments.RemoveAll(e => e.Id == _applicationReviewOwnerEquipmentId);

            // Without a capture only the removals run, and all other equipment is left as it is.
            if (!_hasCapturedApplicationReviewFramingSnapshots)
            {
                return;
            }

            foreach (var equipment in SessionData.Equipments)
            {
                // Only equipment that existed at capture time is restored. Entries added since
                // then keep their current overlay state.
                if (_applicationReviewFramingEquipmentSnapshots.TryGetValue(equipment.Id, out var snapshot))
                {
                    ApplyEquipmentOverlaySnapshot(equipment, snapshot);
                }
            }

            // Clearing the dictionary and the flag together lets the next apply capture a fresh
            // baseline.
            _applicationReviewFramingEquipmentSnapshots.Clear();
            _hasCapturedApplicationReviewFramingSnapshots = false;
        }

        private void ToggleAllowedCircle(Guid circleId, ChangeEventArgs args)
        {
            // A checked box adds the circle id and an unchecked box removes it.
            if (ParseBool(args.Value))
            {
                _selectedAllowedCircleIds.Add(circleId);
                return;
            }

            _selectedAllowedCircleIds.Remove(circleId);
        }

        private List<string> ParseInvitedUserNames()
        {
            // The text is split on commas, semicolons and line breaks, then trimmed, stripped of
            // leading @ and blank names. Duplicates are dropped case-insensitively, keeping the
            // first spelling. For example "@Alice, alice;\nbob" gives Alice and bob.
            return (_invitedUserNamesText ?? string.Empty)
                .Split([',', ';', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(NormalizeRecipientUserName)
                .Where(userName => !string.IsNullOrWhiteSpace(userName))
                .Select(userName => userName!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static string NormalizeRecipientSearchQuery(string? value)
        {
            // TrimStart removes every leading @ after the outer trim, so "  @@sam " becomes "sam".
            return (value ?? string.Empty).Trim().TrimStart('@');
        }

        private static string? NormalizeRecipientUserName(string? value)
        {
            // A result that is empty or whitespace, such as from "@" alone, becomes null so
            // callers can filter it out.
            var normalized = NormalizeRecipientSearchQuery(value);
            return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
        }

        private bool ValidateProjectEditorRequest(CommunityTargetCollaborationProjectUpsertDto request)
        {
            // Checks stop at the first failed rule. That rule's message goes into `_error` and the
            // method returns false.
            if (string.IsNullOrWhiteSpace(request.Title))
            {
                _error = "Project title is required.";
                return false;
            }

            // Empty circle ids and blank names do not count, so a list of only Guid.Empty entries
            // counts as no circles.
            var hasAllowedCircles = request.AllowedCircleIds.Any(id => id != Guid.Empty);
            var hasInvitedUsers = request.InvitedUserNames.Any(name => !string.IsNullOrWhiteSpace(name));

            if (request.TargetingMode == CommunityTargetCollaborationTargetingMode.SelectedCircles
                && !hasAllowedCircles)
            {
                _error = "At least one collaboration group must be selected for group-based targeting.";
                return false;
            }

            // Circles are allowed only with SelectedCircles, and invited users only with
            // ExplicitInvitedUsers. A request in ExplicitInvitedUsers mode that also has a circle
            // fails at the circle check first.
            if (request.TargetingMode != CommunityTargetCollaborationTargetingMode.SelectedCircles
                && hasAllowedCircles)
            {
                _error = "Selected groups are only supported when the project targeting mode is SelectedCircles.";
                return false;
            }

            if (request.TargetingMode == CommunityTargetCollaborationTargetingMode.ExplicitInvitedUsers
                && !hasInvitedUsers)
            {
                _error = "At least one public username must be invited for invite-based targeting.";
                return false;
            }

            if (request.TargetingMode != CommunityTargetCollaborationTargetingMode.ExplicitInvitedUsers
                && hasInvitedUsers)
            {
                _error = "Explicit invited users are only supported when the project targeting mode is ExplicitInvitedUsers.";
                return false;
            }

            return true;
        }

        private void SyncCollaborationEditors()
        {
            if (_detail?.CollaborationProject is null)
            {
                // With no project yet, the editor resets to defaults: the title becomes the target
                // name plus " Collaboration", or empty when there is no name, and one partner is
                // requested.
                _selectedAllowedCircleIds.Clear();
                _invitedUserNamesText = null!;
                _collaborationProjectEditor = new CommunityTargetCollaborationProjectUpsertDto
                {
                    Title = _detail?.Target.Name is { Length: > 0 } targetName
                        ? targetName + " Collaboration"
                        : string.Empty,
                    Status = default,
                    Visibility = CommunityTargetCollaborationProjectVisibility.CirclesOnly,
                    TargetingMode = default,
                    DesiredPartnerCount = 1
                };

                // When exactly one client configuration is available, it is preselected on the
                // application editor.
                if (_applicationClientOptions.Count == 1)
                {
                    _collaborationApplicationEditor.ClientConfigurationId = _applicationClientOptions[0].ClientConfigurationId;
                }

                return;
            }

            _selectedAllowedCircleIds.Clear();
            foreach (var circle in _detail.CollaborationProject.AllowedCircles)
            {
                _selectedAllowedCircleIds.Add(circle.Id);
            }

            // Invited users are joined with ", ", preferring the normalized user name over the
            // display name, so ParseInvitedUserNames can read the text back.
            _invitedUserNamesText = string.Join(
                ", ",
                _detail.CollaborationProject.InvitedUsers
                    .Select(u => NormalizeRecipientUserName(u.UserName) ?? NormalizeRecipientUserName(u.UserDisplayName))
                    .Where(name => !string.IsNullOrWhiteSpace(name)));

            // Visibility is set to CirclesOnly in both branches, whatever the stored project
            // holds, and the status passes through NormalizeProjectStatusForUi.
            _collaborationProjectEditor = new CommunityTargetCollaborationProjectUpsertDto
            {
                Title = _detail.CollaborationProject.Title,
                Status = NormalizeProjectStatusForUi(_detail.CollaborationProject.Status),
                Visibility = CommunityTargetCollaborationProjectVisibility.CirclesOnly,
                TargetingMode = _detail.CollaborationProject.TargetingMode,
                Summary = _detail.CollaborationProject.Summary,
                PartnerPreferences = _detail.CollaborationProject.PartnerPreferences,
                DesiredPartnerCount = _detail.CollaborationProject.DesiredPartnerCount
            };
        }

        private void SyncReviewEditor()
        {
            var reviewableUsers = _detail?.CollaborationProject?.ReviewableUsers ?? [];
            // The current selection is kept if that user is still reviewable. Otherwise the first
            // reviewable user is chosen, or Guid.Empty when there is none.
            if (_selectedReviewUserId == Guid.Empty || reviewableUsers.All(u => u.UserId != _selectedReviewUserId))
            {
                _selectedReviewUserId = reviewableUsers.FirstOrDefault()?.UserId ?? Guid.Empty;
            }

            PrimeReviewEditor(_selectedReviewUserId);
        }

        private void PrimeReviewEditor(Guid reviewedUserId)
        {
            _selectedReviewUserId = reviewedUserId;
            // An existing review fills in its rating and note. Without one the editor starts at a
            // rating of 5 with no note.
            var existingReview = ExistingReviewForUser(reviewedUserId);
            if (existingReview is not null)
            {
                _collaborationReviewRating = existingReview.CollaborationRating;
                _collaborationReviewNote = existingReview.ReviewNote;
                return;
            }

            _collaborationReviewRating = 5;
            _collaborationReviewNote = null;
        }

        private static string GetContributorPrimaryLabel(CommunityTargetCollaborationCaptureDto capture)
        {
            // The display name comes first, then the user name, then "Unknown" when both are
            // blank.
            return string.IsNullOrWhiteSpace(capture.ContributorDisplayName)
                ? (string.IsNullOrWhiteSpace(capture.ContributorUserName) ? "Unknown" : capture.ContributorUserName)
                : capture.ContributorDisplayName;
        }

        private static bool ShouldShowContributorUserName(CommunityTargetCollaborationCaptureDto capture)
        {
            // The user name is shown only when it is present and differs from the display name
            // ignoring case, so the same name is not shown twice.
            return !string.IsNullOrWhiteSpace(capture.ContributorUserName)
                && !string.Equals(capture.ContributorUserName, capture.ContributorDisplayName, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetCaptureTitle(CommunityTargetCollaborationCaptureDto capture)
        {
            // The filter name falls back to "Capture", so a capture with no filter by "Ana" is
            // titled "Ana - Capture".
            return $"{GetContributorPrimaryLabel(capture)} - {capture.FilterName ?? "Capture"}";
        }
    }
}
