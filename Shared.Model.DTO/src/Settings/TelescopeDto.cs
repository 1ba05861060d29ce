namespace Shared.Model.DTO.Settings;

public class TelescopeDto
{
    public Guid Id { get; set; }
    public string? NameTelescope { get; set; }
    public double Aperture { get; set; }
    public double FocalLength { get; set; }
    /// <summary>
    /// Factor applied to the focal length (1 = none, below 1 a reducer, above 1 a barlow).
    /// </summary>
    public double BarlowReducer { get; set; }
}
