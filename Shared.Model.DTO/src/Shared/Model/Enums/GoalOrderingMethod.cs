/*
 * Choices for ordering goals: base goals first, custom goals first, or by priority.
 */
namespace Shared.Model.Enums;

public enum GoalOrderingMethod
{
    BaseFirst,
    BaseGoalsFirst,
    ByPriority,
    CustomFirst,
    CustomGoalsFirst
}
