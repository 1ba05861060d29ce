/*
 * Totals for a preview: planned hours, unfilled hours and utilisation percent.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewStatisticsDto
{
    public double TotalPlannedHours { get; set; }
    public double UnscheduledHours { get; set; }
    public double UtilizationPercent { get; set; }
}
