/*
 * Result of importing a catalog by name pattern: the imported, updated and skipped counts.
 */
namespace Shared.Model.DTO.Master;

public class CatalogImportDto
{
    public string CatalogPattern { get; set; } = string.Empty;
    public int ImportedCount { get; set; }
    public int SkippedCount { get; set; }
    public int UpdatedCount { get; set; }
}
