namespace Shared.Model.DTO.Settings;

public class EquipmentDto
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string? NameOfEquipment { get; set; }
    public CameraDto? Camera { get; set; }
    public TelescopeDto? Telescope { get; set; }
    public Guid? CatalogCameraId { get; set; }
    public string? CatalogCameraName { get; set; }
    public bool CatalogCameraSelectionTouched { get; set; }
    public List<EquipmentFilterAssignmentDto> AssignedFilters { get; set; } = new();
    public Dictionary<string, string> FilterNameMappings { get; set; } = new();
    public List<ECameraFilter> Filters { get; set; } = new();
    public List<string> NinaReportedFilterNames { get; set; } = new();
    public bool HasRotator { get; set; }
    public bool EnableMosaic { get; set; }
    public int MosaicPanelsX { get; set; }
    public int MosaicPanelsY { get; set; }
    public double MosaicOverlapPercent { get; set; }
    public bool MosaicUseRotator { get; set; }
    public bool ShowAsOverlay { get; set; }
    public bool IsOverlayVisible { get; set; }
    public string? OverlayColor { get; set; }
    public double OverlayRotationDegrees { get; set; }
    public bool IsPositionLocked { get; set; }
    public double LockedRA { get; set; }
    public double LockedDec { get; set; }

    /// <summary>
    /// Focal length in millimetres after the barlow/reducer factor, or 0 when unknown.
    /// </summary>
    public double EffectiveFocalLength
        => (Telescope?.FocalLength ?? 0) * (Telescope?.BarlowReducer is > 0 ? Telescope.BarlowReducer : 1.0);

    /// <summary>Camera model name, as the camera is named; null without a camera.</summary>
    public string? CameraModel => Camera?.Name;

    /// <summary>Optical tube name, as the telescope is named; null without a telescope.</summary>
    public string? OpticalTubeModel => Telescope?.NameTelescope;

    /// <summary>Effective focal length in millimetres, null when unknown.</summary>
    public double? FocalLength => EffectiveFocalLength > 0 ? EffectiveFocalLength : null;

    /// <summary>Telescope aperture in millimetres, null when unknown.</summary>
    public double? Aperture => Telescope?.Aperture is > 0 ? Telescope.Aperture : null;

    /// <summary>Focal ratio (effective focal length / aperture), 0 when unknown.</summary>
    public double FocalRatio
        => Telescope?.Aperture is > 0 ? EffectiveFocalLength / Telescope.Aperture : 0;

    /// <summary>Image scale in arcseconds per pixel, 0 when unknown.</summary>
    public double PixelScale
        => EffectiveFocalLength > 0 && Camera?.PixelSize is > 0 ? 206.265 * Camera.PixelSize / EffectiveFocalLength : 0;

    /// <summary>Field of view as "W' x H'" in arcminutes.</summary>
    public string FOV
    {
        get
        {
            var fov = CalculateEquipmentFOV();
            return fov.DisplayString;
        }
    }

    public string DisplayStringSizeDataCompact
    {
        get
        {
            var fov = CalculateEquipmentFOV();
            return $"{NameOfEquipment} ({fov.DisplayString}, {PixelScale:0.00}\"/px)";
        }
    }

    /// <summary>
    /// Field of view of the camera sensor through the telescope, in arcminutes. Width and height
    /// are 0 when focal length, pixel size or sensor size is unknown.
    /// </summary>
    public (double Width, double Height, string DisplayString) CalculateEquipmentFOV()
    {
        var focal = EffectiveFocalLength;
        var pixelSize = Camera?.PixelSize ?? 0;
        var pixelsX = Camera?.PixelX ?? 0;
        var pixelsY = Camera?.PixelY ?? 0;
        if (focal <= 0 || pixelSize <= 0 || pixelsX <= 0 || pixelsY <= 0)
        {
            return (0, 0, "-");
        }

        // Arcminutes per millimetre of sensor at this focal length: 3437.75 / focal.
        double width = 3437.75 * (pixelSize * pixelsX / 1000.0) / focal;
        double height = 3437.75 * (pixelSize * pixelsY / 1000.0) / focal;
        return (width, height, $"{width:0.0}' x {height:0.0}'");
    }

    public string GetDisplayCameraName()
        => !string.IsNullOrWhiteSpace(Camera?.Name) ? Camera!.Name!
            : !string.IsNullOrWhiteSpace(CatalogCameraName) ? CatalogCameraName!
            : string.Empty;
}
