/*
 * Defines the data carried for collaboration projects on community targets. The project record is
 * central: beside its settings and viewer-relative flags it embeds applications, shared captures,
 * per-user contribution summaries with filter and goal breakdowns, goal assignments, reviews and
 * allowed circles. Inbound forms cover applying with an optional setup and mosaic layout, deciding
 * on applications and answering invites. Just two members compute values on read: an assignment's
 * goal seconds and a contributor goal's effective exposure count. A hub record gathers circles,
 * collaborators, projects and chats into one response.
 */
using System;
using System.Collections.Generic;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget
{
    /// <summary>
    /// A project record combines stored settings, flags for the requesting user, derived display
    /// strings and embedded child lists, all serialized together as one response.
    /// </summary>
    public class CommunityTargetCollaborationProjectDto
    {
        public Guid Id { get; set; }
        public Guid CommunityTargetId { get; set; }
        public CommunityTargetCollaborationProjectStatus Status { get; set; }
        public CommunityTargetCollaborationProjectVisibility Visibility { get; set; }
        public CommunityTargetCollaborationTargetingMode TargetingMode { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Summary { get; set; }
        public string? PartnerPreferences { get; set; }
        public string? InviteCode { get; set; }
        /// <summary>
        /// Defaults to 1, so a newly constructed project asks for a single partner unless a caller
        /// sets another value.
        /// </summary>
        public int DesiredPartnerCount { get; set; } = 1;
        public bool PreferSameSetup { get; set; }
        public bool PreferSimilarFieldOfView { get; set; }
        public bool PreferSameFilters { get; set; }
        /// <summary>
        /// AcceptedPartnerCount, DesiredPartnerCount and HasCapacity are stored independently;
        /// nothing here computes capacity from the two counts.
        /// </summary>
        public int AcceptedPartnerCount { get; set; }
        /// <summary>
        /// Both are display strings that default to empty rather than null.
        /// </summary>
        public string AccessLabel { get; set; } = string.Empty;
        public string TargetingSummary { get; set; } = string.Empty;
        public bool IsOwnedByCurrentUser { get; set; }
        public bool IsAcceptedPartner { get; set; }
        public bool CanManage { get; set; }
        public bool CanLeaveProject { get; set; }
        public bool CanView { get; set; }
        public bool CanApply { get; set; }
        public bool CanRespondToInvite { get; set; }
        public bool HasCapacity { get; set; }
        public bool CanViewSharedCaptures { get; set; }
        public bool CanAccessDedicatedChat { get; set; }
        public bool HasApplied { get; set; }
        public bool IsInvitedUser { get; set; }
        public bool IsTrustedCollaboratorTarget { get; set; }
        /// <summary>
        /// The count is stored apart from the SharedCaptures list, and nothing here ties the list
        /// length to it or to the preview limit.
        /// </summary>
        public int SharedCaptureCount { get; set; }
        public int SharedCapturePreviewLimit { get; set; }
        public CommunityGroupChatSummaryDto? ProjectChatSummary { get; set; }
        /// <summary>
        /// Null when no application is attached; otherwise it holds an application record of the
        /// type defined below.
        /// </summary>
        public CommunityTargetCollaborationApplicationDto? MyApplication { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? ClosedAt { get; set; }
        /// <summary>
        /// Every list starts as a new empty instance, so a freshly constructed project can be
        /// filled without null checks.
        /// </summary>
        public List<CommunityTargetCollaborationCircleSummaryDto> AllowedCircles { get; set; } = new();
        public List<CommunityTargetCollaborationUserDto> InvitedUsers { get; set; } = new();
        public List<CommunityTargetCollaborationCaptureDto> SharedCaptures { get; set; } = new();
        public List<CommunityTargetCollaborationContributionDto> ContributionSummary { get; set; } = new();
        public List<CommunityTargetCollaborationGoalAssignmentDto> GoalAssignments { get; set; } = new();
        public List<CommunityTargetCollaborationReviewTargetDto> ReviewableUsers { get; set; } = new();
        public List<CommunityTargetCollaborationReviewDto> Reviews { get; set; } = new();
        public List<CommunityTargetCollaborationApplicationDto> Applications { get; set; } = new();
    }

    /// <summary>
    /// An application record pairs the applicant's message and status with optional references to
    /// the client, observatory and equipment chosen, each given as an id and a display name.
    /// </summary>
    public class CommunityTargetCollaborationApplicationDto
    {
        public Guid Id { get; set; }
        public Guid CollaborationProjectId { get; set; }
        public Guid ApplicantUserId { get; set; }
        public string? ApplicantDisplayName { get; set; }
        public string? ApplicantUserName { get; set; }
        public string Message { get; set; } = string.Empty;
        public CommunityTargetCollaborationApplicationStatus Status { get; set; }
        public Guid? ClientConfigurationId { get; set; }
        public string? ClientName { get; set; }
        public Guid? ObservatoryId { get; set; }
        public string? ObservatoryName { get; set; }
        public Guid? EquipmentId { get; set; }
        public string? EquipmentName { get; set; }
        public string? SetupSummary { get; set; }
        public string? FieldOfViewSummary { get; set; }
        public string? DecisionNote { get; set; }
        public bool IsOwnedByCurrentUser { get; set; }
        public bool IsProjectAdmin { get; set; }
        public bool CanWithdraw { get; set; }
        public bool CanDecide { get; set; }
        public bool IsTrustedCollaborator { get; set; }
        public bool CanMarkAsTrustedCollaborator { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DecidedAt { get; set; }
    }

    /// <summary>
    /// Inbound application form. The mosaic fields default to one panel across and one down with a
    /// 10 percent overlap, so a request that leaves them unset still describes a single panel.
    /// </summary>
    public class CommunityTargetCollaborationApplicationUpsertDto
    {
        public Guid? ClientConfigurationId { get; set; }
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// Position is nullable while rotation is not, so an omitted rotation arrives as 0.
        /// </summary>
        public double? RightAscension { get; set; }
        public double? Declination { get; set; }
        public double RotationDegrees { get; set; }
        public bool IsMosaic { get; set; }
        public int MosaicPanelsX { get; set; } = 1;
        public int MosaicPanelsY { get; set; } = 1;
        public double MosaicOverlapPercent { get; set; } = 10d;
        public bool MosaicUseRotator { get; set; }
    }

    public class CommunityTargetCollaborationApplicationDecisionDto
    {
        /// <summary>
        /// The decision reuses the application status enum; this form does not restrict which value
        /// is sent.
        /// </summary>
        public CommunityTargetCollaborationApplicationStatus Status { get; set; }
        public string? DecisionNote { get; set; }
    }

    /// <summary>
    /// A capture record holds one frame's metadata: contributor, filter, exposure, acceptance and
    /// grade, camera settings, image quality measures, guiding error, pointing, optics and weather.
    /// Almost every measurement is nullable.
    /// </summary>
    public class CommunityTargetCollaborationCaptureDto
    {
        public Guid Id { get; set; }
        public Guid? ScheduledTargetId { get; set; }
        public string? ScheduledTargetName { get; set; }
        public Guid ContributorUserId { get; set; }
        public string? ContributorUserName { get; set; }
        public string? ContributorDisplayName { get; set; }
        public string? FileName { get; set; }
        /// <summary>
        /// The enum value travels together with two text names, so clients can show a name without
        /// mapping the enum themselves.
        /// </summary>
        public ECameraFilter Filter { get; set; }
        public string? FilterName { get; set; }
        public string? CanonicalFilterName { get; set; }
        public double ExposureTimeSeconds { get; set; }
        public int? PanelNumber { get; set; }
        public bool IsAccepted { get; set; }
        public int? GradeScore { get; set; }
        public string? GradeBand { get; set; }
        public int? Gain { get; set; }
        public int? Offset { get; set; }
        public int? Binning { get; set; }
        public double? CameraTemperature { get; set; }
        public double? MedianAdu { get; set; }
        public double? BackgroundMean { get; set; }
        public double? BackgroundNoise { get; set; }
        public DateTime CapturedAt { get; set; }
        /// <summary>
        /// Thumbnails travel inline as Base64 text, which takes about four characters for every
        /// three image bytes and grows each record accordingly.
        /// </summary>
        public string? ThumbnailBase64 { get; set; }
        public string? MicroThumbnailBase64 { get; set; }
        public double? FwhmArcsec { get; set; }
        public double? HfdPixels { get; set; }
        public int? StarCount { get; set; }
        public double? Eccentricity { get; set; }
        public double? Snr { get; set; }
        public double? GuidingRmsArcsec { get; set; }
        public double? GuidingRmsRaArcsec { get; set; }
        public double? GuidingRmsDecArcsec { get; set; }
        public double? RightAscension { get; set; }
        public double? Declination { get; set; }
        public double? AltitudeDegrees { get; set; }
        public double? AzimuthDegrees { get; set; }
        public string? CameraName { get; set; }
        public string? TelescopeName { get; set; }
        public double? FocalLengthMm { get; set; }
        public double? PixelScaleArcsecPerPixel { get; set; }
        public int? ImageWidth { get; set; }
        public int? ImageHeight { get; set; }
        public int? BitDepth { get; set; }
        public double? WeatherTemperature { get; set; }
        public double? WeatherHumidity { get; set; }
        public double? WeatherDewPoint { get; set; }
        public double? WeatherPressure { get; set; }
        public double? WeatherCloudCover { get; set; }
        public double? WeatherWindSpeed { get; set; }
        public double? WeatherSkyQuality { get; set; }
    }

    /// <summary>
    /// A per-user summary with nested filter and goal breakdowns. Its percentages and second totals
    /// are stored values filled in elsewhere; nothing in this class computes them.
    /// </summary>
    public class CommunityTargetCollaborationContributionDto
    {
        public Guid UserId { get; set; }
        public string? UserName { get; set; }
        public string? DisplayName { get; set; }
        public Guid? ScheduledTargetId { get; set; }
        public string? ScheduledTargetName { get; set; }
        public CommunityTargetCollaborationContributorRigDto? DisplayRig { get; set; }
        public bool HasScheduledTarget { get; set; }
        public bool IsProjectAdmin { get; set; }
        public bool CanOpenScheduledTarget { get; set; }
        public bool CanLeaveProject { get; set; }
        public bool CanManageMembership { get; set; }
        public bool CanPromoteToAdmin { get; set; }
        public bool CanDemoteFromAdmin { get; set; }
        public int AcceptedCaptureCount { get; set; }
        public int TotalCaptureCount { get; set; }
        public double AcceptedExposureSeconds { get; set; }
        public double AssignedGoalSeconds { get; set; }
        public double ProjectContributionPercent { get; set; }
        public double AssignedGoalCompletionPercent { get; set; }
        public List<CommunityTargetCollaborationFilterContributionDto> Filters { get; set; } = new();
        public List<CommunityTargetCollaborationContributorGoalDto> Goals { get; set; } = new();
    }

    /// <summary>
    /// The mosaic defaults here are one by one with a 0 percent overlap. The upsert form instead
    /// defaults the overlap to 10.
    /// </summary>
    public class CommunityTargetCollaborationContributorRigDto
    {
        public Guid? ScheduledTargetId { get; set; }
        public string? ScheduledTargetName { get; set; }
        public double? RightAscension { get; set; }
        public double? Declination { get; set; }
        public string? CameraName { get; set; }
        public string? TelescopeName { get; set; }
        public string? EquipmentName { get; set; }
        public string? ObservatoryName { get; set; }
        public int? CameraPixelWidth { get; set; }
        public int? CameraPixelHeight { get; set; }
        public double? PixelSizeMicrons { get; set; }
        public double? PixelScaleArcsecPerPixel { get; set; }
        public double? FocalLengthMm { get; set; }
        public double? ApertureMm { get; set; }
        public double? FovWidthArcmin { get; set; }
        public double? FovHeightArcmin { get; set; }
        public double? RotationDegrees { get; set; }
        public bool IsMosaic { get; set; }
        public int MosaicPanelsX { get; set; } = 1;
        public int MosaicPanelsY { get; set; } = 1;
        public double MosaicOverlapPercent { get; set; }
        public bool MosaicUseRotator { get; set; }
    }

    /// <summary>
    /// Totals for one filter within a contributor's summary, pairing accepted exposure time with
    /// the assigned goal time.
    /// </summary>
    public class CommunityTargetCollaborationFilterContributionDto
    {
        public ECameraFilter Filter { get; set; }
        public string FilterName { get; set; } = string.Empty;
        public string CanonicalFilterName { get; set; } = string.Empty;
        public int AcceptedCaptureCount { get; set; }
        public double AcceptedExposureSeconds { get; set; }
        public double AssignedGoalSeconds { get; set; }
    }

    public class CommunityTargetCollaborationGoalAssignmentDto
    {
        public Guid Id { get; set; }
        public Guid AssignedUserId { get; set; }
        public string? AssignedUserName { get; set; }
        public string? AssignedDisplayName { get; set; }
        public Guid? ScheduledTargetId { get; set; }
        public ECameraFilter Filter { get; set; }
        public string FilterName { get; set; } = string.Empty;
        public string CanonicalFilterName { get; set; } = string.Empty;
        /// <summary>
        /// Exposure time is a whole number of seconds here, while capture records use a double.
        /// </summary>
        public int ExposureTimeSeconds { get; set; }
        public int GoalExposureCount { get; set; }
        public int? PanelNumber { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Has no setter and is recomputed on each read. The two ints are multiplied in integer
        /// arithmetic and the product is then widened to double. Example: 20 exposures of 300 s
        /// give 6000.
        /// </summary>
        public double GoalSeconds => GoalExposureCount * ExposureTimeSeconds;
    }

    /// <summary>
    /// Tracks one contributor's progress against one goal assignment, adding a multiplier and a
    /// minimum grade band to the assignment's filter and exposure fields.
    /// </summary>
    public class CommunityTargetCollaborationContributorGoalDto
    {
        public Guid GoalAssignmentId { get; set; }
        public Guid? ScheduledTargetId { get; set; }
        public string? ScheduledTargetName { get; set; }
        public ECameraFilter Filter { get; set; }
        public string FilterName { get; set; } = string.Empty;
        public string CanonicalFilterName { get; set; } = string.Empty;
        public int ExposureTimeSeconds { get; set; }
        public int GoalExposureCount { get; set; }
        public int GoalMultiplier { get; set; } = 1;
        /// <summary>
        /// Negative or zero multipliers count as 1 through Math.Max. Example: GoalExposureCount 12
        /// with GoalMultiplier 3 gives 36, and with a multiplier of 0 or -2 it gives 12.
        /// </summary>
        public int EffectiveGoalExposureCount => GoalExposureCount * Math.Max(1, GoalMultiplier);
        /// <summary>
        /// A plain string defaulting to "E"; it is not an enum, so this class does not limit its
        /// values.
        /// </summary>
        public string MinGradeBand { get; set; } = "E";
        public int? PanelNumber { get; set; }
        public bool IsEnabled { get; set; }
        public int AcceptedCaptureCount { get; set; }
        public double AcceptedExposureSeconds { get; set; }
        /// <summary>
        /// Stored values: nothing here derives AssignedGoalSeconds or CompletionPercent from
        /// EffectiveGoalExposureCount or the accepted totals.
        /// </summary>
        public double AssignedGoalSeconds { get; set; }
        public double CompletionPercent { get; set; }
    }

    public class CommunityTargetCollaborationProjectInviteDto
    {
        public string UserName { get; set; } = string.Empty;
    }

    public class CommunityTargetCollaborationProjectInviteDecisionDto
    {
        /// <summary>
        /// A single boolean carries the answer to an invite, with no note field, unlike the
        /// application decision form.
        /// </summary>
        public bool Accept { get; set; }
    }

    /// <summary>
    /// Gathers the collaboration overview into one response. Circles are split into owned, member
    /// and pending invites. Collaborators are split into trusted and other. Chats are split by
    /// circle or project, with a current list and an archived list for each. Every list starts
    /// empty.
    /// </summary>
    public class CommunityTargetCollaborationHubDto
    {
        public List<CommunityTargetCollaborationCircleDto> OwnedCircles { get; set; } = new();
        public List<CommunityTargetCollaborationCircleDto> MemberCircles { get; set; } = new();
        public List<CommunityTargetCollaborationCircleDto> PendingInvites { get; set; } = new();
        public List<CommunityTargetTrustedCollaboratorDto> TrustedCollaborators { get; set; } = new();
        public List<CommunityTargetCollaboratorRelationshipDto> OtherCollaborators { get; set; } = new();
        public List<CommunityTargetCollaborationReviewDto> ReceivedCollaborationReviews { get; set; } = new();
        public List<CommunityTargetCollaborationProjectListItemDto> RelevantProjects { get; set; } = new();
        public List<CommunityDirectMessageThreadDto> DirectMessageThreads { get; set; } = new();
        public List<CommunityGroupChatSummaryDto> CircleChats { get; set; } = new();
        public List<CommunityGroupChatSummaryDto> ProjectChats { get; set; } = new();
        public List<CommunityGroupChatSummaryDto> ArchivedCircleChats { get; set; } = new();
        public List<CommunityGroupChatSummaryDto> ArchivedProjectChats { get; set; } = new();
    }
}
