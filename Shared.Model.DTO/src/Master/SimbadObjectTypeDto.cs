/*
 * A SIMBAD object type with its code, label, description, base type, path and comment.
 */
namespace Shared.Model.DTO.Master;

public class SimbadObjectTypeDto
{
    /// <summary>
    /// A base type of "Position" marks a bare sky position built from coordinates rather than a
    /// catalogued object.
    /// </summary>
    public string? BaseType { get; set; }
    public string? Comment { get; set; }
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public string? Label { get; set; }
    public string? OType { get; set; }
    public string? Path { get; set; }
}
