/*
 * One page of community target search results. TotalCount is separate from Items.Count, so it can
 * be larger than the page returned.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetSearchResponseDto
{
    public int TotalCount { get; set; }
    public List<CommunityTargetDto> Items { get; set; } = new();
}
