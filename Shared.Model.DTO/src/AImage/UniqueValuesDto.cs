/*
 * Wraps a list of distinct string values as one object; the list starts empty rather than null.
 */
namespace Shared.Model.DTO.AImage;

public class UniqueValuesDto
{
    public List<string> Values { get; set; } = new();
}
