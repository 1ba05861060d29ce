/*
 * Collaboration modes: None and Off equal Solo (0), and Open and LookingForCollaborators equal
 * CollaborationReady (1).
 */
namespace Shared.Model.DTO.ATarget;

public enum CommunityTargetCollaborationMode
{
    Solo,
    CollaborationReady,
    Collaborative,
    None = Solo,
    Off = Solo,
    Open = CollaborationReady,
    LookingForCollaborators = CollaborationReady
}
