/*
 * Declares the asynchronous contract for community features built around scheduled targets:
 * publishing and searching community targets, public user profiles and follows, upvotes, comments,
 * AstroBin links, follow settings, direct messages, circle and project chats, collaboration
 * circles and projects, moderation and admin curation. Every member returns a Task. Single-entity
 * lookups and mutations return nullable DTOs, so callers must handle null. List queries return
 * read-only lists, and several removals and read-marks return bool. Identifiers are Guids, except
 * user names, invite codes and search text, which are strings.
 */
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets.Interfaces;

public interface ICommunityTargetApiService
{
    /// <summary>
    /// searchText defaults to null, so callers may omit it. The result list is not declared
    /// nullable, so callers can iterate it without a null check.
    /// </summary>
    Task<IReadOnlyList<CommunityTargetDto>> GetMyCommunityTargetsAsync(string? searchText = null);
    /// <summary>
    /// Keyed by the scheduled target id rather than the community target id that most other members
    /// take.
    /// </summary>
    Task<CommunityTargetDto?> GetMyCommunityTargetByScheduledTargetIdAsync(Guid scheduledTargetId);
    /// <summary>
    /// One method covers both creating and updating the community target that belongs to a
    /// scheduled target.
    /// </summary>
    Task<CommunityTargetDto?> UpsertCommunityTargetByScheduledTargetAsync(Guid scheduledTargetId, CommunityTargetUpsertDto request);

    /// <summary>
    /// Public search wraps its criteria and its result in request and response DTOs, unlike the
    /// plain searchText string used for the caller's own targets.
    /// </summary>
    Task<CommunityTargetSearchResponseDto> SearchPublicCommunityTargetsAsync(CommunityTargetSearchRequestDto request);
    /// <summary>
    /// take defaults to 8 here, a smaller limit than the 100 used by the follower and following
    /// lists below.
    /// </summary>
    Task<IReadOnlyList<CommunityPublicUserLookupDto>> SearchPublicCommunityUsersAsync(string query, int take = 8);
    Task<IReadOnlyList<CommunityPublicUserLookupDto>> GetPublicCommunityUserFollowersAsync(string userName, int take = 100);
    Task<IReadOnlyList<CommunityPublicUserLookupDto>> GetPublicCommunityUserFollowingAsync(string userName, int take = 100);
    Task<CommunityPublicUserProfileDto?> GetPublicCommunityUserProfileAsync(string userName);
    /// <summary>
    /// Toggling returns the updated public profile type instead of a bool.
    /// </summary>
    Task<CommunityPublicUserProfileDto?> ToggleCommunityUserFollowAsync(string userName);
    Task<CommunityTargetDto?> GetPublicCommunityTargetByIdAsync(Guid communityTargetId);
    Task<CommunityTargetCardPreviewDto?> GetCommunityTargetCardPreviewAsync(Guid communityTargetId);
    /// <summary>
    /// Shares its argument with the singular preview call above, but returns a list of previews.
    /// </summary>
    Task<IReadOnlyList<CommunityTargetCardPreviewDto>> GetCommunityTargetCardPreviewsAsync(Guid communityTargetId);
    Task<CommunityTargetDetailDto?> GetCommunityTargetCoreDetailByIdAsync(Guid communityTargetId);
    Task<CommunityTargetDetailDto?> GetCommunityTargetDetailByIdAsync(Guid communityTargetId);
    /// <summary>
    /// Toggling an upvote returns the whole community target DTO.
    /// </summary>
    Task<CommunityTargetDto?> ToggleUpvoteAsync(Guid communityTargetId);
    Task<CommunityTargetCommentDto?> AddCommentAsync(Guid communityTargetId, CommunityTargetCommentUpsertDto request);
    /// <summary>
    /// Comment edits and hides are keyed by the comment id, while adding a comment is keyed by the
    /// community target id.
    /// </summary>
    Task<CommunityTargetCommentDto?> UpdateMyCommentAsync(Guid commentId, CommunityTargetCommentUpsertDto request);
    Task<bool> HideMyCommentAsync(Guid commentId);
    Task<CommunityTargetCommentDto?> ReportCommentAsync(Guid commentId, CommunityTargetCommentReportCreateDto request);
    Task<CommunityTargetAstroBinLinkDto?> AddAstroBinLinkAsync(Guid communityTargetId, CommunityTargetAstroBinLinkCreateDto request);
    /// <summary>
    /// Publishing an integration preview yields the same AstroBin link DTO type as adding a link
    /// directly.
    /// </summary>
    Task<CommunityTargetAstroBinLinkDto?> PublishIntegrationPreviewAsync(Guid communityTargetId, PublishIntegrationPreviewToCommunityTargetDto request);
    Task<CommunityTargetAstroBinLinkDto?> UpdateAstroBinLinkAsync(Guid astroBinLinkId, CommunityTargetAstroBinLinkUpdateDto request);
    /// <summary>
    /// Takes only the link id, so the target it belongs to is not passed by the caller.
    /// </summary>
    Task<CommunityTargetAstroBinLinkDto?> SetPreferredAstroBinLinkAsync(Guid astroBinLinkId);
    Task<bool> RemoveAstroBinLinkAsync(Guid astroBinLinkId);

    Task<CommunityTargetFollowSettingsDto?> GetMyFollowSettingsAsync(Guid communityTargetId);
    /// <summary>
    /// The same settings DTO is used for the request and the response.
    /// </summary>
    Task<CommunityTargetFollowSettingsDto?> UpsertMyFollowSettingsAsync(Guid communityTargetId, CommunityTargetFollowSettingsDto request);

    /// <summary>
    /// Takes no arguments, so the hub is scoped to the current caller.
    /// </summary>
    Task<CommunityTargetCollaborationHubDto?> GetMyCollaborationHubAsync();
    Task<CommunityDirectMessageThreadDto?> CreateDirectMessageThreadAsync(CommunityDirectMessageThreadCreateDto request);
    Task<CommunityDirectMessageDto?> SendDirectMessageAsync(Guid threadId, CommunityDirectMessageSendDto request);
    Task<bool> MarkDirectMessageThreadReadAsync(Guid threadId);
    Task<CommunityDirectMessageDto?> ReportDirectMessageAsync(Guid messageId, CommunityDirectMessageReportCreateDto request);
    /// <summary>
    /// Moderation queues default to at most 200 items.
    /// </summary>
    Task<IReadOnlyList<CommunityDirectMessageModerationItemDto>> GetReportedDirectMessagesForModerationAsync(int take = 200);
    Task<CommunityDirectMessageModerationItemDto?> ModerateDirectMessageAsync(Guid messageId, CommunityDirectMessageModerationDto request);
    /// <summary>
    /// Paging defaults to page 1 with 25 messages; the project chat uses the same defaults.
    /// </summary>
    Task<CommunityGroupChatDto?> GetCircleChatAsync(Guid circleId, int pageNumber = 1, int pageSize = 25);
    Task<CommunityGroupChatMessageDto?> SendCircleChatMessageAsync(Guid circleId, CommunityGroupChatSendDto request);
    Task<bool> MarkCircleChatReadAsync(Guid circleId);
    /// <summary>
    /// Read and unread marks come in pairs for both circle and project chats, and each reports
    /// success as a bool.
    /// </summary>
    Task<bool> MarkCircleChatUnreadAsync(Guid circleId);
    Task<CommunityGroupChatDto?> GetCollaborationProjectChatAsync(Guid collaborationProjectId, int pageNumber = 1, int pageSize = 25);
    Task<CommunityGroupChatMessageDto?> SendCollaborationProjectChatMessageAsync(Guid collaborationProjectId, CommunityGroupChatSendDto request);
    Task<bool> MarkCollaborationProjectChatReadAsync(Guid collaborationProjectId);
    Task<bool> MarkCollaborationProjectChatUnreadAsync(Guid collaborationProjectId);
    Task<CommunityTargetCollaborationCircleDto?> CreateCollaborationCircleAsync(CommunityTargetCollaborationCircleUpsertDto request);
    Task<CommunityTargetCollaborationCircleDto?> UpdateCollaborationCircleAsync(Guid circleId, CommunityTargetCollaborationCircleUpsertDto request);
    Task<bool> DeleteCollaborationCircleAsync(Guid circleId);
    Task<CommunityTargetCollaborationCircleMemberDto?> InviteUserToCollaborationCircleAsync(Guid circleId, CommunityTargetCollaborationCircleInviteDto request);
    /// <summary>
    /// Joining by invite code takes only the code string, with no circle id.
    /// </summary>
    Task<CommunityTargetCollaborationCircleDto?> JoinCollaborationCircleByInviteCodeAsync(string inviteCode);
    Task<CommunityTargetCollaborationCircleMemberDto?> RespondToCollaborationCircleInviteAsync(Guid circleId, CommunityTargetCollaborationCircleDecisionDto request);
    /// <summary>
    /// Member operations need both the circle id and the member's user id.
    /// </summary>
    Task<CommunityTargetCollaborationCircleMemberDto?> UpdateCollaborationCircleMemberRoleAsync(Guid circleId, Guid userId, CommunityTargetCollaborationCircleMemberRoleUpdateDto request);
    Task<bool> RemoveUserFromCollaborationCircleAsync(Guid circleId, Guid userId);
    /// <summary>
    /// A trusted collaborator can be added from an application id or, in the next method, directly
    /// by user id; removal always goes by user id.
    /// </summary>
    Task<CommunityTargetTrustedCollaboratorDto?> AddTrustedCollaboratorAsync(Guid applicationId);
    Task<CommunityTargetTrustedCollaboratorDto?> AddTrustedCollaboratorByUserAsync(Guid collaboratorUserId);
    Task<bool> RemoveTrustedCollaboratorAsync(Guid collaboratorUserId);
    /// <summary>
    /// isOpen opens or closes the collaboration search and returns the updated community target.
    /// </summary>
    Task<CommunityTargetDto?> SetCollaborationSearchStatusAsync(Guid communityTargetId, bool isOpen);
    Task<CommunityTargetCollaborationProjectDto?> GetCollaborationProjectByCommunityTargetIdAsync(Guid communityTargetId);
    Task<CommunityTargetCollaborationProjectDto?> UpsertCollaborationProjectAsync(Guid communityTargetId, CommunityTargetCollaborationProjectUpsertDto request);
    Task<CommunityTargetCollaborationProjectDto?> InviteUserToCollaborationProjectAsync(Guid collaborationProjectId, CommunityTargetCollaborationProjectInviteDto request);
    Task<CommunityTargetCollaborationProjectDto?> JoinCollaborationProjectByInviteCodeAsync(string inviteCode);
    Task<CommunityTargetCollaborationProjectDto?> RespondToCollaborationProjectInviteAsync(Guid collaborationProjectId, CommunityTargetCollaborationProjectInviteDecisionDto request);
    /// <summary>
    /// Assigns the caller's own scheduler target to the collaboration of the given community
    /// target.
    /// </summary>
    Task<CommunityTargetCollaborationProjectDto?> AssignMyCollaborationSchedulerTargetAsync(Guid communityTargetId, CommunityTargetCollaborationSetupAssignmentDto request);
    Task<CommunityTargetCollaborationApplicationDto?> ApplyToCollaborationProjectAsync(Guid communityTargetId, CommunityTargetCollaborationApplicationUpsertDto request);
    Task<bool> WithdrawMyCollaborationApplicationAsync(Guid applicationId);
    Task<CommunityTargetCollaborationApplicationDto?> DecideCollaborationApplicationAsync(Guid applicationId, CommunityTargetCollaborationApplicationDecisionDto request);
    /// <summary>
    /// Member removal and admin changes return the whole project DTO rather than a bool.
    /// </summary>
    Task<CommunityTargetCollaborationProjectDto?> RemoveCollaborationProjectMemberAsync(Guid collaborationProjectId, Guid memberUserId);
    Task<CommunityTargetCollaborationProjectDto?> UpdateCollaborationProjectMemberAdminAsync(Guid collaborationProjectId, Guid memberUserId, bool isProjectAdmin);
    Task<CommunityTargetCollaborationReviewDto?> UpsertCollaborationReviewAsync(Guid collaborationProjectId, CommunityTargetCollaborationReviewUpsertDto request);
    Task<CommunityTargetCollaborationReviewDto?> ReportCollaborationReviewAsync(Guid reviewId, CommunityTargetCollaborationReviewReportCreateDto request);
    /// <summary>
    /// Unlike the other list results, this one is a nullable IEnumerable of the created target list
    /// items.
    /// </summary>
    Task<IEnumerable<TargetListItemDto>?> CopyToTargetListsAsync(Guid communityTargetId, CopyCommunityTargetRequestDto request);

    Task<IReadOnlyList<CommunityTargetCommentDto>> GetCommentsForModerationAsync(int take = 200);
    Task<CommunityTargetCommentDto?> ModerateCommentAsync(Guid commentId, CommunityTargetCommentModerationDto request);
    Task<IReadOnlyList<CommunityTargetAstroBinLinkDto>> GetAstroBinLinksForModerationAsync(int take = 200);
    Task<CommunityTargetAstroBinLinkDto?> ModerateAstroBinLinkAsync(Guid astroBinLinkId, CommunityTargetAstroBinLinkModerationDto request);

    /// <summary>
    /// The curation candidate list defaults to at most 100 items.
    /// </summary>
    Task<IReadOnlyList<CommunityTargetAdminCurationCandidateDto>> GetAdminCurationCandidatesAsync(int take = 100);
    Task<CommunityTargetDto?> UpdateAdminCurationAsync(Guid communityTargetId, CommunityTargetAdminCurationUpdateDto request);
}
