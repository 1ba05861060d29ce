/*
 * Declares imaging goal calls: list goals for a target, fetch one, update from a full DTO, and add
 * a goal under a target id; single results are nullable.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface IImagingGoalApiService
{
    Task<List<ImagingGoalDto>> GetByTargetAsync(Guid targetId);
    Task<ImagingGoalDto?> GetByIdAsync(Guid goalId);
    Task<ImagingGoalDto?> UpdateAsync(ImagingGoalDto goal);
    Task<ImagingGoalDto?> AddAsync(Guid targetId, ImagingGoalDto goal);
}
