/*
 * The result of a one-night preview: a success flag and error text, dusk and dawn, the moon phase,
 * planned sessions, skipped targets, unfilled slots and optional totals.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewDto
{
    public DateTime? AstronomicalDawn { get; set; }
    public DateTime? AstronomicalDusk { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public double MoonPhasePercent { get; set; }
    public List<SchedulerPreviewSessionDto> Sessions { get; set; } = new();
    public List<SchedulerPreviewSkippedTargetDto> SkippedTargets { get; set; } = new();
    /// <summary>
    /// The lists start empty, while Statistics and the dusk and dawn times may be null.
    /// </summary>
    public SchedulerPreviewStatisticsDto? Statistics { get; set; }
    public bool Success { get; set; }
    public double TotalImagingMinutes { get; set; }
    public List<UnscheduledSlotDto> UnscheduledSlots { get; set; } = new();
}
