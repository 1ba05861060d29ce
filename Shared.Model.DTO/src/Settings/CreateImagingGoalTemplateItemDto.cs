/*
 * One per-filter goal of a new template: exposure count and length, priority, an enabled flag and
 * an exposure template.
 */
namespace Shared.Model.DTO.Settings;

public class CreateImagingGoalTemplateItemDto
{
    public Guid ExposureTemplateId { get; set; }
    public double ExposureTimeSeconds { get; set; }
    public ECameraFilter Filter { get; set; }
    public int FilterPriority { get; set; }
    public int GoalExposureCount { get; set; }
    public bool IsEnabled { get; set; }
}
