/*
 * Builds the display text, permission checks and action menus for a community target's image links
 * and cloud integration previews, and turns a collaboration applicant's equipment into a rig
 * snapshot that is stored, read back and compared with the owner's framing. Most members read
 * shared component state such as _detail, the selected preview fields and
 * _collaborationApplicationEditor, and return strings or flags for the markup. Link actions travel
 * as "action:guid" ids: GetImageLinkActionMenuItems builds them and HandleImageLinkActionSelected
 * parses them back. The atlas helpers combine the owner's reference frame with the applicant's
 * snapshot to pick a shared center, a viewport size and captions.
 */
using System;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// Joins the selected goal id (or "all") with the number of available previews, so the
        /// value changes whenever the filter or the list size changes.
        /// </summary>
        private string GetCloudIntegrationPreviewDropdownKey() =>
            $"{_selectedCloudIntegrationGoalId?.ToString("N") ?? "all"}:{_availableCloudIntegrationPreviews.Count}";

        /// <summary>
        /// Changes when either the selected preview or its image request changes; "none" stands in
        /// for each missing id.
        /// </summary>
        private string GetCloudIntegrationPreviewCardKey() =>
            $"{_selectedCloudIntegrationPreviewId?.ToString("N") ?? "none"}:{_selectedCloudIntegrationPreviewImageRequestId?.ToString("N") ?? "none"}";

        /// <summary>
        /// Uses an ordinal hash of the image URL rather than the URL itself to keep the key short;
        /// a missing URL hashes as 0.
        /// </summary>
        private string GetCloudIntegrationPreviewImageKey() =>
            $"{_selectedCloudIntegrationPreviewId?.ToString("N") ?? "none"}:{_selectedCloudIntegrationPreviewImageUrl?.GetHashCode(StringComparison.Ordinal) ?? 0}";

        /// <summary>
        /// Builds a label such as "Panel 2 · Ha · 300s": a panel number wins over a panel label,
        /// and neither appears when both are absent.
        /// </summary>
        private static string GetCloudIntegrationGoalDisplayText(CommunityTargetImagingGoalDto goal)
        {
            var parts = new List<string>();
            if (goal.PanelNumber.HasValue)
            {
                parts.Add($"Panel {goal.PanelNumber.Value}");
            }
            else if (!string.IsNullOrWhiteSpace(goal.PanelLabel))
            {
                parts.Add(goal.PanelLabel);
            }

            parts.Add(goal.FilterName);
            parts.Add($"{goal.ExposureTimeSeconds}s");
            return string.Join(" · ", parts);
        }

        /// <summary>
        /// Prefers the matching imaging goal from the loaded detail, then the preview's filter
        /// name, then its goal label, then a fixed fallback.
        /// </summary>
        private string GetCloudIntegrationPreviewDisplayTitle(IntegrationPreviewDto preview)
        {
            var goal = _detail?.ImagingGoals.FirstOrDefault(candidate => candidate.Id == preview.ImagingGoalId);
            if (goal is not null)
            {
                return GetCloudIntegrationGoalDisplayText(goal);
            }

            if (!string.IsNullOrWhiteSpace(preview.FilterName))
            {
                return preview.FilterName;
            }

            if (!string.IsNullOrWhiteSpace(preview.ImagingGoalLabel))
            {
                // Strips a trailing frame counter such as " (3 / 10)" from the label, so "Ha
                // (3/10)" becomes "Ha".
                return Regex.Replace(preview.ImagingGoalLabel, @"\s*\(\d+\s*/\s*\d+\)\s*$", string.Empty).Trim();
            }

            return "Integration preview";
        }

        private string GetCloudIntegrationPreviewSelectedText(IntegrationPreviewDto preview) =>
            $"{GetCloudIntegrationPreviewDisplayTitle(preview)} · {preview.UsedCaptureCount}/{preview.SourceCaptureCount} frames";

        /// <summary>
        /// Falls back to the requested time when the preview has no completion time; exposure
        /// seconds are converted to minutes for FormatIntegrationTime, and blank parts are dropped
        /// before joining.
        /// </summary>
        private string GetCloudIntegrationPreviewDisplaySummary(IntegrationPreviewDto preview)
        {
            var parts = new List<string>
            {
                FormatUserTimestamp(preview.CompletedUtc ?? preview.RequestedUtc),
                FormatIntegrationTime(preview.TotalExposureSeconds / 60d),
                $"{preview.UsedCaptureCount}/{preview.SourceCaptureCount} frames"
            };

            return string.Join(" · ", parts.Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        /// <summary>
        /// Formats minutes as hours and minutes. 90 gives "1h 30m", 120 gives "2h", 0.3 rounds to 0
        /// but is raised to "1m", and 59.6 stays below one hour and prints "60m". Zero or negative
        /// input returns "0m".
        /// </summary>
        private static string FormatIntegrationTime(double totalMinutes)
        {
            if (totalMinutes <= 0)
            {
                return "0m";
            }

            var duration = TimeSpan.FromMinutes(totalMinutes);
            if (duration.TotalHours >= 1)
            {
                // Only whole minutes count here, so the hour form drops seconds: 90.5 minutes
                // still prints "1h 30m".
                return duration.Minutes > 0
                    ? $"{(int)duration.TotalHours}h {duration.Minutes}m"
                    : $"{(int)duration.TotalHours}h";
            }

            return $"{Math.Max(1, (int)Math.Round(duration.TotalMinutes))}m";
        }

        /// <summary>
        /// A link that came from an integration preview is never treated as AstroBin, even if it
        /// carries an AstroBin image id; otherwise an image id is enough, and the URL host is
        /// checked last.
        /// </summary>
        private static bool IsAstroBinLink(CommunityTargetAstroBinLinkDto link)
        {
            if (IsCloudIntegrationPreviewLink(link))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(link.AstroBinImageId))
            {
                return true;
            }

            // A relative or malformed URL fails TryCreate and yields false; the host test is a
            // case-insensitive substring match.
            return Uri.TryCreate(link.AstroBinUrl, UriKind.Absolute, out var uri)
                   && uri.Host.Contains("astrobin.com", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsCloudIntegrationPreviewLink(CommunityTargetAstroBinLinkDto link) =>
            link.SourceIntegrationPreviewId.HasValue;

        /// <summary>
        /// Preview-derived links open the in-page preview instead of navigating; all other links
        /// open their URL externally.
        /// </summary>
        private async Task OnImageLinkPrimaryActionAsync(CommunityTargetAstroBinLinkDto link)
        {
            if (IsCloudIntegrationPreviewLink(link))
            {
                await OnAstroBinPreviewClickedAsync(link);
                return;
            }

            await OpenExternalUrlAsync(link.AstroBinUrl);
        }

        /// <summary>
        /// The primary action is hidden for preview-derived links, which
        /// OnImageLinkPrimaryActionAsync handles through the preview path instead.
        /// </summary>
        private static bool ShouldShowImageLinkPrimaryAction(CommunityTargetAstroBinLinkDto link) =>
            !IsCloudIntegrationPreviewLink(link);

        /// <summary>
        /// The target owner can always add links; otherwise access to the collaboration's dedicated
        /// chat grants it. With no loaded detail the result is false.
        /// </summary>
        private bool CanCurrentUserAddAstroBinLinks()
        {
            if (_detail?.Target.IsOwnedByCurrentUser ?? false)
            {
                return true;
            }

            return _detail?.CollaborationProject?.CanAccessDedicatedChat ?? false;
        }

        /// <summary>
        /// Publishing needs ownership and a scheduled target id; the null-conditional comparison
        /// makes a missing detail count as false before ScheduledTargetId is read.
        /// </summary>
        private bool CanCurrentUserPublishCloudPreview()
        {
            return _detail?.Target.IsOwnedByCurrentUser == true
                   && _detail.Target.ScheduledTargetId.HasValue;
        }
        
        /// <summary>
        /// Archived targets and users who are already collaboration members never see the prompt,
        /// even when a project is open.
        /// </summary>
        private static bool ShouldShowLookingForPartners(CommunityTargetDto target)
        {
            if (target.VisibilityState == CommunityTargetVisibilityState.Archived || target.IsCollaborationMemberForCurrentUser)
            {
                return false;
            }

            return target.HasOpenCollaborationProject;
        }
        
        /// <summary>
        /// Choosing the card preview is limited to the target owner and to links marked
        /// previewable.
        /// </summary>
        private bool CanCurrentUserChooseCardPreview(CommunityTargetAstroBinLinkDto link)
        {
            return _detail?.Target.IsOwnedByCurrentUser == true
                   && link.IsPreviewable;
        }

        /// <summary>
        /// Preview-derived links are never editable, although CanRemoveAstroBinLink still lets
        /// owners and moderators remove them.
        /// </summary>
        private bool CanEditAstroBinLink(CommunityTargetAstroBinLinkDto link)
        {
            if (IsCloudIntegrationPreviewLink(link))
            {
                return false;
            }

            return _detail?.Target.IsOwnedByCurrentUser == true
                   || link.IsOwnedByCurrentUser
                   || link.CanModerate;
        }

        private bool CanRemoveAstroBinLink(CommunityTargetAstroBinLinkDto link)
        {
            return _detail?.Target.IsOwnedByCurrentUser == true
                   || link.IsOwnedByCurrentUser
                   || link.CanModerate;
        }

        /// <summary>
        /// Drives whether the action menu appears at all; it is true when
        /// GetImageLinkActionMenuItems would yield at least one item.
        /// </summary>
        private bool CanShowImageLinkActions(CommunityTargetAstroBinLinkDto link)
        {
            return CanCurrentUserChooseCardPreview(link) || CanEditAstroBinLink(link) || CanRemoveAstroBinLink(link);
        }

        /// <summary>
        /// The "D" format writes the guid with hyphens and no colons, so the first colon always
        /// separates action from id when parsed.
        /// </summary>
        private static string BuildImageLinkActionId(string action, Guid linkId) =>
            $"{action}:{linkId:D}";

        /// <summary>
        /// Yields only the actions the current user may take, in the order show first, edit,
        /// remove; "Show first" stays listed but disabled when the link is already the preferred
        /// card preview.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetImageLinkActionMenuItems(CommunityTargetAstroBinLinkDto link)
        {
            if (CanCurrentUserChooseCardPreview(link))
            {
                yield return new()
                {
                    Id = BuildImageLinkActionId("show-first", link.Id),
                    Text = "Show first",
                    IconCss = "e-icons e-image",
                    Disabled = link.IsPreferredCardPreview
                };
            }

            if (CanEditAstroBinLink(link))
            {
                yield return new()
                {
                    Id = BuildImageLinkActionId("edit", link.Id),
                    Text = "Edit",
                    IconCss = "e-icons e-edit"
                };
            }

            if (CanRemoveAstroBinLink(link))
            {
                yield return new()
                {
                    Id = BuildImageLinkActionId("remove", link.Id),
                    Text = "Remove",
                    IconCss = "e-icons e-trash"
                };
            }
        }

        /// <summary>
        /// Reverses BuildImageLinkActionId: splits on the first colon, parses the guid and looks
        /// the link up in the loaded detail. Blank ids, malformed ids, unknown links and unknown
        /// action names all end without doing anything.
        /// </summary>
        private async Task HandleImageLinkActionSelected(string itemId)
        {
            if (string.IsNullOrWhiteSpace(itemId) || _detail is null)
            {
                return;
            }

            // Splitting into at most two parts keeps any later colons inside the second part,
            // which then fails Guid.TryParse.
            var separatorIndex = itemId.Split(':', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (separatorIndex.Length != 2 || !Guid.TryParse(separatorIndex[1], out var linkId))
            {
                return;
            }

            var link = _detail.AstroBinLinks.FirstOrDefault(item => item.Id == linkId);
            if (link is null)
            {
                return;
            }

            switch (separatorIndex[0])
            {
                case "show-first":
                    await SetPreferredAstroBinLinkAsync(link.Id);
                    break;
                case "edit":
                    StartEditAstroBinLink(link);
                    break;
                case "remove":
                    await RemoveAstroBinLinkAsync(link.Id);
                    break;
            }
        }

        /// <summary>
        /// Shows the setup assignment only to an accepted partner who does not own the project and
        /// who has no scheduled target yet.
        /// </summary>
        private bool ShouldShowCollaborationSetupAssignment()
        {
            var project = _detail?.CollaborationProject;
            if (project is null || project.IsOwnedByCurrentUser || !project.IsAcceptedPartner)
            {
                return false;
            }

            // Finds the current user's id from their own application, then from any application
            // marked as theirs, then from a contribution whose leave or open-target flags are
            // present; the first non-null wins.
            var currentUserId = project.MyApplication?.ApplicantUserId
                                ?? project.Applications.FirstOrDefault(application => application.IsOwnedByCurrentUser)?.ApplicantUserId
                                ?? project.ContributionSummary.FirstOrDefault(contribution =>
                                    contribution.CanLeaveProject || contribution.CanOpenScheduledTarget)?.UserId;
            if (currentUserId is null)
            {
                return false;
            }

            var currentContribution = project.ContributionSummary.FirstOrDefault(contribution => contribution.UserId == currentUserId.Value);
            // A user with no contribution entry counts as still needing a scheduled target.
            return currentContribution is null || !currentContribution.HasScheduledTarget;
        }

        /// <summary>
        /// Both a non-blank message and a real client configuration are required; an empty guid
        /// counts as not chosen.
        /// </summary>
        private bool CanSubmitCollaborationApplication()
        {
            return !string.IsNullOrWhiteSpace(_collaborationApplicationEditor.Message)
                   && _collaborationApplicationEditor.ClientConfigurationId.HasValue
                   && _collaborationApplicationEditor.ClientConfigurationId.Value != Guid.Empty;
        }

        /// <summary>
        /// Returns null until both a camera and a telescope are selected. Coordinates from the
        /// editor override the target's own, and zero or negative optics and sensor values are
        /// stored as null rather than as zero.
        /// </summary>
        private ApplicantRigSnapshot? BuildApplicationPreviewSnapshot()
        {
            var equipment = _selectedApplicationPreviewEquipment;
            if (equipment?.Camera is null || equipment.Telescope is null)
            {
                return null;
            }

            var clientOption = SelectedApplicationClientOption;
            // The field of view comes from the selected equipment and is clamped at zero below, so
            // downstream checks can treat a non-positive size as unknown.
            var fov = equipment.CalculateEquipmentFOV();
            // Non-mosaic snapshots are stored as 1x1 panels with 10 percent overlap; mosaic panel
            // counts are at least 1 and overlap is clamped to 0–95.
            return new ApplicantRigSnapshot
            {
                RightAscension = _collaborationApplicationEditor.RightAscension ?? _detail?.Target.RightAscension,
                Declination = _collaborationApplicationEditor.Declination ?? _detail?.Target.Declination,
                ImagingSoftware = clientOption?.ImagingSoftware,
                SchedulerConfigurationName = clientOption?.DefaultSchedulerConfigurationName,
                CameraName = equipment.Camera.Name,
                TelescopeName = equipment.Telescope.NameTelescope,
                TelescopeApertureMm = equipment.Telescope.Aperture > 0 ? equipment.Telescope.Aperture : null,
                TelescopeFocalLengthMm = equipment.Telescope.FocalLength > 0 ? equipment.Telescope.FocalLength : null,
                BarlowReducer = equipment.Telescope.BarlowReducer > 0 ? equipment.Telescope.BarlowReducer : null,
                CameraPixelSizeMicrons = equipment.Camera.PixelSize > 0 ? equipment.Camera.PixelSize : null,
                CameraPixelWidth = equipment.Camera.PixelX > 0 ? equipment.Camera.PixelX : null,
                CameraPixelHeight = equipment.Camera.PixelY > 0 ? equipment.Camera.PixelY : null,
                ObservatoryLatitude = _selectedApplicationPreviewObservatory?.Latitude,
                ObservatoryLongitude = _selectedApplicationPreviewObservatory?.Longitude,
                ObservatoryBortleClass = _selectedApplicationPreviewObservatory?.BortleClass,
                ObservatorySkyQualityMpsas = _selectedApplicationPreviewObservatory?.SkyQualityMpsas,
                HasRotator = equipment.HasRotator,
                RotationDegrees = NormalizeDegrees(_collaborationApplicationEditor.RotationDegrees),
                IsMosaic = _collaborationApplicationEditor.IsMosaic,
                MosaicPanelsX = _collaborationApplicationEditor.IsMosaic ? Math.Max(1, _collaborationApplicationEditor.MosaicPanelsX) : 1,
                MosaicPanelsY = _collaborationApplicationEditor.IsMosaic ? Math.Max(1, _collaborationApplicationEditor.MosaicPanelsY) : 1,
                MosaicOverlapPercent = _collaborationApplicationEditor.IsMosaic ? Math.Clamp(_collaborationApplicationEditor.MosaicOverlapPercent, 0, 95) : 10,
                MosaicUsesRotator = _collaborationApplicationEditor.IsMosaic && _collaborationApplicationEditor.MosaicUseRotator,
                FrameFovWidthArcmin = Math.Max(0, fov.Width),
                FrameFovHeightArcmin = Math.Max(0, fov.Height)
            };
        }

        /// <summary>
        /// Only summaries starting with ApplicationRigSnapshotPrefix carry a JSON snapshot after
        /// the prefix; others are treated as plain text by GetLegacyApplicationSetupSummary.
        /// </summary>
        private ApplicantRigSnapshot? GetApplicationRigSnapshot(CommunityTargetCollaborationApplicationDto application)
        {
            if (string.IsNullOrWhiteSpace(application.SetupSummary) || !application.SetupSummary.StartsWith(ApplicationRigSnapshotPrefix, StringComparison.Ordinal))
            {
                return null;
            }

            // Any deserialization failure returns null, so a malformed summary simply shows no rig
            // snapshot instead of failing the render.
            try
            {
                var json = application.SetupSummary[ApplicationRigSnapshotPrefix.Length..];
                return JsonSerializer.Deserialize<ApplicantRigSnapshot>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True when the application has plain-text setup text without the snapshot prefix, or any
        /// field-of-view summary.
        /// </summary>
        private static bool HasLegacyApplicationSummaries(CommunityTargetCollaborationApplicationDto application) =>
            !string.IsNullOrWhiteSpace(GetLegacyApplicationSetupSummary(application)) ||
            !string.IsNullOrWhiteSpace(application.FieldOfViewSummary);

        private static string? GetLegacyApplicationSetupSummary(CommunityTargetCollaborationApplicationDto application)
        {
            if (string.IsNullOrWhiteSpace(application.SetupSummary) || application.SetupSummary.StartsWith(ApplicationRigSnapshotPrefix, StringComparison.Ordinal))
            {
                return null;
            }

            return application.SetupSummary;
        }

        private static string GetApplicationCameraSummary(ApplicantRigSnapshot snapshot)
        {
            if (!string.IsNullOrWhiteSpace(snapshot.CameraName))
            {
                return snapshot.CameraName!;
            }

            return "No camera details";
        }

        /// <summary>
        /// Combines the telescope name with the compact optics text; when FormatOpticsCompact
        /// returns "-" only the name or its fallback is shown, and without a name only the optics
        /// text is returned.
        /// </summary>
        private static string GetApplicationTelescopeSummary(ApplicantRigSnapshot snapshot)
        {
            var opticsLabel = string.IsNullOrWhiteSpace(snapshot.TelescopeName)
                ? "No telescope details"
                : snapshot.TelescopeName!;
            var fovLabel = FormatOpticsCompact(
                snapshot.TelescopeApertureMm,
                snapshot.TelescopeApertureMm,
                snapshot.TelescopeFocalLengthMm,
                snapshot.TelescopeFocalLengthMm);

            if (fovLabel == "-")
            {
                return opticsLabel;
            }

            if (!string.IsNullOrWhiteSpace(snapshot.TelescopeName))
            {
                return $"{opticsLabel} {fovLabel}";
            }

            return fovLabel;
        }

        /// <summary>
        /// Resolution needs both sensor dimensions, e.g. "6248x4176 px"; either missing gives "-".
        /// </summary>
        private static string GetApplicationResolutionLabel(ApplicantRigSnapshot snapshot) =>
            snapshot.CameraPixelWidth is not null && snapshot.CameraPixelHeight is not null
                ? $"{snapshot.CameraPixelWidth}x{snapshot.CameraPixelHeight} px"
                : "-";

        private static string GetApplicationPixelSizeLabel(ApplicantRigSnapshot snapshot) =>
            snapshot.CameraPixelSizeMicrons is > 0
                ? $"{snapshot.CameraPixelSizeMicrons:0.##} um"
                : "-";

        /// <summary>
        /// Uses the effective focal length rather than the raw telescope value, so it can differ
        /// from TelescopeFocalLengthMm.
        /// </summary>
        private static string GetApplicationFocalLengthLabel(ApplicantRigSnapshot snapshot)
        {
            var focalLength = GetApplicationEffectiveFocalLengthMm(snapshot);
            return focalLength is > 0 ? $"{focalLength:0.##} mm" : "-";
        }

        private static string GetApplicationApertureLabel(ApplicantRigSnapshot snapshot) =>
            snapshot.TelescopeApertureMm is > 0
                ? $"{snapshot.TelescopeApertureMm:0.##} mm"
                : "-";

        /// <summary>
        /// Pixel scale is 206.265 × pixel size in microns ÷ focal length in mm. For 3.76 µm at 500
        /// mm that is about 1.55 arcsec/px; a missing or non-positive input gives "-".
        /// </summary>
        private static string GetApplicationPixelScaleLabel(ApplicantRigSnapshot snapshot)
        {
            var focalLength = GetApplicationEffectiveFocalLengthMm(snapshot);
            if (snapshot.CameraPixelSizeMicrons is not > 0 || focalLength is not > 0)
            {
                return "-";
            }

            var arcsecPerPixel = 206.265 * snapshot.CameraPixelSizeMicrons.Value / focalLength.Value;
            return $"{arcsecPerPixel:0.##} arcsec/px";
        }

        /// <summary>
        /// Mosaic snapshots append the panel grid, e.g. "30° • 2x3", with each count raised to at
        /// least 1.
        /// </summary>
        private static string GetApplicationRotationLabel(ApplicantRigSnapshot snapshot)
        {
            var rotationLabel = FormatNullableDegrees(NormalizeDegrees(snapshot.RotationDegrees));
            if (!snapshot.IsMosaic)
            {
                return rotationLabel;
            }

            return $"{rotationLabel} • {Math.Max(1, snapshot.MosaicPanelsX)}x{Math.Max(1, snapshot.MosaicPanelsY)}";
        }

        /// <summary>
        /// Coordinates are shown to three decimals and only when both latitude and longitude are
        /// present.
        /// </summary>
        private static string GetApplicationSiteLabel(ApplicantRigSnapshot snapshot) =>
            snapshot.ObservatoryLatitude is not null && snapshot.ObservatoryLongitude is not null
                ? $"{snapshot.ObservatoryLatitude.Value:0.000}, {snapshot.ObservatoryLongitude.Value:0.000}"
                : "-";

        /// <summary>
        /// A stored Bortle class is shown as is; otherwise one is derived from sky brightness and
        /// marked with "~" to show it is an estimate, followed by the measured mpsas.
        /// </summary>
        private static string GetApplicationSkyLabel(ApplicantRigSnapshot snapshot)
        {
            if (snapshot.ObservatoryBortleClass.HasValue)
            {
                return $"B{snapshot.ObservatoryBortleClass.Value}";
            }

            if (snapshot.ObservatorySkyQualityMpsas.HasValue)
            {
                var skyQuality = snapshot.ObservatorySkyQualityMpsas.Value;
                return $"~B{ObservatorySkyQualityHelper.DeriveBortleClassFromSkyQuality(skyQuality)} • {skyQuality:0.0} mpsas";
            }

            return "-";
        }

        /// <summary>
        /// Either frame dimension at zero or below means the FOV was unknown when the snapshot was
        /// built.
        /// </summary>
        private static string GetApplicationFrameLabel(ApplicantRigSnapshot snapshot) =>
            snapshot.FrameFovWidthArcmin <= 0 || snapshot.FrameFovHeightArcmin <= 0
                ? "Framing unavailable"
                : FormatFovDimensions(
                    snapshot.FrameFovWidthArcmin,
                    snapshot.FrameFovWidthArcmin,
                    snapshot.FrameFovHeightArcmin,
                    snapshot.FrameFovHeightArcmin);

        /// <summary>
        /// Reports how much sky the applicant covers relative to the owner. Without a usable owner
        /// frame it only describes the overlays; without applicant FOV it says the metadata is
        /// missing.
        /// </summary>
        private string GetApplicationComparisonSummary(ApplicantRigSnapshot snapshot)
        {
            var ownerFrame = GetOwnerReferenceFrameSizeArcmin();
            if (ownerFrame.WidthArcmin <= 0 || ownerFrame.HeightArcmin <= 0)
            {
                return ApplicationAtlasUsesDistinctCenters(snapshot)
                    ? "Owner framing is cyan. Applicant framing is amber. Each overlay keeps its own framing center."
                    : "Applicant framing is centered on the target.";
            }

            if (snapshot.FrameFovWidthArcmin <= 0 || snapshot.FrameFovHeightArcmin <= 0)
            {
                return "Applicant FOV metadata missing";
            }

            // Coverage accounts for mosaic panels and overlap, so a 2x1 mosaic is compared as one
            // larger frame rather than a single panel.
            var applicantCoverageWidthArcmin = CalculateCoveredFrameSizeArcmin(
                snapshot.FrameFovWidthArcmin,
                snapshot.MosaicPanelsX,
                snapshot.MosaicOverlapPercent);
            var applicantCoverageHeightArcmin = CalculateCoveredFrameSizeArcmin(
                snapshot.FrameFovHeightArcmin,
                snapshot.MosaicPanelsY,
                snapshot.MosaicOverlapPercent);

            // The 0.01 arcmin floor keeps the ratio finite; e.g. 120 arcmin applicant width over a
            // 60 arcmin owner width prints "2.00x wide".
            var widthRatio = applicantCoverageWidthArcmin / Math.Max(0.01, ownerFrame.WidthArcmin);
            var heightRatio = applicantCoverageHeightArcmin / Math.Max(0.01, ownerFrame.HeightArcmin);
            var centerSuffix = ApplicationAtlasUsesDistinctCenters(snapshot)
                ? " Each overlay keeps its own framing center."
                : string.Empty;

            return $"Owner framing is cyan. Applicant framing is amber. Coverage is {widthRatio:0.00}x wide and {heightRatio:0.00}x tall vs the owner's framing.{centerSuffix}";
        }

        /// <summary>
        /// Sizes the atlas view so both frames fit even when their centers differ: the larger of
        /// the two spans, or their sum plus the center separation, whichever is bigger, times 1.8
        /// and clamped to 0.75–14 degrees.
        /// </summary>
        private double GetApplicationAtlasViewportDegrees(ApplicantRigSnapshot snapshot)
        {
            var ownerCenter = GetOwnerApplicationAtlasCenter();
            var applicantCenter = GetApplicantApplicationAtlasCenter(snapshot);

            var (ownerWidthArcmin, ownerHeightArcmin) = GetOwnerReferenceFrameSizeArcmin();
            var ownerSpanDegrees = Math.Max(ownerWidthArcmin, ownerHeightArcmin) / 60.0;

            var applicantWidthArcmin = CalculateCoveredFrameSizeArcmin(
                snapshot.FrameFovWidthArcmin,
                snapshot.MosaicPanelsX,
                snapshot.MosaicOverlapPercent);
            var applicantHeightArcmin = CalculateCoveredFrameSizeArcmin(
                snapshot.FrameFovHeightArcmin,
                snapshot.MosaicPanelsY,
                snapshot.MosaicOverlapPercent);
            var applicantSpanDegrees = Math.Max(applicantWidthArcmin, applicantHeightArcmin) / 60.0;

            var centerSeparationDegrees = GetCoordinateSeparationDegrees(ownerCenter, applicantCenter);
            // Example: owner 60×40 arcmin spans 1°, applicant 120×80 spans 2°, centers 0.5° apart;
            // required is max(2, 3.5) = 3.5, giving 6.3 degrees after the margin.
            var requiredDegrees = Math.Max(
                Math.Max(ownerSpanDegrees, applicantSpanDegrees),
                centerSeparationDegrees + ownerSpanDegrees + applicantSpanDegrees);

            // A zero requirement, as when no FOV is known, falls back to 1.5 degrees, which
            // becomes 2.7 after the margin.
            return Math.Clamp((requiredDegrees > 0 ? requiredDegrees : 1.5) * 1.8, 0.75, 14d);
        }

        /// <summary>
        /// Missing applicant FOV shortens the caption to the target alone; otherwise the wording
        /// depends on whether the centers differ and whether the snapshot is a mosaic.
        /// </summary>
        private string GetApplicationAtlasCaption(ApplicantRigSnapshot snapshot)
        {
            if (snapshot.FrameFovWidthArcmin <= 0 || snapshot.FrameFovHeightArcmin <= 0)
            {
                return "Target centered";
            }

            if (ApplicationAtlasUsesDistinctCenters(snapshot))
            {
                return snapshot.IsMosaic
                    ? "Owner and applicant framing at their own centers"
                    : "Owner and applicant FOV at their own centers";
            }

            return snapshot.IsMosaic
                ? "Owner and applicant framing on the same center"
                : "Owner and applicant FOV on the same center";
        }

        /// <summary>
        /// Centers the atlas between the owner's and applicant's framing centers, so neither
        /// overlay sits at the edge when they differ.
        /// </summary>
        private (double RaDeg, double DecDeg) GetApplicationAtlasCenter(ApplicantRigSnapshot snapshot)
        {
            var ownerCenter = GetOwnerApplicationAtlasCenter();
            var applicantCenter = GetApplicantApplicationAtlasCenter(snapshot);
            return GetCoordinateMidpoint(ownerCenter, applicantCenter);
        }

    }
}
