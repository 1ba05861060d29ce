/*
 * Holds the component's per-instance state and the private view-model types used across its other
 * parts. Plain fields keep loaded lists, editor models, lookup caches, UI toggles and paging.
 * Random Guids and a random element id set per instance keep generated identifiers apart between
 * instances. The nested classes are mostly init-only snapshots and options, with mutable row
 * models for the imaging plan. A few expression-bodied members compare stored selections with
 * incoming DTOs, and one builds goal options from `_detail` on every read.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// A positional record, so two options with the same user id and label compare equal by value,
    /// not by reference.
    /// </summary>
    private sealed record SharedCaptureContributorOption(
        Guid UserId,
        string Label);

    private List<CommunityTargetCollaborationCircleDto> _ownedCollaborationCircles = new();
    private List<ObservatoryDto> _collaborationAssignmentObservatories = new();
    private List<EquipmentDto> _collaborationAssignmentEquipment = new();
    /// <summary>
    /// A set, so adding a circle id that is already selected leaves a single entry; readonly fixes
    /// the reference while members change in place.
    /// </summary>
    private readonly HashSet<Guid> _selectedAllowedCircleIds = new();
    /// <summary>
    /// Holds at most one draft string per Guid key; writing through the indexer with an existing
    /// key replaces the earlier draft.
    /// </summary>
    private readonly Dictionary<Guid, string> _replyDrafts = new();
    /// <summary>
    /// Starts true, so any read before code clears it sees the loading state.
    /// </summary>
    private bool _isLoading = true;
    private List<CommunityPublicUserLookupDto> _mentionSuggestions = new();
    /// <summary>
    /// Stays at -1, outside any valid string index, when no mention range is stored; it pairs with
    /// the end index below.
    /// </summary>
    private int _mentionReplaceStart = -1;
    private int _mentionReplaceEnd = -1;
    /// <summary>
    /// Readonly, so this list keeps its identity and is only changed in place, unlike the
    /// reassignable list on the next line.
    /// </summary>
    private readonly List<IntegrationPreviewDto> _allCloudIntegrationPreviews = new();
    private List<IntegrationPreviewDto> _availableCloudIntegrationPreviews = new();
    private bool _publishCloudIntegrationPreviewAsPreferred = true;
    /// <summary>
    /// The partner count starts at 1 rather than the int default of 0.
    /// </summary>
    private CommunityTargetCollaborationProjectUpsertDto _collaborationProjectEditor = new() { DesiredPartnerCount = 1 };
    private CommunityTargetCollaborationApplicationUpsertDto _collaborationApplicationEditor = new();
    private List<ClientConfigurationDto> _applicationClientConfigurations = new();
    private List<ClientLicenseDto> _applicationClientLicenses = new();
    private List<ApplicationClientOption> _applicationClientOptions = new();
    /// <summary>
    /// Lookup caches keyed by Guid, so each id maps to one stored DTO and a repeated key overwrites
    /// the earlier entry.
    /// </summary>
    private readonly Dictionary<Guid, EquipmentDto> _applicationPreviewEquipmentCache = new();
    private readonly Dictionary<Guid, ObservatoryDto> _applicationPreviewObservatoryCache = new();
    private List<CommunityPublicUserLookupDto> _projectInviteSuggestions = new();
    /// <summary>
    /// The review rating starts at 5 rather than 0.
    /// </summary>
    private int _collaborationReviewRating = 5;
    private bool _commentsExpanded = true;
    /// <summary>
    /// Page numbering starts at 1, not 0.
    /// </summary>
    private int _imagingPlanCurrentPage = 1;
    private bool _contributionSummaryExpanded = true;
    private bool _sharedCapturesExpanded = true;
    private bool _applicationsAndPartnersExpanded = true;
    private string _deleteCommentConfirmText = string.Empty;
    private List<ObservatoryDto> _planningObservatories = new();
    private readonly List<CollaborationLinkableTargetOption> _linkableScheduledTargetOptions = new();
    /// <summary>
    /// Each of these ids is a fresh random Guid per component instance, so two instances never
    /// share one and, in practice, none equals a stored equipment id.
    /// </summary>
    private readonly Guid _syntheticOwnerEquipmentId = Guid.NewGuid();
    private readonly Guid _applicationFramingOwnerEquipmentId = Guid.NewGuid();
    /// <summary>
    /// Snapshots keyed by equipment id; one map per view keeps the saved overlay settings of one
    /// view from overwriting those of another.
    /// </summary>
    private readonly Dictionary<Guid, EquipmentOverlaySnapshot> _framingEquipmentSnapshots = new();
    private readonly Dictionary<Guid, EquipmentOverlaySnapshot> _applicationFramingEquipmentSnapshots = new();
    private List<EquipmentDto> _framingCompareEquipment = new();
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own element
    /// id, for example community-target-detail-scroll- followed by those digits.
    /// </summary>
    private readonly string _modalScrollContainerId = $"community-target-detail-scroll-{Guid.NewGuid():N}";
    private readonly Guid _applicationReviewOwnerEquipmentId = Guid.NewGuid();
    private readonly Dictionary<Guid, EquipmentOverlaySnapshot> _applicationReviewFramingEquipmentSnapshots = new();
    private readonly Dictionary<Guid, EquipmentOverlaySnapshot> _collaborationFovEquipmentSnapshots = new();
    private readonly Guid _collaborationFovLeftEquipmentId = Guid.NewGuid();
    private readonly Guid _collaborationFovRightEquipmentId = Guid.NewGuid();
    /// <summary>
    /// The status filter is a string; it starts as "all".
    /// </summary>
    private string _sharedCaptureStatusFilter = "all";

    /// <summary>
    /// Init-only properties, so a snapshot cannot change after creation; it records overlay look,
    /// locked position and mosaic layout together.
    /// </summary>
    private sealed class EquipmentOverlaySnapshot
    {
        public bool ShowAsOverlay { get; init; }
        public bool IsOverlayVisible { get; init; }
        public string? OverlayColor { get; init; }
        public double OverlayRotationDegrees { get; init; }
        public bool IsPositionLocked { get; init; }
        public double LockedRA { get; init; }
        public double LockedDec { get; init; }
        public bool EnableMosaic { get; init; }
        public int MosaicPanelsX { get; init; }
        public int MosaicPanelsY { get; init; }
        public double MosaicOverlapPercent { get; init; }
        public bool MosaicUseRotator { get; init; }
    }

    /// <summary>
    /// SetupSummary is computed on each read, so it joins observatory and equipment names with a
    /// bullet, such as "North • Refractor".
    /// </summary>
    private sealed class CollaborationLinkableTargetOption
    {
        public Guid ScheduledTargetId { get; init; }
        public Guid ObservatoryId { get; init; }
        public Guid EquipmentId { get; init; }
        public string DisplayName { get; init; } = string.Empty;
        public string ObservatoryName { get; init; } = string.Empty;
        public string EquipmentName { get; init; } = string.Empty;
        public string CoordinateSummary { get; init; } = string.Empty;
        public string StatusLabel { get; init; } = string.Empty;
        public string SetupSummary => $"{ObservatoryName} • {EquipmentName}";
    }

    /// <summary>
    /// Matches on the client configuration id alone; the license id and names play no part in the
    /// test.
    /// </summary>
    private bool IsClientOptionSelected(ApplicationClientOption option)
        => option.ClientConfigurationId == _collaborationApplicationEditor.ClientConfigurationId;

    /// <summary>
    /// DisplayName returns ClientName unchanged, so both always show the same text.
    /// </summary>
    private sealed class ApplicationClientOption
    {
        public Guid ClientConfigurationId { get; init; }
        public Guid ClientLicenseId { get; init; }
        public string ClientName { get; init; } = string.Empty;
        public string? ImagingSoftware { get; init; }
        public string ObservatoryName { get; init; } = string.Empty;
        public string EquipmentName { get; init; } = string.Empty;
        public string? DefaultSchedulerConfigurationName { get; init; }
        public string DisplayName => ClientName;
        public string SetupSummary => $"{ObservatoryName} • {EquipmentName}";
    }

    /// <summary>
    /// Nullable members mark values that may be absent; the non-nullable rotation, mosaic and
    /// field-of-view members default to 0 or false when not set.
    /// </summary>
    private sealed class ApplicantRigSnapshot
    {
        public double? RightAscension { get; init; }
        public double? Declination { get; init; }
        public string? ImagingSoftware { get; init; }
        public string? SchedulerConfigurationName { get; init; }
        public string? CameraName { get; init; }
        public string? TelescopeName { get; init; }
        public double? TelescopeApertureMm { get; init; }
        public double? TelescopeFocalLengthMm { get; init; }
        public double? BarlowReducer { get; init; }
        public double? CameraPixelSizeMicrons { get; init; }
        public int? CameraPixelWidth { get; init; }
        public int? CameraPixelHeight { get; init; }
        public double? ObservatoryLatitude { get; init; }
        public double? ObservatoryLongitude { get; init; }
        public int? ObservatoryBortleClass { get; init; }
        public double? ObservatorySkyQualityMpsas { get; init; }
        public bool HasRotator { get; init; }
        public double RotationDegrees { get; init; }
        public bool IsMosaic { get; init; }
        public int MosaicPanelsX { get; init; }
        public int MosaicPanelsY { get; init; }
        public double MosaicOverlapPercent { get; init; }
        public bool MosaicUsesRotator { get; init; }
        public double FrameFovWidthArcmin { get; init; }
        public double FrameFovHeightArcmin { get; init; }
    }

    /// <summary>
    /// Pairs a goal id with its display text and a preview count for one selectable entry.
    /// </summary>
    private sealed class CloudIntegrationPreviewGoalOption
    {
        public Guid Id { get; init; }
        public string DisplayText { get; init; } = string.Empty;
        public int PreviewCount { get; init; }
    }

    /// <summary>
    /// Query is required, so the object initializer must set it; the replace bounds default to 0 if
    /// left out.
    /// </summary>
    private sealed class MentionContextResult
    {
        public required string Query { get; init; }
        public int ReplaceStart { get; init; }
        public int ReplaceEnd { get; init; }
    }

    /// <summary>
    /// Unlike the snapshots, these plan models use public setters, so their totals can be assigned
    /// after construction; MinGradeBand starts as "E".
    /// </summary>
    private sealed class CollaborationImagingPlanSliceViewModel
    {
        public Guid GoalAssignmentId { get; set; }
        public int? PanelNumber { get; set; }
        public string FilterName { get; set; } = string.Empty;
        public string CanonicalFilterName { get; set; } = string.Empty;
        public int ExposureTimeSeconds { get; set; }
        public string MinGradeBand { get; set; } = "E";
        public int GoalExposureCount { get; set; }
        public double PlannedExposureTotalSeconds { get; set; }
        public int CompletedExposures { get; set; }
        public double CurrentExposureTotalSeconds { get; set; }
        public string ContributorKey { get; set; } = string.Empty;
        public string ContributorLabel { get; set; } = string.Empty;
        public string? ContributorSecondaryLabel { get; set; }
    }

    /// <summary>
    /// CompletionPercent is stored as a value, not derived from the exposure fields inside this
    /// class.
    /// </summary>
    private sealed class CollaborationImagingPlanContributorViewModel
    {
        public string ContributorKey { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public string? SecondaryLabel { get; set; }
        public int GoalExposureCount { get; set; }
        public double PlannedExposureTotalSeconds { get; set; }
        public int CompletedExposures { get; set; }
        public double CurrentExposureTotalSeconds { get; set; }
        public double CompletionPercent { get; set; }
    }

    /// <summary>
    /// Each row starts with an empty, non-null contributor list, so code can add to it without a
    /// null check.
    /// </summary>
    private sealed class CollaborationImagingPlanRowViewModel
    {
        public int? PanelNumber { get; set; }
        public string FilterName { get; set; } = string.Empty;
        public int ExposureTimeSeconds { get; set; }
        public string MinGradeBand { get; set; } = "E";
        public int GoalExposureCount { get; set; }
        public double PlannedExposureTotalSeconds { get; set; }
        public int CompletedExposures { get; set; }
        public double CurrentExposureTotalSeconds { get; set; }
        public double CompletionPercent { get; set; }
        public List<CollaborationImagingPlanContributorViewModel> Contributors { get; set; } = new();
    }

    /// <summary>
    /// Selected when the target's user id equals `_selectedReviewUserId`.
    /// </summary>
    private bool IsReviewTargetSelected(CommunityTargetCollaborationReviewTargetDto target)
        => target.UserId == _selectedReviewUserId;

    /// <summary>
    /// Both tests must hold: the review belongs to the current user and it reviews the selected
    /// user.
    /// </summary>
    private bool IsSelectedContributorReview(CommunityTargetCollaborationReviewDto review)
        => review.IsOwnedByCurrentUser && review.ReviewedUserId == _selectedReviewUserId;

    /// <summary>
    /// The null-conditional yields null when `_detail` is null, so the owner comparison is then
    /// made against null.
    /// </summary>
    private bool IsContributorOwner(CommunityTargetCollaborationContributionDto contributor)
        => contributor.UserId == _detail?.Target.OwnerUserId;

    /// <summary>
    /// Rebuilt on every read. When `_detail` is null the chain short-circuits and a new empty list
    /// is returned; otherwise each goal gives one option, so three goals give three options, each
    /// carrying its preview count.
    /// </summary>
    private List<CloudIntegrationPreviewGoalOption> ImagingGoalOptions
        => _detail?.ImagingGoals
            .Select(goal => new CloudIntegrationPreviewGoalOption
            {
                Id = goal.Id,
                DisplayText = GetCloudIntegrationGoalDisplayText(goal),
                PreviewCount = GetCloudIntegrationPreviewCountForGoal(goal.Id)
            })
            .ToList()
        ?? new();

}
