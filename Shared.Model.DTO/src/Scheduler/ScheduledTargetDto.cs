/*
 * A scheduled target as sent to clients: coordinates, size and magnitude, status and priority,
 * imaging goals, mosaic layout with its panels, an optional linked template, and cached preview
 * images carried as base64 text.
 */
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;

namespace Shared.Model.DTO.Scheduler;

public class ScheduledTargetDto
{
    /// <summary>
    /// The content type and data of a cached AstroBin image are kept as separate strings, and both
    /// may be null.
    /// </summary>
    public string? AstroBinCachedImageContentType { get; set; }
    public string? AstroBinCachedImageDataBase64 { get; set; }
    public string? AstroBinImageId { get; set; }
    public string? AstroBinImageUrl { get; set; }
    public CapturedImageSummaryDto? CapturedImagesSummary { get; set; }
    public double CompletionPercentage { get; set; }
    public DateTime? CreatedAt { get; set; }
    public double Declination { get; set; }
    public string? Description { get; set; }
    public double Distance { get; set; }
    public DateTime? EffectiveNightDate { get; set; }
    public bool EnableCloudCaptureUploads { get; set; }
    public Guid EquipmentId { get; set; }
    public GoalOrderingMethod GoalOrderingMethod { get; set; }
    public bool HasPanels { get; set; }
    /// <summary>
    /// Unlike the AstroBin content type, this one defaults to empty rather than null, while its
    /// data stays nullable.
    /// </summary>
    public string HipsImageContentType { get; set; } = string.Empty;
    public string? HipsImageDataBase64 { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Every collection here starts as an empty list, except RelevantFilters, which is null until
    /// set.
    /// </summary>
    public List<ImagingGoalDto> ImagingGoals { get; set; } = new();
    public bool IsMosaic { get; set; }
    public double? MagnitudeV { get; set; }
    public double MosaicOverlapPercent { get; set; }
    public MosaicPanelOrderingMethod MosaicPanelOrderingMethod { get; set; }
    /// <summary>
    /// Panel counts along each axis; Panels holds the panel records, and this class does not keep
    /// that list in step with these counts.
    /// </summary>
    public int MosaicPanelsX { get; set; }
    public int MosaicPanelsY { get; set; }
    public MosaicShootingStrategy MosaicShootingStrategy { get; set; }
    public bool MosaicUseRotator { get; set; }
    public string? Name { get; set; }
    public string? Notes { get; set; }
    public string? ObjectType { get; set; }
    public Guid ObservatoryId { get; set; }
    public double? PA { get; set; }
    public List<ScheduledTargetPanelDto> Panels { get; set; } = new();
    public int Priority { get; set; }
    public List<ECameraFilter>? RelevantFilters { get; set; }
    public int RepeatCount { get; set; }
    public double RightAscension { get; set; }
    /// <summary>
    /// The nested template and its id are separate properties, and this class does not keep them
    /// consistent.
    /// </summary>
    public SchedulerTargetTemplateDto? SchedulerTargetTemplate { get; set; }
    public Guid? SchedulerTargetTemplateId { get; set; }
    public bool ShowImage { get; set; }
    public double? SizeMaxArcmin { get; set; }
    public double? SizeMinArcmin { get; set; }
    public ScheduledTargetStatus Status { get; set; }
    public bool UseCustomPanelGoals { get; set; }
    public List<string> UserTags { get; set; } = new();
}
