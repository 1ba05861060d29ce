/*
 * One name of a deep sky object with its catalog and priority.
 */
namespace Shared.Model.DTO.DSO;

public class ObjectNameDto
{
    public string? Catalog { get; set; }
    public Guid DeepSkyObjectId { get; set; }
    public string? Name { get; set; }
    public int Priority { get; set; }
}
