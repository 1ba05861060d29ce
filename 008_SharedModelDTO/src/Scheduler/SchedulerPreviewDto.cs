namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewDto
{
    public DateTime? AstronomicalDawn { get; set; }
    public DateTime? AstronomicalDusk { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public List<SchedulerPreviewSessionDto> Sessions { get; set; } = new();
    public string? Statistics { get; set; }
    public bool Success { get; set; }
}
