/*
 * Target visibility states; PublicTarget aliases Public, which is 0 and so the default.
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetVisibilityState
{
    Public,
    Private,
    PublicLocked,
    Archived,
    DirectCollaboration,
    PublicTarget = Public
}
