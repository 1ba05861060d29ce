/*
 * Visibility levels: Community equals Public (0), and CirclesOnly equals TeamOnly (1).
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationProjectVisibility
{
    Public,
    TeamOnly,
    InviteOnly,
    Community = Public,
    CirclesOnly = TeamOnly
}
