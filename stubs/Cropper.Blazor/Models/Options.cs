// Stand-in for the Cropper.Blazor package, which no registry serves: only the members this program calls.
namespace Cropper.Blazor.Models;

/// <summary>
/// How the cropper behaves. A property left null takes the script's default.
/// </summary>
public class Options
{
    /// <summary>Width / height of the crop box; null or 0 leaves it free.</summary>
    public decimal? AspectRatio { get; set; }

    public ViewMode? ViewMode { get; set; }

    /// <summary>"crop" draws a new box, "move" moves the image, "none" does neither.</summary>
    public string? DragMode { get; set; }

    /// <summary>Share (0..1] of the image the first crop box covers.</summary>
    public decimal? AutoCropArea { get; set; }

    /// <summary>Adds crossorigin="anonymous" to an http(s) image so its pixels can be read back.</summary>
    public bool? CheckCrossOrigin { get; set; }

    public bool? Responsive { get; set; }

    public bool? Restore { get; set; }

    public bool? Modal { get; set; }

    public bool? Guides { get; set; }

    public bool? Center { get; set; }

    public bool? Highlight { get; set; }

    public bool? Background { get; set; }

    public bool? AutoCrop { get; set; }

    public bool? Movable { get; set; }

    /// <summary>Allows rotating; this program never rotates.</summary>
    public bool? Rotatable { get; set; }

    /// <summary>Allows flipping/scaling; this program never scales.</summary>
    public bool? Scalable { get; set; }

    public bool? Zoomable { get; set; }

    public bool? ZoomOnTouch { get; set; }

    public bool? ZoomOnWheel { get; set; }

    public bool? CropBoxMovable { get; set; }

    public bool? CropBoxResizable { get; set; }

    public bool? ToggleDragModeOnDblclick { get; set; }
}
