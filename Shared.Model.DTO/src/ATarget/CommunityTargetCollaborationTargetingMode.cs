/*
 * Whom a collaboration targets, with values 0 to 3; each value except Anyone has two alias names.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationTargetingMode
{
    Anyone,
    SelectedCircles,
    TrustedCollaboratorsOnly,
    ExplicitInvitedUsers,
    /// <summary>
    /// An alias compares equal to its target, so a switch cannot list both names as separate cases.
    /// </summary>
    AcceptedGroups = SelectedCircles,
    Groups = SelectedCircles,
    TrustedUsers = TrustedCollaboratorsOnly,
    TrustedOnly = TrustedCollaboratorsOnly,
    ExplicitInvites = ExplicitInvitedUsers,
    InvitedOnly = ExplicitInvitedUsers
}
