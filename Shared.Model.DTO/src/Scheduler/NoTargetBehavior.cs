/*
 * Three choices for when no target is available; an unset value is ContinueCompletedTargets.
 */
namespace Shared.Model.DTO.Scheduler;

public enum NoTargetBehavior
{
    ContinueCompletedTargets,
    Stop,
    WaitAndRetry
}
