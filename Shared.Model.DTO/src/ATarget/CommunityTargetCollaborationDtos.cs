/*
 * Carries collaboration data for community targets: project list rows with per-user contribution
 * totals, a project create-or-update payload, reviews and review reports, reviewable partners,
 * setup assignments, member and past-collaborator rows, and a comment moderation payload. The
 * types hold only properties with defaults and data-annotation limits and have no behavior, so any
 * rule beyond those limits belongs to the code that fills or reads them.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget;

/// <summary>
/// One row of a project listing. The string labels start empty and ContributionSummary starts as an
/// empty list, so a new row never exposes null for them, while the owner names may be null.
/// </summary>
public class CommunityTargetCollaborationProjectListItemDto
{
    public string CommunityTargetName { get; set; } = string.Empty;
    public string RoleLabel { get; set; } = string.Empty;
    public string AccessLabel { get; set; } = string.Empty;
    public string TargetingSummary { get; set; } = string.Empty;
    public List<CommunityTargetCollaborationProjectOverviewContributionDto> ContributionSummary { get; set; } = [];
    public Guid ProjectId { get; set; }
    public Guid CommunityTargetId { get; set; }
    public string? OwnerDisplayName { get; set; }
    public string? OwnerUserName { get; set; }
    public CommunityTargetCollaborationProjectStatus Status { get; set; }
    public CommunityTargetCollaborationProjectVisibility Visibility { get; set; }
    public CommunityTargetCollaborationTargetingMode TargetingMode { get; set; }
    public int AcceptedPartnerCount { get; set; }
    public int PendingApplicationCount { get; set; }
    public int DesiredPartnerCount { get; set; }
    public bool IsOwnedByCurrentUser { get; set; }
    public bool CanAccessDedicatedChat { get; set; }
    /// <summary>
    /// Nullable, so a row can carry no application status at all, which is distinct from every
    /// status value.
    /// </summary>
    public CommunityTargetCollaborationApplicationStatus? MyApplicationStatus { get; set; }
    public int UnreadProjectChatCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>
/// Per-user entry in ContributionSummary. Exposure and goal amounts are doubles in seconds.
/// </summary>
public class CommunityTargetCollaborationProjectOverviewContributionDto
{
    public Guid UserId { get; set; }
    public string? UserName { get; set; }
    public string? DisplayName { get; set; }
    public double AcceptedExposureSeconds { get; set; }
    public double AssignedGoalSeconds { get; set; }
    /// <summary>
    /// Stored separately from the two seconds values, and nothing here derives it from them: 1800
    /// accepted of 3600 assigned does not by itself set 50.
    /// </summary>
    public double AssignedGoalCompletionPercent { get; set; }
}

public class CommunityTargetCollaborationProjectUpsertDto
{
    public string Title { get; set; } = string.Empty;
    public CommunityTargetCollaborationProjectStatus Status { get; set; }
    public CommunityTargetCollaborationProjectVisibility Visibility { get; set; }
    public CommunityTargetCollaborationTargetingMode TargetingMode { get; set; }
    /// <summary>
    /// Defaults to 1 rather than 0, and no attribute bounds it.
    /// </summary>
    public int DesiredPartnerCount { get; set; } = 1;
    public string? Summary { get; set; }
    public string? PartnerPreferences { get; set; }
    public bool PreferSameSetup { get; set; }
    public bool PreferSimilarFieldOfView { get; set; }
    public bool PreferSameFilters { get; set; }
    /// <summary>
    /// Both lists start empty, so an unset request serializes empty arrays instead of null.
    /// </summary>
    public List<Guid> AllowedCircleIds { get; set; } = [];
    public List<string> InvitedUserNames { get; set; } = [];
}

/// <summary>
/// Review as read by a viewer. The ownership, edit and report flags depend on who is asking, and
/// ReportCount is a plain count.
/// </summary>
public class CommunityTargetCollaborationReviewDto
{
    public Guid Id { get; set; }
    public Guid CollaborationProjectId { get; set; }
    public Guid CommunityTargetId { get; set; }
    public string? CommunityTargetName { get; set; }
    public string? CollaborationProjectTitle { get; set; }
    public Guid ReviewerUserId { get; set; }
    public string? ReviewerUserName { get; set; }
    public string? ReviewerDisplayName { get; set; }
    public Guid ReviewedUserId { get; set; }
    public string? ReviewedUserName { get; set; }
    public string? ReviewedUserDisplayName { get; set; }
    public int CollaborationRating { get; set; }
    public bool WouldCollaborateAgain { get; set; }
    public string? ReviewNote { get; set; }
    public bool IsVisible { get; set; }
    public bool IsOwnedByCurrentUser { get; set; }
    public bool CanEdit { get; set; }
    public bool CanReport { get; set; }
    public bool IsReportedByCurrentUser { get; set; }
    public int ReportCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public class CommunityTargetCollaborationReviewReportCreateDto
{
    /// <summary>
    /// Defaults to Other, so a report built without choosing a reason still carries a defined
    /// value.
    /// </summary>
    public CommunityTargetCollaborationReviewReportReason Reason { get; set; } = CommunityTargetCollaborationReviewReportReason.Other;
    public string? Details { get; set; }
}

public class CommunityTargetCollaborationReviewTargetDto
{
    public Guid UserId { get; set; }
    public string? UserDisplayName { get; set; }
    public bool CanReview { get; set; }
    public bool HasReviewFromCurrentUser { get; set; }
}

public class CommunityTargetCollaborationReviewUpsertDto
{
    public Guid ReviewedUserId { get; set; }
    /// <summary>
    /// Range(1, 5) is inclusive, so 1 and 5 pass and 0 or 6 fail when the model is validated. The
    /// default of 5 lies inside the range.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Range(1, 5)]
    public int CollaborationRating { get; set; } = 5;
    public bool WouldCollaborateAgain { get; set; } = true;
    /// <summary>
    /// MaxLength(1500) treats null as valid, so an omitted note passes and only notes over 1500
    /// characters fail.
    /// </summary>
    [System.ComponentModel.DataAnnotations.MaxLength(1500)]
    public string? ReviewNote { get; set; }
    /// <summary>
    /// Defaults to true, like WouldCollaborateAgain.
    /// </summary>
    public bool IsVisible { get; set; } = true;
}

public class CommunityTargetCollaborationSetupAssignmentDto
{
    /// <summary>
    /// Only the scheduled-target link is optional. The observatory and equipment ids are plain
    /// Guids that default to Guid.Empty.
    /// </summary>
    public Guid? ScheduledTargetId { get; set; }
    public Guid ObservatoryId { get; set; }
    public Guid EquipmentId { get; set; }
}

public class CommunityTargetCollaborationUserDto
{
    public Guid UserId { get; set; }
    public string? UserDisplayName { get; set; }
    public string? UserName { get; set; }
    public bool IsProjectAdmin { get; set; }
    public DateTime? AddedAt { get; set; }
}

/// <summary>
/// Past-collaborator row. LastCollaboratedAt is always present, while the last target id and name
/// may be null.
/// </summary>
public class CommunityTargetCollaboratorRelationshipDto
{
    public Guid UserId { get; set; }
    public string? UserDisplayName { get; set; }
    public string? UserName { get; set; }
    public bool IsTrusted { get; set; }
    public Guid? LastCommunityTargetId { get; set; }
    public string? LastCommunityTargetName { get; set; }
    public DateTime LastCollaboratedAt { get; set; }
}

public class CommunityTargetCommentModerationDto
{
    /// <summary>
    /// Body and ModerationReason are nullable and capped at 4000 and 500 characters. Null passes
    /// MaxLength, so a request that carries only Status still validates.
    /// </summary>
    [System.ComponentModel.DataAnnotations.MaxLength(4000)]
    public string? Body { get; set; }
    public CommunityTargetCommentStatus Status { get; set; }
    [System.ComponentModel.DataAnnotations.MaxLength(500)]
    public string? ModerationReason { get; set; }
}
