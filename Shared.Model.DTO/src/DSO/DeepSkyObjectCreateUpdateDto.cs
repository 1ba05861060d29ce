/*
 * Fields sent to create or edit a deep sky object: identifier, alternative names, position,
 * constellation, magnitudes, size, position angle, distance, morphology, popularity and notes.
 */
namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectCreateUpdateDto
{
    public string AlternativeNames { get; set; } = string.Empty;
    public string? Constellation { get; set; }
    /// <summary>
    /// Declination and right ascension are the only non-nullable numbers here, so they read as 0
    /// when unset.
    /// </summary>
    public double Declination { get; set; }
    public double? Distance { get; set; }
    public string? Identifier { get; set; }
    public double? MagnitudeP { get; set; }
    public double? MagnitudeV { get; set; }
    public string? MorphType { get; set; }
    public string? Notes { get; set; }
    public int? Popularity { get; set; }
    public double? PositionAngle { get; set; }
    public double RightAscension { get; set; }
    public double? SizeMaxArcmin { get; set; }
    public double? SizeMinArcmin { get; set; }
}
