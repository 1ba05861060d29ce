/*
 * Criteria that target selection can favour first, such as altitude, priority, progress or moon
 * avoidance.
 */
namespace Shared.Model.Enums;

public enum TargetSelectionStrategy
{
    AltitudeFirst,
    GoalCompletionFirst,
    HighestCompletionFirst,
    HighestProgress,
    HighestTimeFirst,
    MoonAvoidanceFirst,
    PriorityFirst,
    TimeFirst
}
