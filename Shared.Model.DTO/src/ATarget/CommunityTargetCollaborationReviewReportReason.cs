/*
 * Enumerates reasons for reporting a collaboration review, with Other as catch-all.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationReviewReportReason
{
    Harassment,
    Abuse,
    FalseInformation,
    PrivacyConcern,
    Other
}
