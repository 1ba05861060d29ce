/*
 * A filter definition reduced to its optional display name.
 */
namespace Shared.Model.DTO.Settings;

public class FilterDefinitionDto
{
    public string? Name { get; set; }
}
