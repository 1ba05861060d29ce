namespace Blazor.UI.RCL.Components.Pages.AImage
{
    /// <summary>
    /// How the preview image is scaled into its viewport.
    /// </summary>
    public enum ZoomMode
    {
        FIT
    }

    /// <summary>
    /// Stretch applied to the linear pixel data before it is shown.
    /// </summary>
    public enum StretchPreset
    {
        STANDARD
    }

    /// <summary>
    /// Region of the image covered by the sharper detail overlay.
    /// </summary>
    public sealed class ProgressiveDetailOverlayRegion
    {
    }
}
