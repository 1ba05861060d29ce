namespace Blazor.UI.RCL.Components.Pages.AImage
{
    /// <summary>
    /// How the preview image is scaled into its viewport.
    /// </summary>
    public enum ZoomMode
    {
        FIT,
        ONE_TO_ONE
    }

    /// <summary>
    /// Stretch applied to the linear pixel data before it is shown.
    /// </summary>
    public enum StretchPreset
    {
        STANDARD,
        AGGRESSIVE
    }

    /// <summary>
    /// Region of the image covered by the sharper detail overlay.
    /// </summary>
    public sealed class ProgressiveDetailOverlayRegion
    {
    }
}
