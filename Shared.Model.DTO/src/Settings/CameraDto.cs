/*
 * Describes the camera of an equipment set, with flags for cooling, mono sensor and manual filter
 * changes. EquipmentDto derives field of view and pixel scale from its pixel size and sensor width
 * and height.
 */
namespace Shared.Model.DTO.Settings;

public class CameraDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Manufacturer { get; set; }
    public bool CameraMetadataTouched { get; set; }
    public bool IsCooled { get; set; }
    public bool IsMono { get; set; }
    /// <summary>
    /// Where the current filter comes from when ManualFilterChanges is set.
    /// </summary>
    public EManualFilterChangeSource ManualFilterChangeSource { get; set; }
    public bool ManualFilterChanges { get; set; }
    /// <summary>Pixel size in micrometres.</summary>
    public double PixelSize { get; set; }
    /// <summary>Sensor width in pixels.</summary>
    public int PixelX { get; set; }
    /// <summary>Sensor height in pixels.</summary>
    public int PixelY { get; set; }
    public double? QuantumEfficiencyPercent { get; set; }
    public double SkyPA { get; set; }
}
