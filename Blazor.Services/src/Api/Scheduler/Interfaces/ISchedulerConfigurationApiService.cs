/*
 * Declares create, read, update and delete calls for scheduler configurations keyed by Guid, along
 * with a default configuration that can be fetched or reassigned. Each configuration also has a
 * collaboration target policy that is read and written separately from the configuration itself.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface ISchedulerConfigurationApiService
{
    Task<List<SchedulerConfigurationDto>> GetConfigurationsAsync();
    Task<SchedulerConfigurationDto> GetConfigurationByIdAsync(Guid id);
    Task<SchedulerConfigurationDto> GetDefaultConfigurationAsync();
    Task<SchedulerConfigurationDto> CreateConfigurationAsync(SchedulerConfigurationDto configDto);
    Task<SchedulerConfigurationDto> UpdateConfigurationAsync(SchedulerConfigurationDto configDto);
    Task<SchedulerCollaborationTargetPolicyDto> GetCollaborationTargetPolicyAsync(Guid id);
    Task<SchedulerCollaborationTargetPolicyDto> UpdateCollaborationTargetPolicyAsync(Guid id, SchedulerCollaborationTargetPolicyDto policy);
    Task<bool> DeleteConfigurationAsync(Guid id);
    /// <summary>
    /// Returns only a bool rather than the configuration, so a caller that needs the new default
    /// has to fetch it again.
    /// </summary>
    Task<bool> SetDefaultConfigurationAsync(Guid id);
}
