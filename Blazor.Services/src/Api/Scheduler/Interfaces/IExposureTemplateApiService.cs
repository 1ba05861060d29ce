/*
 * Declares exposure template CRUD with a cancellation token on every call; listing can be narrowed
 * by optional observatory and equipment ids, and single, create and update results are nullable.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface IExposureTemplateApiService
{
    Task<List<ExposureTemplateDto>?> GetTemplatesAsync(Guid? observatoryId = null, Guid? equipmentId = null, CancellationToken cancellationToken = default);
    Task<ExposureTemplateDto?> GetTemplateAsync(Guid id, CancellationToken cancellationToken = default);
    Task<ExposureTemplateDto?> CreateTemplateAsync(CreateExposureTemplateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// The id is passed separately from the DTO, unlike
    /// ISchedulerTargetTemplateApiService.UpdateTemplateAsync.
    /// </summary>
    Task<ExposureTemplateDto?> UpdateTemplateAsync(Guid id, UpdateExposureTemplateDto dto, CancellationToken cancellationToken = default);
    Task<bool> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default);
}
