/*
 * Bundles a community target with its optional collaboration project, imaging goals, comments,
 * AstroBin links and the viewer's follow settings for a detail view. Target, the lists and
 * MyFollowSettings are initialized, so only CollaborationProject can be null on a new instance.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetDetailDto
{
    public CommunityTargetDto Target { get; set; } = new();
    public CommunityTargetCollaborationProjectDto? CollaborationProject { get; set; }
    public bool IsPrivacyLocked { get; set; }
    public List<CommunityTargetImagingGoalDto> ImagingGoals { get; set; } = new();
    public List<CommunityTargetCommentDto> Comments { get; set; } = new();
    public List<CommunityTargetAstroBinLinkDto> AstroBinLinks { get; set; } = new();
    public CommunityTargetFollowSettingsDto MyFollowSettings { get; set; } = new();
}
