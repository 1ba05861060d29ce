/*
 * Distinguishes ordinary members from admins within a collaboration circle.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationCircleRole
{
    Member,
    Admin
}
