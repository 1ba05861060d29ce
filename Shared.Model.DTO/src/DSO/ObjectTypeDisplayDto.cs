/*
 * Label and value pair for displaying an object type; both start empty.
 */
namespace Shared.Model.DTO.DSO;

public class ObjectTypeDisplayDto
{
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
