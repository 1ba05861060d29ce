/*
 * Request body for creating an imaging goal template, with its optional equipment and its
 * per-filter goal items.
 */
namespace Shared.Model.DTO.Settings;

public class CreateImagingGoalTemplateDto
{
    public string Description { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public Guid? EquipmentId { get; set; }
    public List<CreateImagingGoalTemplateItemDto> Goals { get; set; } = new();
    public string Name { get; set; } = string.Empty;
}
