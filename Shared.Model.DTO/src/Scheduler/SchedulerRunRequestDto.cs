/*
 * Optional start and end dates for a scheduler run.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerRunRequestDto
{
    public DateTime? EndDate { get; set; }
    public DateTime? StartDate { get; set; }
}
