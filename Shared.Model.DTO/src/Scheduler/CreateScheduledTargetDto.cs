/*
 * Fields for a new scheduled target on one observatory and equipment: name, object type, optional
 * coordinates and position angle, priority, repeat count, status, cloud upload flag, imaging
 * goals, and an optional template and target-list source.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.Scheduler;

public class CreateScheduledTargetDto
{
    public double? Declination { get; set; }
    public bool EnableCloudCaptureUploads { get; set; }
    public Guid EquipmentId { get; set; }
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<CreateImagingGoalDto> ImagingGoals { get; set; } = new();
    public string? Name { get; set; }
    public string? ObjectType { get; set; }
    public Guid ObservatoryId { get; set; }
    public double? PositionAngle { get; set; }
    public int? Priority { get; set; }
    public int RepeatCount { get; set; }
    public double? RightAscension { get; set; }
    public Guid? SchedulerTargetTemplateId { get; set; }
    public Guid? SourceTargetListItemId { get; set; }
    public ScheduledTargetStatus Status { get; set; }
}
