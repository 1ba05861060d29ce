/*
 * Per-viewer follow state for one community target, with separate switches for comment and
 * AstroBin link notifications.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetFollowSettingsDto
{
    public Guid CommunityTargetId { get; set; }
    public bool IsFollowing { get; set; }
    public bool NotifyOnNewComments { get; set; }
    public bool NotifyOnNewAstroBinLinks { get; set; }
}
