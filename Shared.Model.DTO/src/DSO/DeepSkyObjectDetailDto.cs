/*
 * Detail view of one deep sky object: the object itself, chart data, image data and next
 * opposition date.
 */
using Shared.Model.DTO.Astro;

namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectDetailDto
{
    public BatchChartDataResponseDto ChartData { get; set; }
    public DeepSkyObjectDto? DSO { get; set; }
    public string? ImageData { get; set; }
    public DateTime? NextOppositionDate { get; set; }
}
