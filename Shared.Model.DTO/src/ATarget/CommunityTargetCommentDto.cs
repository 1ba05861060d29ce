/*
 * Describes one comment on a community target as sent to a client: author and parent-author names,
 * moderation state, report and reply counts, and flags for what the current viewer may do with it.
 * Body starts empty while the other text fields may be null. ParentCommentId is nullable, so the
 * same type serves comments with and without a parent.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetCommentDto
{
    public Guid Id { get; set; }
    public Guid CommunityTargetId { get; set; }
    public Guid? ParentCommentId { get; set; }
    public Guid UserId { get; set; }
    public string? UserDisplayName { get; set; }
    public string? UserName { get; set; }
    public string? UserProfileImageUrl { get; set; }
    public string Body { get; set; } = string.Empty;
    public string? ParentCommentUserDisplayName { get; set; }
    public string? ParentCommentUserName { get; set; }
    public CommunityTargetCommentStatus Status { get; set; }
    public string? ModerationReason { get; set; }
    public int ReportCount { get; set; }
    public int ReplyCount { get; set; }
    public bool CanReply { get; set; }
    public bool IsReportedByCurrentUser { get; set; }
    public bool IsOwnedByCurrentUser { get; set; }
    public bool CanEdit { get; set; }
    public bool CanReport { get; set; }
    public bool CanModerate { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
