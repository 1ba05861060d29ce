/*
 * Request to copy a community target into the listed target lists, with a default priority of 50
 * and optional notes.
 */
namespace Shared.Model.DTO.ATarget;

public class CopyCommunityTargetRequestDto
{
    public List<Guid> TargetListIds { get; set; } = new();
    public int Priority { get; set; } = 50;
    public string? Notes { get; set; }
}
