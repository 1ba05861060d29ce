/*
 * Declares create, read, update and delete calls and a default lookup for runtime stop safety
 * policies. Lookups and updates return nullable DTOs, while create returns a non-null one.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IRuntimeStopSafetyPolicyApiService
{
    Task<IEnumerable<RuntimeStopSafetyPolicyDto>> GetAllAsync();
    Task<RuntimeStopSafetyPolicyDto?> GetByIdAsync(Guid id);
    Task<RuntimeStopSafetyPolicyDto?> GetDefaultAsync();
    Task<RuntimeStopSafetyPolicyDto> CreateAsync(RuntimeStopSafetyPolicyDto dto);
    Task<RuntimeStopSafetyPolicyDto?> UpdateAsync(RuntimeStopSafetyPolicyDto dto);
    Task<bool> DeleteAsync(Guid id);
}
