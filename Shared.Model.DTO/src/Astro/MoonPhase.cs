namespace Shared.Model.DTO.Astro;

/// <summary>
/// Each member name ends in "Moon"; the name is what gets shown.
/// </summary>
public enum MoonPhase
{
    NewMoon,
    FirstQuarterMoon,
    FullMoon,
    LastQuarterMoon
}
