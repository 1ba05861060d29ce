/*
 * Label and value pair for displaying a constellation; both start empty.
 */
namespace Shared.Model.DTO.DSO;

public class ConstellationDisplayDto
{
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
