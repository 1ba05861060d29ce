/*
 * Carries one equipment setup for telescope sync export and import: optics, camera sensor, field
 * of view, pixel scale and filter names. Field of view and pixel scale are plain stored
 * properties, so nothing here recomputes them from the sensor and optics values.
 */
namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// DTO for exporting/importing equipment configurations for telescope synchronization
    /// </summary>
    public class EquipmentExportDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public double TelescopeFocalLengthMm { get; set; }
        public double TelescopeApertureMm { get; set; }
        public double CameraPixelSizeMicrons { get; set; }
        public int CameraResolutionX { get; set; }
        public int CameraResolutionY { get; set; }
        public double FovWidthDegrees { get; set; }
        public double FovHeightDegrees { get; set; }
        public double PixelScaleArcsecPerPixel { get; set; }
        public List<string> AvailableFilters { get; set; } = new();
    }
}
