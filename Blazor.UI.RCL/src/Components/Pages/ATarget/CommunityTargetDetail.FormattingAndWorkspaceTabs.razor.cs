/*
 * Turns target, rig, exposure and sky values into short display strings for a community target
 * detail view, and switches its main workspace tabs and collaboration sub-tabs. Most formatters
 * are static, return "-" when data is missing, and build on one another: GetOwnerSetupSummary
 * falls back to FormatRange and FormatResolution, FormatFovDimensions falls back to
 * FormatArcminuteRange, and FormatOpticsCompact and FormatFovDimensions reduce ranges through
 * ResolveSingleValue. Instance members read the shared _detail field and the tab fields. Leaving a
 * collaboration view restores the FOV overlay state, while entering planning or collaboration
 * starts loads that are not awaited and then requests a re-render. ApplyCollaborationProjectAsync
 * and RefreshCollaborationWorkspaceAsync repopulate or reset collaboration state after a project
 * loads.
 */
using Blazor.UI.RCL.Services;
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Helper;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.DropDowns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Shared.Model.DTO.Settings.ObservatorySkyQualityHelper;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// Returns the first non-blank name in this order: contributor display name, contributor
        /// user name, assignment display name, assignment user name. If both arguments are null or
        /// every name is blank, a fixed placeholder is returned instead. Example: a contributor
        /// with a blank DisplayName and UserName "astro42" yields "astro42".
        /// </summary>
        private static string GetCollaborationImagingPlanContributorLabel(
            CommunityTargetCollaborationContributionDto? contributor,
            CommunityTargetCollaborationGoalAssignmentDto? assignment)
        {
            if (!string.IsNullOrWhiteSpace(contributor?.DisplayName))
            {
                return contributor.DisplayName;
            }

            if (!string.IsNullOrWhiteSpace(contributor?.UserName))
            {
                return contributor.UserName;
            }

            if (!string.IsNullOrWhiteSpace(assignment?.AssignedDisplayName))
            {
                return assignment.AssignedDisplayName;
            }

            if (!string.IsNullOrWhiteSpace(assignment?.AssignedUserName))
            {
                return assignment.AssignedUserName;
            }

            return "Assigned contributor";
        }

        private static string? GetCollaborationImagingPlanContributorSecondaryLabel(
            CommunityTargetCollaborationContributionDto? contributor,
            CommunityTargetCollaborationGoalAssignmentDto? assignment)
        {
            var username = contributor?.UserName ?? assignment?.AssignedUserName;
            var displayName = contributor?.DisplayName ?? assignment?.AssignedDisplayName;
            if (!string.IsNullOrWhiteSpace(username)
                && !string.Equals(username, displayName, StringComparison.OrdinalIgnoreCase))
            {
                return $"@{username}";
            }

            return null;
        }

        /// <summary>
        /// Each band is normalized by FormatMinGradeBand and ordered ascending by GetGradeSortRank,
        /// and the first one is kept. An empty sequence, or a null first result, falls back to "E".
        /// </summary>
        private static string SelectStrictestMinGradeBand(IEnumerable<string> gradeBands)
        {
            return gradeBands
                       .Select(FormatMinGradeBand)
                       .OrderBy(grade => GetGradeSortRank(grade))
                       .FirstOrDefault()
                   ?? "E";
        }

        /// <summary>
        /// The "min x max" form needs both values. A lone maximum is shown by itself, and a lone
        /// minimum gives "-". Example: 10 and 7.5 give "10' x 7.5'", because the 0.# format drops a
        /// trailing ".0".
        /// </summary>
        private string GetTargetSizeLabel()
        {
            if (_detail?.Target == null)
            {
                return "-";
            }

            if (_detail.Target.SizeMinArcmin.HasValue && _detail.Target.SizeMaxArcmin.HasValue)
            {
                return $"{_detail.Target.SizeMinArcmin.Value:0.#}' x {_detail.Target.SizeMaxArcmin.Value:0.#}'";
            }

            if (_detail.Target.SizeMaxArcmin.HasValue)
            {
                return $"{_detail.Target.SizeMaxArcmin.Value:0.#}'";
            }

            return "-";
        }

        /// <summary>
        /// A non-zero remainder modulo 1 marks a fractional value, which is shown with up to two
        /// decimals. Example: 300 gives "300s" and 1.234 gives "1.23s".
        /// </summary>
        private static string FormatExposureTime(double exposureTimeSeconds)
        {
            if (exposureTimeSeconds % 1 != 0)
            {
                return $"{exposureTimeSeconds:0.##}s";
            }

            return $"{exposureTimeSeconds:0}s";
        }

        /// <summary>
        /// Zero or negative input gives "0h". Under an hour, the value is converted to whole
        /// minutes, so 0.25 gives "15m". Otherwise one decimal is kept, so 1.5 gives "1.5h" and 3.0
        /// gives "3h".
        /// </summary>
        private static string FormatHours(double hours)
        {
            if (hours <= 0)
            {
                return "0h";
            }

            return hours < 1
                ? $"{hours * 60d:0}m"
                : $"{hours:0.#}h";
        }

        /// <summary>
        /// For non-positive totals, zeroAsHours chooses between "0h" and "-". The hours come from
        /// TotalHours rather than Hours, so values past a day keep counting: 90000 gives "25h 0m".
        /// Example: 5400 gives "1h 30m", 90 gives "1m" because leftover seconds are truncated, and
        /// 45.6 gives "46s".
        /// </summary>
        private static string FormatExposureTotal(double totalSeconds, bool zeroAsHours = false)
        {
            if (totalSeconds <= 0)
            {
                return zeroAsHours ? "0h" : "-";
            }

            var time = TimeSpan.FromSeconds(totalSeconds);
            if (time.TotalHours >= 1)
            {
                return $"{(int)time.TotalHours}h {time.Minutes}m";
            }

            if (time.TotalMinutes >= 1)
            {
                return $"{(int)time.TotalMinutes}m";
            }

            return $"{Math.Round(totalSeconds):0}s";
        }

        private static string FormatRange(double? min, double? max, string unit)
        {
            // The degree sign attaches directly to the number, while every other unit gets a
            // space, for example "30°" versus "600 mm".
            var unitSeparator = unit == "°" ? string.Empty : " ";

            // Bounds that differ by less than 0.001 are shown as a single value. Example: (600,
            // 600, "mm") gives "600 mm", and (400, 800, "mm") gives "400-800 mm".
            if (min.HasValue && max.HasValue)
            {
                return Math.Abs(min.Value - max.Value) < 0.001
                    ? $"{max.Value:0.##}{unitSeparator}{unit}"
                    : $"{min.Value:0.##}-{max.Value:0.##}{unitSeparator}{unit}";
            }

            if (max.HasValue)
            {
                return $"{max.Value:0.##}{unitSeparator}{unit}";
            }

            if (min.HasValue)
            {
                return $"{min.Value:0.##}{unitSeparator}{unit}";
            }

            return "-";
        }

        /// <summary>
        /// Uses the same presence and equality rules as FormatRange, but each bound goes through
        /// FormatArcminuteValue, so large bounds turn into degrees. Example: 30 and 90 give "30'-1°
        /// 30'".
        /// </summary>
        private static string FormatArcminuteRange(double? min, double? max)
        {
            if (min.HasValue && max.HasValue)
            {
                return Math.Abs(min.Value - max.Value) < 0.001
                    ? FormatArcminuteValue(max.Value)
                    : FormatArcminuteValue(min.Value) + "-" + FormatArcminuteValue(max.Value);
            }

            if (max.HasValue)
            {
                return FormatArcminuteValue(max.Value);
            }

            if (min.HasValue)
            {
                return FormatArcminuteValue(min.Value);
            }

            return "-";
        }

        /// <summary>
        /// Values under 60 arcminutes print as arcminutes. Larger values split into whole degrees
        /// plus the remainder, and a remainder under 0.01 is dropped. Example: 45.5 gives "45.5'",
        /// 90 gives "1° 30'", and 120 gives "2°".
        /// </summary>
        private static string FormatArcminuteValue(double arcminutes)
        {
            if (arcminutes < 60)
            {
                return $"{arcminutes:0.##}'";
            }

            var degrees = Math.Floor(arcminutes / 60d);
            var remainingArcminutes = arcminutes - (degrees * 60d);
            return remainingArcminutes >= 0.01
                ? $"{degrees:0}° {remainingArcminutes:0.#}'"
                : $"{degrees:0}°";
        }

        /// <summary>
        /// Both values are required, and each is rounded to one decimal. Example: 51.48 and 7.03
        /// give "51.5, 7".
        /// </summary>
        private static string FormatApproxCoordinatePair(double? latitude, double? longitude)
        {
            if (!latitude.HasValue || !longitude.HasValue)
            {
                return "-";
            }

            return $"{latitude.Value:0.#}, {longitude.Value:0.#}";
        }

        /// <summary>
        /// A stored Bortle class takes precedence, so 4 gives "B4". Otherwise the class is derived
        /// from the sky-quality value, and the "~" prefix marks it as derived.
        /// </summary>
        private static string FormatObservatoryBortle(CommunityTargetDto target)
        {
            if (target.OwnerObservatoryBortleClass.HasValue)
            {
                return $"B{target.OwnerObservatoryBortleClass.Value}";
            }

            if (target.OwnerObservatorySkyQualityMpsas.HasValue)
            {
                return $"~B{ObservatorySkyQualityHelper.DeriveBortleClassFromSkyQuality(target.OwnerObservatorySkyQualityMpsas.Value)}";
            }

            return "-";
        }

        /// <summary>
        /// All four pixel bounds must be present. Matching min and max dimensions give a single
        /// size such as "6248x4176 px". Otherwise the result is a "min-max" range with both
        /// dimensions on each side.
        /// </summary>
        private static string FormatResolution(CommunityTargetDto target)
        {
            if (!target.MinCameraPixelWidth.HasValue
                || !target.MaxCameraPixelWidth.HasValue
                || !target.MinCameraPixelHeight.HasValue
                || !target.MaxCameraPixelHeight.HasValue)
            {
                return "-";
            }

            return (target.MinCameraPixelWidth == target.MaxCameraPixelWidth
                    && target.MinCameraPixelHeight == target.MaxCameraPixelHeight)
                ? $"{target.MaxCameraPixelWidth.Value:0}x{target.MaxCameraPixelHeight.Value:0} px"
                : $"{target.MinCameraPixelWidth.Value:0}x{target.MinCameraPixelHeight.Value:0}-{target.MaxCameraPixelWidth.Value:0}x{target.MaxCameraPixelHeight.Value:0} px";
        }

        /// <summary>
        /// Only PublicTarget is relabelled. Every other state shows its enum member name.
        /// </summary>
        private static string GetVisibilityLabel(CommunityTargetVisibilityState visibilityState)
        {
            return visibilityState == CommunityTargetVisibilityState.PublicTarget
                ? "Public"
                : visibilityState.ToString();
        }

        /// <summary>
        /// Looks up by the stored id and gives null when no loaded observatory matches. The
        /// equipment lookup below works the same way.
        /// </summary>
        private ObservatoryDto? SelectedPlanningObservatory => _planningObservatories.FirstOrDefault(o => o.Id == _planningObservatoryId);

        private EquipmentDto? SelectedFramingCompareEquipment => _framingCompareEquipment.FirstOrDefault(e => e.Id == _framingCompareEquipmentId);

        private bool IsDetailsWorkspaceActive =>
            _activeWorkspaceTab == CommunityTargetDetailWorkspaceTab.Details;

        private bool IsPlanningWorkspaceActive =>
            _activeWorkspaceTab == CommunityTargetDetailWorkspaceTab.PlanningAndFraming;

        private bool IsCollaborationWorkspaceActive =>
            _activeWorkspaceTab == CommunityTargetDetailWorkspaceTab.Collaboration;

        private bool IsDiscussWorkspaceActive =>
            _activeWorkspaceTab == CommunityTargetDetailWorkspaceTab.Discuss;

        private bool IsCollaborationProgressTabActive =>
            _activeCollaborationProjectTab == CollaborationProjectWorkspaceTab.Progress;

        private bool IsCollaborationMembersTabActive =>
            _activeCollaborationProjectTab == CollaborationProjectWorkspaceTab.MembersAndChat;

        private bool IsCollaborationFovTabActive =>
            _activeCollaborationProjectTab == CollaborationProjectWorkspaceTab.Fov;

        /// <summary>
        /// Needs a loaded project, and either the right to manage project settings or
        /// accepted-partner status.
        /// </summary>
        private bool HasFullCollaborationWorkspaceAccess()
        {
            var project = _detail?.CollaborationProject;
            return project != null && (CanManageProjectSettings || project.IsAcceptedPartner);
        }

        /// <summary>
        /// The _detail! access cannot fail here, because a non-null project implies that _detail is
        /// loaded. Preferences are shown only to a non-owner who may apply, and only when the text
        /// is not blank.
        /// </summary>
        private bool ShouldShowPartnerPreferencesForApplicant()
        {
            var project = _detail?.CollaborationProject;
            return project != null
                   && !_detail!.Target.IsOwnedByCurrentUser
                   && project.CanApply
                   && !string.IsNullOrWhiteSpace(project.PartnerPreferences);
        }

        /// <summary>
        /// Gives null when no client configuration is chosen in the editor, or when the chosen id
        /// is not among the loaded options. The configuration property below applies the same rule
        /// to the configurations list.
        /// </summary>
        private ApplicationClientOption? SelectedApplicationClientOption
        {
            get
            {
                if (!_collaborationApplicationEditor.ClientConfigurationId.HasValue)
                {
                    return null;
                }

                return _applicationClientOptions.FirstOrDefault(option => option.ClientConfigurationId == _collaborationApplicationEditor.ClientConfigurationId.Value);
            }
        }

        private ClientConfigurationDto? SelectedApplicationClientConfiguration
        {
            get
            {
                if (!_collaborationApplicationEditor.ClientConfigurationId.HasValue)
                {
                    return null;
                }

                return _applicationClientConfigurations.FirstOrDefault(config => config.Id == _collaborationApplicationEditor.ClientConfigurationId.Value);
            }
        }

        /// <summary>
        /// As a computed property, this rebuilds the snapshot on every read. The same holds for
        /// PlanningDeepSkyObject when _detail is loaded.
        /// </summary>
        private ApplicantRigSnapshot ApplicationPreviewSnapshot => BuildApplicationPreviewSnapshot();

        private DeepSkyObjectDto? PlanningDeepSkyObject => _detail == null ? null : BuildCommunityDeepSkyObject(_detail.Target);

        /// <summary>
        /// Each of width, height, pixel size and focal length prefers the minimum and falls back to
        /// the maximum. All four must be positive, and a missing value counts as 0.
        /// </summary>
        private bool CanBuildOwnerFramingTarget()
        {
            if (_detail == null)
            {
                return false;
            }

            var width = _detail.Target.MinCameraPixelWidth ?? _detail.Target.MaxCameraPixelWidth;
            var height = _detail.Target.MinCameraPixelHeight ?? _detail.Target.MaxCameraPixelHeight;
            var pixelSize = _detail.Target.MinPixelSizeMicrons ?? _detail.Target.MaxPixelSizeMicrons;
            var focal = _detail.Target.MinFocalLengthMm ?? _detail.Target.MaxFocalLengthMm;
            return width.GetValueOrDefault() > 0
                && height.GetValueOrDefault() > 0
                && pixelSize.GetValueOrDefault() > 0
                && focal.GetValueOrDefault() > 0;
        }

        private Guid GetOwnerFramingEquipmentId() => _syntheticOwnerEquipmentId;

        /// <summary>
        /// RightAscension is treated as hours and multiplied by 15 to get degrees before
        /// formatting. Example: 5.5 becomes 82.5.
        /// </summary>
        private string GetFormattedRightAscension() => _detail == null
            ? "--"
            : CoordinateHelper.FormatRa(_detail.Target.RightAscension * 15d, CoordinateFormat.DegreesMinutesSecondsDetailed);

        private string GetFormattedDeclination() => _detail == null
            ? "--"
            : CoordinateHelper.FormatDec(_detail.Target.Declination, CoordinateFormat.DegreesMinutesSecondsDetailed);

        /// <summary>
        /// A negative template value means automatic. Example: -1 gives "Auto" and 0 gives "0".
        /// </summary>
        private static string FormatTemplateValue(int value) => value < 0 ? "Auto" : value.ToString();

        /// <summary>
        /// The camera name and telescope summary are used first, joined by a bullet. The camera
        /// name counts only for catalog entries. The numeric fallback runs only when neither is
        /// available.
        /// </summary>
        private string GetOwnerSetupSummary()
        {
            if (_detail == null)
            {
                return "-";
            }

            var parts = new List<string>();

            if (_detail.Target.OwnerCameraIsCatalogEntry && !string.IsNullOrWhiteSpace(_detail.Target.OwnerCameraName))
            {
                parts.Add(_detail.Target.OwnerCameraName!);
            }

            var telescopeSummary = GetOwnerTelescopeSummary();
            if (!string.IsNullOrWhiteSpace(telescopeSummary))
            {
                parts.Add(telescopeSummary);
            }

            if (parts.Count > 0)
            {
                return string.Join(" • ", parts);
            }

            // The fallback keeps whichever of focal range, pixel-size range and resolution are not
            // "-". Example: only focal 400-800 present gives "400-800 mm".
            var fallbackParts = new List<string>();
            var opticsSummary = FormatRange(_detail.Target.MinFocalLengthMm, _detail.Target.MaxFocalLengthMm, "mm");
            if (opticsSummary != "-")
            {
                fallbackParts.Add(opticsSummary);
            }

            var sensorSummary = FormatRange(_detail.Target.MinPixelSizeMicrons, _detail.Target.MaxPixelSizeMicrons, "um");
            if (sensorSummary != "-")
            {
                fallbackParts.Add(sensorSummary);
            }

            var resolution = FormatResolution(_detail.Target);
            if (resolution != "-")
            {
                fallbackParts.Add(resolution);
            }

            return fallbackParts.Count == 0 ? "-" : string.Join(" • ", fallbackParts);
        }

        /// <summary>
        /// Comments and AstroBin links are counted together, and a missing detail counts as 0.
        /// </summary>
        private int GetDiscussItemCount()
        {
            return (_detail?.Target.CommentCount ?? 0) + (_detail?.Target.AstroBinLinkCount ?? 0);
        }

        private void ToggleMobileOverviewRigExpanded()
        {
            _mobileOverviewRigExpanded = !_mobileOverviewRigExpanded;
        }

        /// <summary>
        /// A collaboration request falls back to Details when collaboration features are
        /// unavailable, before the tab is stored.
        /// </summary>
        private async Task SetWorkspaceTabAsync(CommunityTargetDetailWorkspaceTab tab)
        {
            if (tab == CommunityTargetDetailWorkspaceTab.Collaboration && !CanUseCommunityCollaborationFeatures)
            {
                tab = CommunityTargetDetailWorkspaceTab.Details;
            }

            // Leaving collaboration restores the FOV overlay and clears the interactive-ready
            // flag, so the atlas is prepared again on the next visit.
            if (_activeWorkspaceTab == CommunityTargetDetailWorkspaceTab.Collaboration
                && tab != CommunityTargetDetailWorkspaceTab.Collaboration)
            {
                RestoreCollaborationFovOverlayState();
                _isCollaborationFovSkyAtlasInteractiveReady = false;
            }

            _activeWorkspaceTab = tab;
            if (tab == CommunityTargetDetailWorkspaceTab.PlanningAndFraming)
            {
                // The load is deliberately not awaited. The target method yields first, so this
                // method reaches the re-render below before any loading work runs.
                _ = EnsurePlanningAndFramingAsync();
            }
            else if (tab == CommunityTargetDetailWorkspaceTab.Collaboration)
            {
                // The settings panel is reopened every time the collaboration tab is entered.
                _collaborationSettingsExpanded = true;
                _ = EnsureCollaborationWorkspaceAsync();
            }

            await InvokeAsync(StateHasChanged);
        }

        private async Task SetCollaborationProjectTabAsync(CollaborationProjectWorkspaceTab tab)
        {
            // Leaving the FOV sub-tab resets the overlay and the atlas-ready flag, mirroring the
            // main-tab switch.
            if (_activeCollaborationProjectTab == CollaborationProjectWorkspaceTab.Fov
                && tab != CollaborationProjectWorkspaceTab.Fov)
            {
                RestoreCollaborationFovOverlayState();
                _isCollaborationFovSkyAtlasInteractiveReady = false;
            }

            _activeCollaborationProjectTab = tab;
            // The comparison panel's expanded flag simply follows whether the FOV sub-tab is
            // active.
            _fovComparisonExpanded = tab == CollaborationProjectWorkspaceTab.Fov;
            // Chat loads lazily, only when its panel is expanded, it is not yet loaded, no load is
            // in progress, and the project grants access to the dedicated chat.
            if (tab == CollaborationProjectWorkspaceTab.MembersAndChat
                && _projectChatExpanded
                && _projectChat is null
                && !_isProjectChatLoading
                && _detail?.CollaborationProject?.CanAccessDedicatedChat == true)
            {
                await TryLoadProjectChatAsync();
            }
            else if (tab == CollaborationProjectWorkspaceTab.Fov)
            {
                EnsureFovComparisonSelection();
                await ApplyCollaborationFovComparisonAtlasAsync();
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// An explicit Workspace parameter wins. In modal mode the query-string value is ignored,
        /// so the result can be null.
        /// </summary>
        private string? GetRequestedWorkspaceKey()
        {
            if (!string.IsNullOrWhiteSpace(Workspace))
            {
                return Workspace;
            }

            return IsModalMode ? null : WorkspaceQuery;
        }

        /// <summary>
        /// Keys are matched ignoring case. Both "framing" and "planning" open the combined tab, and
        /// four aliases open Discuss. Null or unknown keys give Details, and so does
        /// "collaboration" when the feature is unavailable.
        /// </summary>
        private CommunityTargetDetailWorkspaceTab ResolveInitialWorkspaceTab(string? requestedWorkspace)
        {
            if (string.Equals(requestedWorkspace, "framing", StringComparison.OrdinalIgnoreCase)
                || string.Equals(requestedWorkspace, "planning", StringComparison.OrdinalIgnoreCase))
            {
                return CommunityTargetDetailWorkspaceTab.PlanningAndFraming;
            }

            if (string.Equals(requestedWorkspace, "collaboration", StringComparison.OrdinalIgnoreCase))
            {
                return CanUseCommunityCollaborationFeatures
                    ? CommunityTargetDetailWorkspaceTab.Collaboration
                    : CommunityTargetDetailWorkspaceTab.Details;
            }

            if (string.Equals(requestedWorkspace, "discuss", StringComparison.OrdinalIgnoreCase)
                || string.Equals(requestedWorkspace, "discussion", StringComparison.OrdinalIgnoreCase)
                || string.Equals(requestedWorkspace, "comments", StringComparison.OrdinalIgnoreCase)
                || string.Equals(requestedWorkspace, "images", StringComparison.OrdinalIgnoreCase))
            {
                return CommunityTargetDetailWorkspaceTab.Discuss;
            }

            return CommunityTargetDetailWorkspaceTab.Details;
        }

        /// <summary>
        /// Nothing happens without a loaded detail. Otherwise the project is stored, the section is
        /// marked as loaded, and the editors and FOV selection are synced before deciding what to
        /// load.
        /// </summary>
        private async Task ApplyCollaborationProjectAsync(CommunityTargetCollaborationProjectDto? project)
        {
            if (_detail == null)
            {
                return;
            }

            _detail.CollaborationProject = project;
            _hasLoadedCollaborationSection = true;
            _fovComparisonExpanded = IsCollaborationFovTabActive;
            SyncCollaborationEditors();
            SyncReviewEditor();
            EnsureFovComparisonSelection();
            // With the FOV tab active, the atlas update is queued through InvokeAsync without
            // being awaited. A null project makes the "< 2" comparison false, so the overlay is
            // then left as it is.
            if (_fovComparisonExpanded)
            {
                _ = InvokeAsync(ApplyCollaborationFovComparisonAtlasAsync);
            }
            else if (project?.ContributionSummary.Count < 2)
            {
                RestoreCollaborationFovOverlayState();
            }

            // Owners load their collaboration circles. Non-owners who may apply load their client
            // options instead.
            if (_detail.Target.IsOwnedByCurrentUser)
            {
                _ = EnsureOwnedCollaborationCirclesLoadedAsync();
            }

            if (!_detail.Target.IsOwnedByCurrentUser
                && project?.CanApply == true)
            {
                _ = EnsureApplicationClientOptionsLoadedAsync();
            }

            // With chat access, chat loads only if its panel is expanded. Without access, any
            // loaded chat and draft reply are cleared.
            if (project?.CanAccessDedicatedChat == true)
            {
                if (_projectChatExpanded)
                {
                    await TryLoadProjectChatAsync();
                }
            }
            else
            {
                _projectChat = null;
                _projectChatReplyBody = null;
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Skipped when no detail is loaded or a collaboration load is already running.
        /// </summary>
        private async Task RefreshCollaborationWorkspaceAsync()
        {
            if (_detail is null || _isCollaborationLoading)
            {
                return;
            }

            // Clears messages, chat, circles, client data, preview caches and loading flags. The
            // section-loaded flag is reset last, so the following call finds the section marked as
            // not loaded.
            _error = null;
            _success = null;
            _projectChat = null;
            _projectChatReplyBody = null;
            _ownedCollaborationCircles.Clear();
            _hasLoadedOwnedCollaborationCircles = false;
            _isOwnedCollaborationCirclesLoading = false;
            _applicationClientConfigurations.Clear();
            _applicationClientLicenses.Clear();
            _applicationClientOptions.Clear();
            _applicationPreviewEquipmentCache.Clear();
            _applicationPreviewObservatoryCache.Clear();
            _selectedApplicationPreviewEquipment = null;
            _selectedApplicationPreviewObservatory = null;
            _hasLoadedApplicationClientOptions = false;
            _isApplicationClientOptionsLoading = false;
            _isApplicationPreviewContextLoading = false;
            _hasLoadedCollaborationSection = false;
            await EnsureCollaborationSectionLoadedAsync();
        }

        private async Task EnsurePlanningAndFramingAsync()
        {
            // Yielding lets the caller that discarded this task finish and render first. Disposal
            // is then checked, since the component may have gone away in the meantime.
            await Task.Yield();

            if (_isDisposed || _detail == null)
            {
                return;
            }

            await EnsurePlanningContextAsync(true);
            await EnsureFramingContextAsync();
            // The refresh flag is raised only after both the planning and framing contexts have
            // been awaited.
            _pendingFramingAtlasRefresh = true;

            // Disposal is checked again because the awaited loads may outlast the component.
            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task EnsureCollaborationWorkspaceAsync()
        {
            await Task.Yield();

            if (_isDisposed || _detail == null)
            {
                return;
            }

            await EnsureCollaborationSectionLoadedAsync();

            // The atlas is applied only if the FOV sub-tab is still active once loading has
            // finished.
            if (_isDisposed || !IsCollaborationFovTabActive)
            {
                return;
            }

            _fovComparisonExpanded = true;
            await ApplyCollaborationFovComparisonAtlasAsync();
            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private string GetWorkspaceTabButtonClass(CommunityTargetDetailWorkspaceTab tab)
        {
            // Returns the filled primary style for the active tab and the outlined style for the
            // others.
            return _activeWorkspaceTab == tab
                ? "am-primary-btn inline-flex items-center justify-center gap-2 rounded-full px-3 py-2 text-[13px] font-medium shadow-sm sm:px-4 sm:text-sm"
                : "am-primary-hover-border am-primary-hover-text inline-flex items-center justify-center gap-2 rounded-full border border-slate-200 bg-white px-3 py-2 text-[13px] font-medium text-slate-600 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-300 sm:px-4 sm:text-sm";
        }

        private string GetCollaborationProjectTabButtonClass(CollaborationProjectWorkspaceTab tab)
        {
            return _activeCollaborationProjectTab == tab
                ? "inline-flex items-center gap-2 rounded-full bg-slate-900 px-4 py-2 text-sm font-semibold text-white shadow-sm dark:bg-white dark:text-slate-900"
                : "inline-flex items-center gap-2 rounded-full border border-slate-200 bg-white px-4 py-2 text-sm font-medium text-slate-600 hover:bg-slate-50 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-300 dark:hover:bg-slate-800";
        }

        /// <summary>
        /// Unread counts from a loaded chat take precedence over the project summary. A pending
        /// invite adds 1, and managers add one per application they can decide on. Example: 3
        /// unread, an open invite and 2 decidable applications give 6.
        /// </summary>
        private int GetMembersAndChatAttentionCount()
        {
            var project = _detail?.CollaborationProject;
            if (project is null)
            {
                return 0;
            }

            var count = (_projectChat?.UnreadCount ?? project.ProjectChatSummary?.UnreadCount ?? 0);
            if (project.CanRespondToInvite)
            {
                count++;
            }

            if (CanManageProjectSettings)
            {
                count += project.Applications.Count(application => application.CanDecide);
            }

            return count;
        }

        private bool HasMembersAndChatAttention()
        {
            return GetMembersAndChatAttentionCount() > 0;
        }

        /// <summary>
        /// Combines the telescope name with compact optics, leaving out whichever is missing. If
        /// both are missing it returns an empty string rather than "-", so GetOwnerSetupSummary can
        /// test it for blank.
        /// </summary>
        private string GetOwnerTelescopeSummary()
        {
            if (_detail == null)
            {
                return string.Empty;
            }

            var make = _detail.Target.OwnerTelescopeName;
            var opticsSummary = FormatOpticsCompact(
                _detail.Target.MinApertureMm,
                _detail.Target.MaxApertureMm,
                _detail.Target.MinFocalLengthMm,
                _detail.Target.MaxFocalLengthMm);

            return string.IsNullOrWhiteSpace(make)
                ? (opticsSummary == "-" ? string.Empty : opticsSummary)
                : opticsSummary == "-"
                    ? make
                    : make + " " + opticsSummary;
        }

        /// <summary>
        /// A missing value prints as "0.0°" rather than "-".
        /// </summary>
        private static string FormatNullableDegrees(double? value)
        {
            return value.HasValue ? $"{value.Value:0.0}°" : "0.0°";
        }

        /// <summary>
        /// Each pair is first reduced to a single value. Example: aperture 80 and focal length 480
        /// give "80/480mm", and focal length alone gives "480mm".
        /// </summary>
        private static string FormatOpticsCompact(double? minAperture, double? maxAperture, double? minFocalLength, double? maxFocalLength)
        {
            var aperture = ResolveSingleValue(minAperture, maxAperture);
            var focalLength = ResolveSingleValue(minFocalLength, maxFocalLength);
            if (aperture.HasValue && focalLength.HasValue)
            {
                return $"{aperture.Value:0.##}/{focalLength.Value:0.##}mm";
            }

            if (focalLength.HasValue)
            {
                return $"{focalLength.Value:0.##}mm";
            }

            if (aperture.HasValue)
            {
                return $"{aperture.Value:0.##}mm";
            }

            return "-";
        }

        /// <summary>
        /// Both dimensions must resolve to give "width x height". Otherwise only the width range is
        /// formatted and the height is dropped.
        /// </summary>
        private static string FormatFovDimensions(double? minWidthArcmin, double? maxWidthArcmin, double? minHeightArcmin, double? maxHeightArcmin)
        {
            var width = ResolveSingleValue(minWidthArcmin, maxWidthArcmin);
            var height = ResolveSingleValue(minHeightArcmin, maxHeightArcmin);
            if (width.HasValue && height.HasValue)
            {
                return FormatDegreesOrArcminutes(width.Value) + " x " + FormatDegreesOrArcminutes(height.Value);
            }

            return FormatArcminuteRange(minWidthArcmin, maxWidthArcmin);
        }

        /// <summary>
        /// One degree or more prints as degrees with two decimals, so 90 gives "1.50°". Smaller
        /// values stay in arcminutes, so 45 gives "45'".
        /// </summary>
        private static string FormatDegreesOrArcminutes(double arcminutes)
        {
            var degrees = arcminutes / 60d;
            return degrees >= 1
                ? $"{degrees:0.00}°"
                : $"{arcminutes:0.##}'";
        }

        /// <summary>
        /// Bounds within 0.001 of each other return the maximum, and differing bounds return the
        /// midpoint, so 400 and 800 give 600. A single present bound is returned as is, and two
        /// nulls give null.
        /// </summary>
        private static double? ResolveSingleValue(double? min, double? max)
        {
            if (min.HasValue && max.HasValue)
            {
                return Math.Abs(min.Value - max.Value) < 0.001
                    ? max.Value
                    : (min.Value + max.Value) / 2d;
            }

            return max ?? min;
        }

        /// <summary>
        /// Panel counts are raised to at least 1. Example: 3, 2 and 15 give "3x2 @ 15% overlap",
        /// while FormatMosaicSummary below gives "3 x 2 @ 15%".
        /// </summary>
        private static string GetFramingMosaicSummary(bool isMosaic, int panelsX, int panelsY, double overlapPercent)
        {
            if (!isMosaic)
            {
                return "Single frame";
            }

            return $"{Math.Max(1, panelsX)}x{Math.Max(1, panelsY)} @ {overlapPercent:0}% overlap";
        }

        private static string FormatMosaicSummary(bool isMosaic, int panelsX, int panelsY, double overlapPercent)
        {
            return !isMosaic
                ? "Single frame"
                : $"{Math.Max(1, panelsX)} x {Math.Max(1, panelsY)} @ {overlapPercent:0}%";
        }

        /// <summary>
        /// A missing, zero or negative overlap becomes 10, and the result is clamped to 0..95.
        /// Example: 120 gives 95.
        /// </summary>
        private double GetPreferredMosaicOverlapPercent()
        {
            var overlap = _detail?.Target.MosaicOverlapPercent ?? 0;
            return Math.Clamp(overlap > 0 ? overlap : 10, 0, 95);
        }
    }
}
