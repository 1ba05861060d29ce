/*
 * Carries the input for a new scheduler target template. It matches SchedulerTargetTemplateDto
 * except that it has no Id or IsSystemDefault, and DitherEveryX, FilterBatchSize and
 * MaxSequenceTimeMinutes may be null here where that type requires values.
 */
namespace Shared.Model.DTO.Scheduler;

public class CreateSchedulerTargetTemplateDto
{
    public string? Description { get; set; }
    public int DisplayOrder { get; set; }
    public int? DitherEveryX { get; set; }
    public Guid EquipmentId { get; set; }
    public int? FilterBatchSize { get; set; }
    public string? FilterShootingPattern { get; set; }
    /// <summary>
    /// Held as free text, not as the GoalCompletionBehavior enum, and the property name is spelled
    /// differently from the enum.
    /// </summary>
    public string? GoalCompletionBehaviour { get; set; }
    public int? LowerPriorityTo { get; set; }
    public double? MaxHoursPerNight { get; set; }
    public double? MaxMoonPhasePercent { get; set; }
    public int? MaxSequenceTimeMinutes { get; set; }
    public TimeSpan? MaxStartTime { get; set; }
    public double? MinAltitude { get; set; }
    public double? MinMoonPhasePercent { get; set; }
    public int? MinSessionDurationMinutes { get; set; }
    public TimeSpan? MinStartTime { get; set; }
    public string? MoonAvoidanceProfilesJson { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool? UseMoonAvoidance { get; set; }
}
