/*
 * A goal of a number of exposures with one exposure template, with its completed count and enabled
 * flag.
 */
namespace Shared.Model.DTO.Scheduler;

public class CreateImagingGoalDto
{
    public double CompletedExposures { get; set; }
    public Guid ExposureTemplateId { get; set; }
    public int GoalExposureCount { get; set; }
    public Guid Id { get; set; }
    public bool IsEnabled { get; set; }
}
