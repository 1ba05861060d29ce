/*
 * A path placeholder; WorkingDirectoryDto replaces UniqueName with ExampleValue when building a
 * path preview.
 */
namespace Shared.Model.DTO.Settings;

public class PathPlaceholderDto
{
    public string? DisplayName { get; set; }
    public string? ExampleValue { get; set; }
    public string? UniqueName { get; set; }
}
