namespace Blazor.Model.Enums;

/// <summary>
/// None is 0, so an unset TargetGroupByOption means no grouping.
/// </summary>
public enum TargetGroupByOption
{
    None = 0,
    ObjectType = 1,
    Status = 2,
    Observatory = 3,
    Equipment = 4,
    PriorityRange = 5,
    SchedulerTemplate = 6
}
