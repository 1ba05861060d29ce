/*
 * Declares scheduler target template CRUD with a cancellation token on every call; listing can be
 * narrowed by an optional equipmentId and most results are nullable.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

public interface ISchedulerTargetTemplateApiService
{
    Task<List<SchedulerTargetTemplateDto>?> GetTemplatesAsync(Guid? equipmentId = null, CancellationToken cancellationToken = default);
    Task<SchedulerTargetTemplateDto?> GetTemplateByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<SchedulerTargetTemplateDto?> CreateTemplateAsync(CreateSchedulerTargetTemplateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// No separate id is passed, so UpdateSchedulerTargetTemplateDto must identify the template,
    /// unlike IExposureTemplateApiService.UpdateTemplateAsync.
    /// </summary>
    Task<SchedulerTargetTemplateDto?> UpdateTemplateAsync(UpdateSchedulerTargetTemplateDto dto, CancellationToken cancellationToken = default);
    Task<bool> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default);
}
