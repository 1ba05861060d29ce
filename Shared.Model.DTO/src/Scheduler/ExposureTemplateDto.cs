/*
 * Describes one exposure template: its camera settings, filter and limits, plus display names for
 * the linked equipment, observatory and moon avoidance profile next to their nullable ids.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class ExposureTemplateDto
{
    public ETwilightType AcceptableTwilight { get; set; }
    public int Binning { get; set; }
    public int DefaultFilterPriority { get; set; }
    public string? DisplayName { get; set; }
    public int DitherEveryX { get; set; }
    public string? EffectiveFilterName { get; set; }
    public Guid? EquipmentId { get; set; }
    public string? EquipmentName { get; set; }
    public int ExposureTimeSeconds { get; set; }
    /// <summary>
    /// Filter always holds a value, while StandardFilter is nullable and can hold none.
    /// </summary>
    public ECameraFilter Filter { get; set; }
    public Guid? FilterDefinitionId { get; set; }
    public string? FilterName { get; set; }
    public int Gain { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public double MinAltitude { get; set; }
    /// <summary>
    /// ImageGradingUtilities.MeetsMinimumGradeBand treats any value that is not A to E after
    /// trimming and upper-casing as met by every band.
    /// </summary>
    public string? MinGradeBand { get; set; }
    public Guid? MoonAvoidanceProfileId { get; set; }
    public string? MoonAvoidanceProfileName { get; set; }
    public string Name { get; set; } = string.Empty;
    public Guid? ObservatoryId { get; set; }
    public string? ObservatoryName { get; set; }
    public int Offset { get; set; }
    public string? ReadoutMode { get; set; }
    public ECameraFilter? StandardFilter { get; set; }
}
