namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationTargetingMode
{
    Anyone,
    SelectedCircles,
    TrustedCollaboratorsOnly,
    ExplicitInvitedUsers
}
