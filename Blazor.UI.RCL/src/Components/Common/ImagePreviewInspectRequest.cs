namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// A point of a shown image the user asked to inspect, as fractions (0..1) of the image's width
/// and height.
/// </summary>
public sealed record ImagePreviewInspectRequest(double NormalizedX, double NormalizedY);
