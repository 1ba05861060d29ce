/*
 * Ties a filter to an equipment set through a standard filter, a filter definition or a name,
 * ordered by SortOrder.
 */
namespace Shared.Model.DTO.Settings;

public class EquipmentFilterAssignmentDto
{
    public FilterDefinitionDto? FilterDefinition { get; set; }
    public Guid? FilterDefinitionId { get; set; }
    public string? FilterName { get; set; }
    public Guid Id { get; set; }
    public int SortOrder { get; set; }
    public ECameraFilter? StandardFilter { get; set; }
}
