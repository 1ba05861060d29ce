namespace Shared.Model.DTO.Scheduler;

public class CreateImagingGoalDto
{
    public double CompletedExposures { get; set; }
    public Guid? ExposureTemplateId { get; set; }
    public double GoalExposureCount { get; set; }
    public Guid Id { get; set; }
    public bool IsEnabled { get; set; }
}
