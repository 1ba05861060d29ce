/*
 * Progress of one imaging goal against its exposure template: the counts and times reached, the
 * goal amounts and the remaining time, with the template both nested and referenced by id.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class ImagingGoalDto
{
    public int CompletedExposures { get; set; }
    public double CompletedTimeHours { get; set; }
    public double CompletedTimeMinutes { get; set; }
    public double CompletionPercentage { get; set; }
    /// <summary>
    /// Has no initialiser, so it is null until assigned.
    /// </summary>
    public ExposureTemplateDto ExposureTemplate { get; set; }
    public Guid ExposureTemplateId { get; set; }
    public int ExposureTimeSeconds { get; set; }
    public ECameraFilter Filter { get; set; }
    public string? FilterName { get; set; }
    public int FilterPriority { get; set; }
    /// <summary>
    /// The goal size appears both as an exposure count and as times in hours and minutes; this
    /// class does not keep them consistent with each other.
    /// </summary>
    public int GoalExposureCount { get; set; }
    public double GoalTimeHours { get; set; }
    public double GoalTimeMinutes { get; set; }
    public Guid Id { get; set; }
    public bool IsCompleted { get; set; }
    public bool IsEnabled { get; set; }
    public Guid PinpointPanelId { get; set; }
    public int Priority { get; set; }
    public double RemainingTimeMinutes { get; set; }
    public int ScheduledTimeMinutes { get; set; }
}
