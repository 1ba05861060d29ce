using Shared.Model.DTO.Master;

namespace Shared.Model.DTO.DSO;

/// <summary>
/// Builds objects that stand for a bare sky position rather than a catalogued object. Such an
/// object has no database id unless one is given, and its type's base type is "Position", which
/// the pages test to show coordinates instead of a name.
/// </summary>
public static class DeepSkyObjectDtoExtensions
{
    public const string PositionBaseType = "Position";

    /// <summary>
    /// The name defaults to the coordinates as given, e.g. "Position 83.8221, -5.3911".
    /// </summary>
    public static DeepSkyObjectDto CreateFromCoordinates(
        double rightAscension,
        double declination,
        string? constellation,
        string? name = null,
        Guid? id = null)
    {
        var identifier = string.IsNullOrWhiteSpace(name)
            ? FormattableString.Invariant($"Position {rightAscension:F4}, {declination:F4}")
            : name;
        return new DeepSkyObjectDto
        {
            Id = id ?? Guid.Empty,
            Identifier = identifier,
            PrimaryName = identifier,
            DisplayName = identifier,
            RightAscension = rightAscension,
            Declination = declination,
            Constellation = constellation,
            SimbadObjectType = new SimbadObjectTypeDto { BaseType = PositionBaseType },
        };
    }

    /// <summary>
    /// A detail holding only the position object: no chart data, image or opposition date yet.
    /// </summary>
    public static DeepSkyObjectDetailDto CreateDetailFromCoordinates(
        double rightAscension,
        double declination,
        string? constellation)
        => new() { DSO = CreateFromCoordinates(rightAscension, declination, constellation) };
}
