/*
 * Project statuses take their declared order as values, Open 0 through Completed 4, with no
 * aliases.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationProjectStatus
{
    Open,
    Paused,
    Closed,
    Recruiting,
    Completed
}
