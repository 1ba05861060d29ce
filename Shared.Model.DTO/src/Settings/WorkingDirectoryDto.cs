/*
 * Describes a working directory through its base, archive, calibration and not-imported paths and
 * its sub path segments. GenerateFullPathPreview joins BasePath with the ordered segments and can
 * fill placeholders with example values.
 */
namespace Shared.Model.DTO.Settings;

public class WorkingDirectoryDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? BasePath { get; set; }
    public string? ArchivePath { get; set; }
    public string? CalibrationFilesPath { get; set; }
    public string? NotImportedPath { get; set; }
    public List<SubPathElementDto> SubPathElements { get; set; } = new();

    /// <summary>
    /// BasePath joined with the sub path segments in ascending Order. With example data, each
    /// placeholder key in a segment is replaced by the placeholder's example value.
    /// </summary>
    public string GenerateFullPathPreview(bool withExampleData, List<PathPlaceholderDto>? placeholders)
    {
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(BasePath))
        {
            parts.Add(BasePath);
        }

        // A null SubPathElements counts as empty. OrderBy is stable, so segments with equal Order
        // keep their list order.
        foreach (var element in (SubPathElements ?? new()).OrderBy(e => e.Order))
        {
            var segment = element.PathSegment ?? string.Empty;
            if (withExampleData && placeholders != null)
            {
                foreach (var placeholder in placeholders)
                {
                    if (string.IsNullOrEmpty(placeholder.UniqueName)) continue;
                    // Braces are added to a bare name, so UniqueName Date replaces {Date} in the
                    // segment; a name already starting with a brace is used as is.
                    var key = placeholder.UniqueName.StartsWith('{') ? placeholder.UniqueName : "{" + placeholder.UniqueName + "}";
                    segment = segment.Replace(key, placeholder.ExampleValue ?? string.Empty);
                }
            }
            parts.Add(segment);
        }

        // Path.Combine joins the parts with the platform separator and starts over at any rooted
        // part.
        return parts.Count == 0 ? string.Empty : Path.Combine(parts.ToArray());
    }
}
