/*
 * Declares scheduled session calls: reads by date range, single date, target or id; single and
 * batch create; update; deletes by id, by target, or by date range; and completion with an actual
 * duration.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface IScheduledSessionApiService
{
    Task<List<ScheduledSessionDto>> GetSessionsAsync(DateTime startDate, DateTime endDate);
    Task<List<ScheduledSessionDto>> GetSessionsByDateAsync(DateTime date);
    Task<List<ScheduledSessionDto>> GetSessionsByTargetAsync(Guid targetId);
    Task<ScheduledSessionDto?> GetSessionByIdAsync(Guid id);
    Task<ScheduledSessionDto?> CreateSessionAsync(ScheduledSessionDto session);
    /// <summary>
    /// The batch create takes and returns a list, and the returned list is nullable.
    /// </summary>
    Task<List<ScheduledSessionDto>?> CreateSessionsAsync(List<ScheduledSessionDto> sessions);
    Task<ScheduledSessionDto?> UpdateSessionAsync(ScheduledSessionDto sessionDto);
    Task<bool> DeleteSessionAsync(Guid id);
    Task<bool> DeleteSessionsByTargetAsync(Guid targetId);
    /// <summary>
    /// A range delete is scoped to one observatory and equipment pair, so both ids must be given.
    /// </summary>
    Task<bool> DeleteSessionsByDateRangeAsync(DateTime startDate, DateTime endDate, Guid observatoryId, Guid equipmentId);
    /// <summary>
    /// The actual duration is passed as a double number of minutes.
    /// </summary>
    Task<ScheduledSessionDto?> CompleteSessionAsync(Guid id, double actualDurationMinutes);
}
