using Shared.Model.DTO.Astro;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Calculates the altitude chart of one scheduled target for one night at one observatory.
/// </summary>
public interface ISchedulerChartGenerationService
{
    Task<BatchChartDataResponseDto?> CalculateAsync(ChartDataRequestDto request);
}
