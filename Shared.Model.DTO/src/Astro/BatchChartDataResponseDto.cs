/*
 * The chart points for a batch request; the list starts empty rather than null.
 */
namespace Shared.Model.DTO.Astro;

public class BatchChartDataResponseDto
{
    public List<ChartDataPointDto> DataPoints { get; set; } = new();
}
