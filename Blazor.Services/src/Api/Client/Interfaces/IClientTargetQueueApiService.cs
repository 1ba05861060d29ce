/*
 * Declares a target queue per client license: reading, adding, removing, reordering, changing item
 * status, fetching the next item, clearing, and getting or setting the scheduler mode.
 */
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client.Interfaces
{
    public interface IClientTargetQueueApiService
    {
        Task<List<ClientTargetQueueDto>> GetQueueAsync(Guid clientLicenseId);
        Task<ClientTargetQueueDto> AddToQueueAsync(AddToQueueDto dto);
        Task<bool> RemoveFromQueueAsync(Guid queueItemId);
        Task<bool> ReorderQueueAsync(ReorderQueueDto dto);
        Task<bool> UpdateQueueItemStatusAsync(Guid queueItemId, QueueItemStatus status);
        /// <summary>
        /// Unlike GetQueueAsync, which returns a list, the single next item is nullable.
        /// </summary>
        Task<ClientTargetQueueDto?> GetNextQueueItemAsync(Guid clientLicenseId);
        Task<bool> ClearQueueAsync(Guid clientLicenseId);
        Task<SchedulerMode> GetSchedulerModeAsync(Guid clientLicenseId);
        Task<bool> SetSchedulerModeAsync(UpdateSchedulerModeDto dto);
    }
}
