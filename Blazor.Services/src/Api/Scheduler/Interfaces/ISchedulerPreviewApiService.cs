/*
 * Exposes three scheduler calls: building a preview from a request, running the scheduler, and a
 * tonight preview chosen by observatory, equipment and configuration IDs.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface ISchedulerPreviewApiService
{
    Task<SchedulerPreviewDto> GeneratePreviewAsync(SchedulerPreviewRequestDto request);
    Task<SchedulerRunResponseDto> RunSchedulerAsync(SchedulerRunRequestDto request);
    Task<SchedulerPreviewDto> GetTonightPreviewAsync(Guid observatoryId, Guid equipmentId, Guid configurationId);
}
