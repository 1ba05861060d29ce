/*
 * Four choices for a finished goal; an unset value is Continue, the first member.
 */
namespace Shared.Model.DTO.Scheduler;

public enum GoalCompletionBehavior
{
    Continue,
    ContinueWithReducedPriority,
    LowerPriority,
    Stop
}
