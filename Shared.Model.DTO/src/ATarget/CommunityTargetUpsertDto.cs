/*
 * Payload for changing a community target's visibility, collaboration mode and optional public
 * description override.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetUpsertDto
{
    public CommunityTargetVisibilityState VisibilityState { get; set; }
    public CommunityTargetCollaborationMode CollaborationMode { get; set; }
    public string? PublicDescriptionOverride { get; set; }
}
