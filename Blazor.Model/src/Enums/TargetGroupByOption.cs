/*
 * Defines the target grouping options, where several alias names share the numeric value of a
 * primary member.
 */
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
    SchedulerTemplate = 6,
    Target = 7,
    Project = 8,
    CompletionPhase = 9,
    CollaborationGroup = 10,
    Plugin = 11,
    ByAltitude = 12,
    ByTransitOffset = 13,
    ByTransitTime = 14,
    AutofocusTimer = 15,
    TemperatureThreshold = 16,
    MinimumAltitudeThreshold = 17,
    TimeInterval = 18,
    /// <summary>
    /// Aliases from here on add no new values, so Type, ByObjectType and ObjectType are equal, and
    /// parsing any of those names gives 1.
    /// </summary>
    Type = ObjectType,
    Template = SchedulerTemplate,
    Priority = PriorityRange,
    ByObjectType = ObjectType,
    ByStatus = Status,
    ByObservatory = Observatory,
    ByEquipment = Equipment,
    ByPriority = PriorityRange,
    BySchedulerTemplate = SchedulerTemplate
}
