/*
 * Declares session monitoring reads: active sessions, one session's status by observatory and
 * equipment ids, and recent captured images, optionally for one target, ten by default.
 */
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Scheduler;

public interface ISessionMonitorApiService
{
    Task<List<SessionStatusDto>?> GetActiveSessionsAsync();
    Task<SessionStatusDto?> GetSessionStatusAsync(Guid observatoryId, Guid equipmentId);
    Task<List<RecentCapturedImageDto>?> GetRecentImagesAsync(Guid? targetId = null, int count = 10);
}
