/*
 * Declares the state of a routed Blazor page for one community target. It holds nullable DTOs for
 * the loaded detail and collaboration hub, many boolean flags, nullable ids for current
 * selections, and element and child-component references. Four private enums name the choices for
 * mention targets, weblink input modes, project tabs and workspace tabs. The class declares only
 * fields, constants and enums, so its state begins at their initializers. Those are empty strings
 * for the comment and reply bodies, Open collaboration mode, FromUrl input mode, the Comment
 * mention target, and the zero member of each unassigned enum.
 */
using System.Collections.Concurrent;
using System.Security.Claims;
using Blazor.Model;
using Blazor.UI.RCL.Services;
using Cropper.Blazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Shared.Model.DTO.AstroBin;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.RichTextEditor;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

[Route("/targets/community/{CommunityTargetId:guid}")]
public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Holds all per-visit state for one community target, which the route selects by its GUID; a
    /// URL whose segment is not a GUID does not match this page.
    /// </summary>
    private CommunityTargetDetailDto? _detail;
    /// <summary>
    /// Nullable like the detail above, so both stay null until a value is assigned, and readers
    /// must handle the absent case.
    /// </summary>
    private CommunityTargetCollaborationHubDto? _collaborationHub;
    /// <summary>
    /// Maximum comment length in characters. As a const, its value is fixed at compile time and
    /// cannot change while the page runs.
    /// </summary>
    private const int CommentCharacterLimit = 4000;
    /// <summary>
    /// The two section ids are different fixed strings, so the comments and weblinks sections can
    /// be told apart by id.
    /// </summary>
    private const string CommentsSectionId = "community-target-comments";
    private const string WeblinksSectionId = "community-target-weblinks";
    /// <summary>
    /// A fixed text prefix; changing it alters every string built with it.
    /// </summary>
    private const string ApplicationRigSnapshotPrefix = "am-rig-snapshot:";
    /// <summary>
    /// Each loading flag here is an unassigned bool, so every one starts false when the component
    /// is constructed.
    /// </summary>
    private bool _isCollaborationLoading;
    private bool _isPlanningContextLoading;
    private bool _isPlanningImagingLoading;
    private bool _isPlanningPreviewHydrated;
    private bool _hasResolvedPlanningContext;
    private bool _isFramingContextLoading;
    private string? _errorMessage;
    private string? _successMessage;
    /// <summary>
    /// Starts as an empty string rather than null, so length and text operations on the body need
    /// no null check.
    /// </summary>
    private string _commentBody = string.Empty;
    /// <summary>
    /// ElementReference is a struct, so this and the other reference fields hold their default
    /// value until they are assigned.
    /// </summary>
    private ElementReference _commentEditorRef;
    private ElementReference _activeReplyEditorRef;
    private ElementReference _topGridLeftRef;
    private ElementReference _topGridAsideRef;
    private string? _mentionQuery;
    /// <summary>
    /// Starts at Comment even though a None member exists, so a fresh page already holds a mention
    /// target kind.
    /// </summary>
    private MentionTargetKind _mentionTargetKind = MentionTargetKind.Comment;
    private Guid? _mentionReplyCommentId;
    /// <summary>
    /// Both pending values are nullable, so null marks each as unset, and a cursor position of 0
    /// stays distinct from no position.
    /// </summary>
    private ElementReference? _pendingMentionCursorElement;
    private int? _pendingMentionCursorPosition;
    private ImageWeblinkInputMode _imageWeblinkInputMode = ImageWeblinkInputMode.FromUrl;
    private Guid? _editingAstroBinLinkId;
    /// <summary>
    /// The two URL inputs start as empty strings, while the preview URL below is nullable, so an
    /// absent preview is null rather than empty.
    /// </summary>
    private string _astroBinImageUrl = string.Empty;
    private string _imageReferenceUrl = string.Empty;
    private string? _imagePreviewUrl;
    private Guid? _selectedCloudIntegrationGoalId;
    private Guid? _selectedCloudIntegrationPreviewId;
    private string? _selectedCloudIntegrationPreviewImageUrl;
    private Guid? _selectedCloudIntegrationPreviewImageRequestId;
    private bool _isLoadingCloudIntegrationPreviews;
    private bool _isLoadingSelectedCloudIntegrationPreviewImage;
    private bool _isPublishingCloudIntegrationPreview;
    private bool _hasLoadedCloudIntegrationPreviews;
    private string? _cloudIntegrationPreviewTitleOverride;
    private string? _ownerDescription;
    private string? _invitedUserNamesText;
    private string _projectChatReplyBody = string.Empty;
    /// <summary>
    /// Unassigned, so it holds the zero value of CommunityTargetVisibilityState until it is set,
    /// unlike the collaboration mode below, which starts explicitly at Open.
    /// </summary>
    private CommunityTargetVisibilityState _ownerVisibilityState;
    private CommunityTargetCollaborationMode _ownerCollaborationMode = CommunityTargetCollaborationMode.Open;
    private EquipmentDto? _selectedApplicationPreviewEquipment;
    private ObservatoryDto? _selectedApplicationPreviewObservatory;
    private bool _isApplicationClientOptionsLoading;
    private bool _isApplicationPreviewContextLoading;
    private bool _hasLoadedApplicationClientOptions;
    private bool _isOwnedCollaborationCirclesLoading;
    private bool _hasLoadedOwnedCollaborationCircles;
    private CommunityGroupChatDto? _projectChat;
    private bool _isProjectChatLoading;
    private bool _projectChatExpanded;
    /// <summary>
    /// Starts at 0. The last-read time on the next line is nullable, so an unset time is null
    /// rather than a default DateTime.
    /// </summary>
    private int _projectChatUnreadDividerCount;
    private DateTime? _projectChatUnreadDividerLastReadAt;
    private bool _showProjectEditorDialog;
    private bool _isProjectEditorDialogOpen;
    private ElementReference _projectEditorDialogRef;
    private string? _projectEditorDialogError;
    private bool _showProjectInviteDialog;
    private bool _isProjectInviteDialogOpen;
    private bool _isSharingProjectInviteLink;
    private ElementReference _projectInviteDialogRef;
    private string? _projectInviteUserName;
    /// <summary>
    /// Unlike the nullable ids around it, this Guid is not nullable, so no selection reads as
    /// Guid.Empty rather than null.
    /// </summary>
    private Guid _selectedReviewUserId;
    private Guid? _activePartnerReviewUserId;
    private string? _collaborationReviewNote;
    private Guid? _activeReplyCommentId;
    private Guid? _collaborationAssignmentObservatoryId;
    private Guid? _collaborationAssignmentEquipmentId;
    private bool _isAssigningCollaborationSetup;
    private bool _followSettingsExpanded;
    private bool _collaborationSettingsExpanded;
    private bool _planningPreviewExpanded;
    private bool _imagingPlanExpanded;
    private bool _framingRigExpanded;
    private bool _mobileOverviewRigExpanded;
    private bool _isAddBookmarkDialogVisible;
    private bool _hasLoadedCollaborationSection;
    private bool _shouldWarmCollaborationAfterRender;
    private bool _shouldWarmPlanningImagingAfterRender;
    private bool _pendingCollaborationAssignmentAfterTargetCreate;
    private bool _linkExistingCollaborationTargetDialogVisible;
    private bool _isLoadingLinkableScheduledTargets;
    private bool _isLinkingExistingCollaborationTarget;
    /// <summary>
    /// Child component references are nullable and start null, so any call through them must handle
    /// the case where no component is held.
    /// </summary>
    private Components.Common.EditTargetListItemDialog? _addBookmarkDialog;
    private Components.Scheduler.CreateScheduledTargetDialog? _createScheduledTargetDialog;
    private bool _ownedTargetCardDialogVisible;
    private bool _isLoadingOwnedTargetCard;
    private ScheduledTargetDto? _ownedTargetCardTarget;
    private bool _editOwnedTargetDialogVisible;
    private ScheduledTargetDto? _editOwnedTargetDialogTarget;
    private Components.Scheduler.EditImagingGoalsDialog? _editOwnedTargetImagingGoalsDialog;
    private Components.Common.DialogYesNo? _deleteCommentDialog;
    private Guid? _pendingDeleteCommentId;
    private Guid? _planningObservatoryId;
    /// <summary>
    /// Null and an empty list are different states here: null holds no result at all, while an
    /// empty list holds a result with no entries.
    /// </summary>
    private List<DailyImagingPossibility>? _planningImagingPossibilities;
    private Guid? _selectedLinkableScheduledTargetId;
    private string? _linkExistingCollaborationTargetErrorMessage;
    /// <summary>
    /// Four separate SkyAtlasComponent references are declared (framing, application framing,
    /// application review and collaboration FOV), so each atlas keeps its own reference and ready
    /// flag.
    /// </summary>
    private Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent? _framingSkyAtlas;
    private Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent? _applicationFramingSkyAtlas;
    private Guid? _framingCompareEquipmentId;
    /// <summary>
    /// A nullable tuple, so "no compare overlay" is null rather than a (0, 0) position, which is
    /// itself a valid sky coordinate.
    /// </summary>
    private (double Ra, double Dec)? _framingCompareOverlayCoordinates;
    private bool _showFramingAstroBinOverlay;
    private AstroBinImageDto? _framingAstroBinOverlayImage;
    private bool _pendingFramingAtlasRefresh;
    private bool _pendingApplicationFramingAtlasRefresh;
    private bool _applicationFramingAtlasPreserveViewOnRefresh;
    private bool _hasCapturedFramingSnapshots;
    private bool _hasCapturedApplicationFramingSnapshots;
    private Guid? _framingInjectedOwnerEquipmentId;
    private Guid? _applicationFramingInjectedApplicantEquipmentId;
    private Guid? _applicationFramingInjectedOwnerEquipmentId;
    private bool _hasLoadedFramingEquipmentFromApi;
    private bool _shouldAutoConfigureFramingCompareSelection;
    private ObservatoryDto? _planningPreviousSelectedObservatory;
    private bool _isFramingSkyAtlasInteractiveReady;
    private bool _isApplicationFramingSkyAtlasInteractiveReady;
    /// <summary>
    /// A fixed id string for the AstroBin framing overlay, distinct from the two section ids above.
    /// </summary>
    private const string FramingAstroBinOverlayId = "community-target-framing-astrobin";
    private bool _appOpenAttemptedFromWebLink;
    private Guid? _pendingCommentScrollId;
    private bool _pendingCommentsSectionScroll;
    private string? _pendingSectionScrollId;
    private bool _shouldResetModalScrollPosition;
    private bool _shouldBootstrapPlanningAfterRender;
    private bool _shouldHydratePlanningPreviewAfterRender;
    /// <summary>
    /// Page size of the imaging plan list, 6 entries per page.
    /// </summary>
    private const int ImagingPlanPageSize = 6;
    /// <summary>
    /// Starts false when the component is constructed.
    /// </summary>
    private bool _isDisposed;
    private bool _showAstroBinPreviewFullscreen;
    private string? _astroBinPreviewFullscreenImageUrl;
    private string? _astroBinPreviewFullscreenTitle;
    private string? _astroBinPreviewFullscreenAltText;
    private bool _showSharedCapturePreview;
    private bool _showCapturedImagesDialog;
    private ScheduledTargetDto? _targetToViewCapturedImages;
    private int? _initialPanelNumberForCapturedImages;
    private bool _showCapturedImagePreview;
    private ImageHistoryItemDto? _previewCapturedImageHistoryItem;
    private bool _applicationPreviewRigExpanded;
    private bool _applicationFramingOverlayFollowsPan;
    /// <summary>
    /// A double that starts at 0.0, so a slider that was never set cannot be told apart from one
    /// set to 0.
    /// </summary>
    private double _applicationFramingPaSliderValue;
    private bool _applicationReviewCompareDialogVisible;
    private bool _isApplicationReviewFramingSkyAtlasInteractiveReady;
    private bool _pendingApplicationReviewFramingAtlasRefresh;
    private Guid? _selectedApplicationReviewId;
    private CommunityTargetCollaborationApplicationDto? _selectedApplicationReviewApplication;
    private ApplicantRigSnapshot? _selectedApplicationReviewRigSnapshot;
    private Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent? _applicationReviewFramingSkyAtlas;
    private Guid? _applicationReviewApplicantEquipmentId;
    private bool _hasCapturedApplicationReviewFramingSnapshots;
    private CommunityTargetCollaborationCaptureDto? _selectedSharedCapture;
    private Guid? _fovComparisonLeftUserId;
    private Guid? _fovComparisonRightUserId;
    private bool _fovComparisonExpanded;
    private bool _isCollaborationFovAtlasLoading;
    private bool _isCollaborationFovSkyAtlasInteractiveReady;
    private bool _hasCapturedCollaborationFovSnapshots;
    private Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent? _collaborationFovSkyAtlas;
    private bool _showSharedCaptureFilters;
    private string? _sharedCaptureSearchText;
    private Guid? _sharedCaptureContributorUserId;
    private string? _sharedCaptureFilterName;
    /// <summary>
    /// Nullable, so an unset panel filter differs from any number, including 0.
    /// </summary>
    private int? _sharedCapturePanelFilter;
    private string? _sharedCaptureGradeBandFilter;
    /// <summary>
    /// Unassigned, so it starts at the enum's zero value, LiveFraming; reordering that enum changes
    /// which project tab opens first.
    /// </summary>
    private CollaborationProjectWorkspaceTab _activeCollaborationProjectTab;
    /// <summary>
    /// Null until an id is stored, so no GUID value, including Guid.Empty, is confused with nothing
    /// loaded.
    /// </summary>
    private Guid? _lastLoadedCommunityTargetId;
    private string? _lastRequestedWorkspaceKey;
    /// <summary>
    /// Unassigned, so it starts at Overview, the enum's zero value; moving another member first
    /// changes the default workspace tab.
    /// </summary>
    private CommunityTargetDetailWorkspaceTab _activeWorkspaceTab;
    /// <summary>
    /// Which editor a mention refers to. A reply has an extra comment id, kept apart from this
    /// enum.
    /// </summary>
    private enum MentionTargetKind
    {
        Comment,
        Reply,
        ProjectChat,
        /// <summary>
        /// None is the last member, with value 3, not the zero value, so a default
        /// MentionTargetKind is Comment rather than None.
        /// </summary>
        None
    }
    /// <summary>
    /// How an image weblink is entered. FromUrl is the zero value and matches the field's initial
    /// value.
    /// </summary>
    private enum ImageWeblinkInputMode
    {
        FromUrl,
        AstroBin,
        CloudIntegration,
        Link,
        Generic,
        /// <summary>
        /// CloudPreview is last, with value 5. Adding a member before it shifts its numeric value.
        /// </summary>
        CloudPreview
    }
    /// <summary>
    /// Tabs inside the collaboration project. LiveFraming comes first and is the default.
    /// </summary>
    private enum CollaborationProjectWorkspaceTab
    {
        LiveFraming,
        ImagingPlan,
        SharedCaptures,
        Activity,
        Fov,
        MembersAndChat,
        /// <summary>
        /// Progress is last, with value 6. The member order sets every numeric value in this enum.
        /// </summary>
        Progress
    }
    /// <summary>
    /// Top-level workspace tabs. Overview comes first and is the default, so keep it in that
    /// position.
    /// </summary>
    private enum CommunityTargetDetailWorkspaceTab
    {
        Overview,
        PlanAndRig,
        RequestedImaging,
        Comunication,
        Participants,
        Collaboration,
        Details,
        /// <summary>
        /// PlanningAndFraming and Discuss follow Details, with values 7 and 8. Reordering the
        /// members changes these numbers as well as the default tab.
        /// </summary>
        PlanningAndFraming,
        Discuss
    }
}
