namespace Blazor.UI.RCL.Components.Pages.ATarget;

/// <summary>
/// One field-of-view frame drawn on the small sky atlas: its label, colour, centre, size and
/// rotation. The centre may be null when the rig has no position.
/// </summary>
public class MiniSkyAtlasFovOverlay
{
    public string Name { get; set; } = string.Empty;
    public string Color { get; set; } = string.Empty;
    public double? CenterRaHours { get; set; }
    public double? CenterDecDegrees { get; set; }
    public double WidthDegrees { get; set; }
    public double HeightDegrees { get; set; }
    public double RotationDegrees { get; set; }
}
