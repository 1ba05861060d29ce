/*
 * Value and display-name pairs that back scheduler dropdowns: a nullable target selection
 * strategy, a goal completion behavior, and a filter pattern string. Each label defaults to empty.
 */
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

namespace Blazor.UI.RCL.Components.Scheduler;

public class StrategyOption
{
    public TargetSelectionStrategy? Value { get; set; }
    public string DisplayName { get; set; } = string.Empty;
}

public class BehaviorOption
{
    public GoalCompletionBehavior Value { get; set; }
    public string DisplayName { get; set; } = string.Empty;
}

public class FilterPatternOption
{
    public string Value { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
