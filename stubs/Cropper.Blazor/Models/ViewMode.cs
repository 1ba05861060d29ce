// Stand-in for the Cropper.Blazor package, which no registry serves: only the members this program calls.
namespace Cropper.Blazor.Models;

/// <summary>Limits of the crop box. Without a view mode the box may leave the image.</summary>
public enum ViewMode
{
    /// <summary>The crop box stays on the image.</summary>
    Viewmode1 = 1
}
