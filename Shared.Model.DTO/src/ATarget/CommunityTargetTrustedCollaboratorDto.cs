/*
 * Describes a user marked as a trusted collaborator, with the optional community target the entry
 * came from and when it was created.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetTrustedCollaboratorDto
{
    public Guid UserId { get; set; }
    public string? UserDisplayName { get; set; }
    public string? UserName { get; set; }
    public Guid? AddedFromCommunityTargetId { get; set; }
    public string? AddedFromCommunityTargetName { get; set; }
    public DateTime CreatedAt { get; set; }
}
