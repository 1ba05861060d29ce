/*
 * Statuses a scheduled target can have, from planned through to completed or archived.
 */
namespace Shared.Model.Enums;

public enum ScheduledTargetStatus
{
    Active,
    Archived,
    Blocked,
    Cancelled,
    Completed,
    Expiring,
    Failed,
    InProgress,
    Inactive,
    NeverStarted,
    Paused,
    Planned,
    Success
}
