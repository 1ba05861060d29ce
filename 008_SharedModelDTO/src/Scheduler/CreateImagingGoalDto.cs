using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class CreateImagingGoalDto
{
    public double CompletedExposures { get; set; }
    public string? ExposureTemplate { get; set; }
    public Guid? ExposureTemplateId { get; set; }
    public int? ExposureTimeSeconds { get; set; }
    public ECameraFilter? Filter { get; set; }
    public int? FilterPriority { get; set; }
    public int GoalExposureCount { get; set; }
    public Guid Id { get; set; }
    public bool IsEnabled { get; set; }
}
