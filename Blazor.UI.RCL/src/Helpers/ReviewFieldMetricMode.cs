namespace Blazor.UI.RCL.Helpers;

/// <summary>
/// Selects the headline metric shown in the image review UX (Overview chips,
/// filter band, Quality chip, and the star-field colour cycle).
/// </summary>
public enum ReviewFieldMetricMode
{
    /// <summary>
    /// Implicit values 0 and 1 follow declaration order, so reordering changes them.
    /// </summary>
    Hfr,
    Eccentricity,
}
