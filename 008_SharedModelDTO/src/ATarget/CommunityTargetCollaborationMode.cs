namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationMode
{
    Solo,
    CollaborationReady,
    Collaborative
}
