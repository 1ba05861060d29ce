/*
 * Payload for reporting a comment, where Reason defaults to Other and Details is optional.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetCommentReportCreateDto
{
    public CommunityTargetCommentReportReason Reason { get; set; } = CommunityTargetCommentReportReason.Other;
    public string? Details { get; set; }
}
