using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Shared.Model.DTO.Astro;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Resolves the target and observatory of a chart request and asks the backend for the chart
/// points of that night (noon to noon, at the requested interval).
/// </summary>
public sealed class SchedulerChartGenerationService : ISchedulerChartGenerationService
{
    private readonly IScheduledTargetApiService _targetService;
    private readonly IObservatoryApiService _observatoryService;
    private readonly IAstronomyApiService _astronomyApiService;

    public SchedulerChartGenerationService(
        IScheduledTargetApiService targetService,
        IObservatoryApiService observatoryService,
        IAstronomyApiService astronomyApiService)
    {
        _targetService = targetService;
        _observatoryService = observatoryService;
        _astronomyApiService = astronomyApiService;
    }

    public async Task<BatchChartDataResponseDto?> CalculateAsync(ChartDataRequestDto request)
    {
        var target = await _targetService.GetScheduledTargetByIdAsync(request.TargetId);
        var observatory = await _observatoryService.GetObservatoryByIdAsync(request.ObservatoryId);
        if (target == null || observatory == null)
        {
            return null;
        }

        var start = request.Date.Date.AddHours(12);
        return await _astronomyApiService.GetBatchChartDataAsync(new BatchChartDataRequestDto
        {
            Id = target.Id,
            // Scheduled targets keep RA in hours; chart requests take degrees.
            RightAscension = target.RightAscension * 15,
            Declination = target.Declination,
            Observatory = observatory,
            StartTime = start,
            EndTime = start.AddDays(1),
            TimeStep = TimeSpan.FromMinutes(request.IntervalMinutes)
        });
    }
}
