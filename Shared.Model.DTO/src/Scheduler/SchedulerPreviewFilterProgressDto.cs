/*
 * Exposure counts for one filter named as text: the current count, the count expected by the end,
 * and the goal.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewFilterProgressDto
{
    public int CurrentExposures { get; set; }
    public int EstimatedEndExposures { get; set; }
    public string Filter { get; set; } = string.Empty;
    public int GoalExposures { get; set; }
}
