/*
 * Four reactions to scheduler errors; an unset value is MarkInactive, the first member.
 */
namespace Shared.Model.DTO.Scheduler;

public enum ErrorBehavior
{
    MarkInactive,
    SkipTargetForRetryTime,
    Stop,
    WaitAndRetry
}
