/*
 * Input for editing an exposure template. It has the editable fields of ExposureTemplateDto but no
 * Id and none of that type's display names.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class UpdateExposureTemplateDto
{
    public ETwilightType AcceptableTwilight { get; set; }
    public int Binning { get; set; }
    public int DefaultFilterPriority { get; set; }
    public int DitherEveryX { get; set; }
    public Guid? EquipmentId { get; set; }
    public int ExposureTimeSeconds { get; set; }
    public ECameraFilter Filter { get; set; }
    public Guid? FilterDefinitionId { get; set; }
    /// <summary>
    /// Defaults to empty here rather than null.
    /// </summary>
    public string FilterName { get; set; } = string.Empty;
    public int Gain { get; set; }
    public bool IsActive { get; set; }
    public double MinAltitude { get; set; }
    /// <summary>
    /// Defaults to empty; MeetsMinimumGradeBand treats any value outside A to E as met by every
    /// band.
    /// </summary>
    public string MinGradeBand { get; set; } = string.Empty;
    public Guid? MoonAvoidanceProfileId { get; set; }
    public string Name { get; set; } = string.Empty;
    public Guid? ObservatoryId { get; set; }
    public int Offset { get; set; }
    public string? ReadoutMode { get; set; }
    public ECameraFilter? StandardFilter { get; set; }
}
