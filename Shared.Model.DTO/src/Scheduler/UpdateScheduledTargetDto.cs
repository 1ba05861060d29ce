/*
 * Input for editing a scheduled target identified by Id: its coordinates, mosaic layout, goals and
 * filters, but none of the cached image fields of ScheduledTargetDto.
 */
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;

namespace Shared.Model.DTO.Scheduler;

public class UpdateScheduledTargetDto
{
    public double Declination { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Nullable here, though ScheduledTargetDto.Distance is a plain double.
    /// </summary>
    public double? Distance { get; set; }
    public bool EnableCloudCaptureUploads { get; set; }
    public GoalOrderingMethod GoalOrderingMethod { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Goals arrive as CreateImagingGoalDto items, and the list starts empty.
    /// </summary>
    public List<CreateImagingGoalDto> ImagingGoals { get; set; } = new();
    public bool IsMosaic { get; set; }
    public double? MagnitudeV { get; set; }
    public double MosaicOverlapPercent { get; set; }
    public MosaicPanelOrderingMethod MosaicPanelOrderingMethod { get; set; }
    public int MosaicPanelsX { get; set; }
    public int MosaicPanelsY { get; set; }
    public MosaicShootingStrategy MosaicShootingStrategy { get; set; }
    public bool MosaicUseRotator { get; set; }
    public string? Name { get; set; }
    public string? Notes { get; set; }
    public string? ObjectType { get; set; }
    public double? PA { get; set; }
    public int Priority { get; set; }
    /// <summary>
    /// Starts as an empty list, whereas ScheduledTargetDto.RelevantFilters is null until set.
    /// </summary>
    public List<ECameraFilter> RelevantFilters { get; set; } = new();
    public int RepeatCount { get; set; }
    public double RightAscension { get; set; }
    /// <summary>
    /// Nullable, so an update can carry no template id.
    /// </summary>
    public Guid? SchedulerTargetTemplateId { get; set; }
    public bool ShowImage { get; set; }
    public double? SizeMaxArcmin { get; set; }
    public double? SizeMinArcmin { get; set; }
    public ScheduledTargetStatus Status { get; set; }
    public bool UpdateSchedulerTargetTemplate { get; set; }
    public bool UseCustomPanelGoals { get; set; }
}
