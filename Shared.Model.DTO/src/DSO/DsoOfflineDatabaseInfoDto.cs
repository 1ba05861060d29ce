/*
 * Version, last update time and object count of the offline object database.
 */
namespace Shared.Model.DTO.DSO;

public class DsoOfflineDatabaseInfoDto
{
    public string? DatabaseVersion { get; set; }
    public DateTime LastUpdated { get; set; }
    public int TotalObjects { get; set; }
}
