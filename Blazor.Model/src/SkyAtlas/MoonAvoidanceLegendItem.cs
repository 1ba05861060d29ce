namespace Blazor.Model.SkyAtlas;

/// <summary>
/// Represents an entry in the Moon Avoidance legend.
/// </summary>
public class MoonAvoidanceLegendItem
{
    /// <summary>
    /// The avoidance distance in arcminutes.
    /// </summary>
    public double Distance { get; set; }

    /// <summary>
    /// The color for this distance band.
    /// </summary>
    public string Color { get; set; } = string.Empty;

    /// <summary>
    /// The profile name(s) contributing to this band, comma-separated when shared.
    /// </summary>
    public string ProfileName { get; set; } = string.Empty;

    /// <summary>
    /// Equipment filter names associated with this band, comma-separated when shared.
    /// </summary>
    public string FilterNames { get; set; } = string.Empty;
}
