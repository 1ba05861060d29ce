/*
 * One page of deep sky object search results with page, size and total counts. It also carries
 * optional chart data keyed by object id, all matching metadata, the search id and a flag for
 * server-cached metadata.
 */
using Shared.Model.DTO.Astro;

namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectSearchResponseDto
{
    public List<DeepSkyObjectMetadataDto> AllMatchingMetadata { get; set; } = new();
    public Dictionary<Guid, BatchChartDataResponseDto>? ChartData { get; set; }
    public bool HasServerCachedMetadata { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public List<DeepSkyObjectSearchResultDto>? Results { get; set; }
    public string? SearchId { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
}
