/*
 * Membership states, with Pending (0) as the default; Accepted aliases Active, so both equal 1.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationCircleMembershipStatus
{
    Pending,
    Active,
    Declined,
    Removed,
    Left,
    Accepted = Active
}
