/*
 * Comment states and report reasons; Active, Hidden and Deleted alias Visible, HiddenByAdmin and
 * DeletedByAdmin.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCommentStatus
{
    Visible,
    DeletedByAuthor,
    HiddenByAdmin,
    DeletedByAdmin,
    Active = Visible,
    Hidden = HiddenByAdmin,
    Deleted = DeletedByAdmin
}

public enum CommunityTargetCommentReportReason
{
    Spam,
    Harassment,
    OffTopic,
    Abuse,
    Other,
    /// <summary>
    /// ContentConcern takes value 5, after Other.
    /// </summary>
    ContentConcern
}
