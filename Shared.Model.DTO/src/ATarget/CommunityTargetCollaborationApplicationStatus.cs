/*
 * Enumerates the four possible states of a collaboration application.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationApplicationStatus
{
    Pending,
    Accepted,
    Denied,
    Withdrawn
}
