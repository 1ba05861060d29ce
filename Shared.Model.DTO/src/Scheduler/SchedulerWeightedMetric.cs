/*
 * Eleven metrics a criterion can weigh; an unset value is Altitude.
 */
namespace Shared.Model.DTO.Scheduler;

public enum SchedulerWeightedMetric
{
    Altitude,
    Completion,
    CompletionPercentage,
    Moon,
    MoonDistance,
    Observable,
    ObservableTime,
    Priority,
    Remaining,
    RemainingTime,
    ToEndRatio
}
