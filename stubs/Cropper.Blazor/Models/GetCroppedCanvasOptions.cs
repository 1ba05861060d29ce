// Stand-in for the Cropper.Blazor package, which no registry serves: only the members this program calls.
namespace Cropper.Blazor.Models;

/// <summary>
/// Size of the canvas the crop is drawn on. With one of the two given the other follows from the
/// crop box's ratio; with neither the canvas has the crop's size in image pixels.
/// </summary>
public class GetCroppedCanvasOptions
{
    public decimal? Width { get; set; }

    public decimal? Height { get; set; }
}
