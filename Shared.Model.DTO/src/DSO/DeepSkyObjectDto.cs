/*
 * A catalogued deep sky object, or a bare sky position, with its names, coordinates, physical
 * data, SIMBAD type and per-filter moon avoidance profiles. Its methods build a display name and
 * external search links from the same name fields.
 */
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectDto : IObjHasUserFilterMapProfile
{
    public Guid Id { get; set; }
    public string? Identifier { get; set; }
    public string? PrimaryName { get; set; }
    public string? DisplayName { get; set; }
    public string NameList { get; set; } = string.Empty;
    public IEnumerable<ObjectNameDto> Names { get; set; } = new List<ObjectNameDto>();
    public string ForeignOID { get; set; } = string.Empty;
    public string? Constellation { get; set; }
    /// <summary>Right ascension in hours.</summary>
    public double RightAscension { get; set; }
    /// <summary>Declination in degrees.</summary>
    public double Declination { get; set; }
    public double? Distance { get; set; }
    public double? MagnitudeP { get; set; }
    public double? MagnitudeV { get; set; }
    public string? MorphType { get; set; }
    public string? Notes { get; set; }
    public int? Popularity { get; set; }
    public double? PositionAngle { get; set; }
    public double? SizeMaxArcmin { get; set; }
    public double? SizeMinArcmin { get; set; }
    public SimbadObjectTypeDto? SimbadObjectType { get; set; }
    /// <summary>
    /// Starts empty; GetUserFilterMap returns this same dictionary, so edits made through the
    /// interface change this object.
    /// </summary>
    public Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> UserFilterMap { get; set; } = new();

    public Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetUserFilterMap() => UserFilterMap;

    /// <summary>
    /// The display name, followed by the matching name in parentheses when one is given and
    /// differs from it.
    /// </summary>
    public string GetDisplayNameWithMatchingName(string? matchingName = null)
    {
        // Takes the first non-blank of DisplayName and PrimaryName, otherwise Identifier even if
        // it is blank, and otherwise an empty string. For example, a blank DisplayName with
        // PrimaryName "M 42" gives "M 42".
        var name = !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName!
            : !string.IsNullOrWhiteSpace(PrimaryName) ? PrimaryName!
            : Identifier ?? string.Empty;
        // The matching name is added only when it differs ignoring case: "Orion Nebula" gives "M
        // 42 (Orion Nebula)", while "m 42" leaves "M 42".
        if (!string.IsNullOrWhiteSpace(matchingName) && !string.Equals(matchingName, name, StringComparison.OrdinalIgnoreCase))
        {
            return $"{name} ({matchingName})";
        }
        return name;
    }

    /// <summary>
    /// Unlike the display name, this skips only a null Identifier, not a blank one. The text is
    /// percent-encoded, so "M 42" becomes "M%2042".
    /// </summary>
    public string GetTelescopiusUrl()
        => "https://telescopius.com/deep-sky-objects?search=" + Uri.EscapeDataString(Identifier ?? PrimaryName ?? string.Empty);

    public string GetUrlAstrobin()
        => "https://www.astrobin.com/search/?q=" + Uri.EscapeDataString(Identifier ?? PrimaryName ?? string.Empty);
}
