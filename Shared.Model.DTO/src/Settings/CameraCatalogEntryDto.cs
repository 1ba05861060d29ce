/*
 * Describes a camera model from a catalog: its sensor size in pixels, pixel size, mono and cooling
 * flags, and an optional quantum efficiency.
 */
namespace Shared.Model.DTO.Settings;

public class CameraCatalogEntryDto
{
    public Guid Id { get; set; }
    public bool IsCooled { get; set; }
    public bool IsMono { get; set; }
    public string? Manufacturer { get; set; }
    public string? Name { get; set; }
    public double PixelSize { get; set; }
    public int PixelX { get; set; }
    public int PixelY { get; set; }
    public double? QuantumEfficiencyPercent { get; set; }
}
