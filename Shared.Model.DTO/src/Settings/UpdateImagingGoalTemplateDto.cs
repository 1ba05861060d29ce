/*
 * Request body for updating an imaging goal template by Id; it reuses the create item type for its
 * goals.
 */
namespace Shared.Model.DTO.Settings;

public class UpdateImagingGoalTemplateDto
{
    public string Description { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public Guid? EquipmentId { get; set; }
    public List<CreateImagingGoalTemplateItemDto> Goals { get; set; } = new();
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
