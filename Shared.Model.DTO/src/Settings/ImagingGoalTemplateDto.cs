/*
 * A stored imaging goal template with its per-filter goal items, an optional equipment link and a
 * system default flag.
 */
namespace Shared.Model.DTO.Settings;

public class ImagingGoalTemplateDto
{
    public string? Description { get; set; }
    public Guid? EquipmentId { get; set; }
    public List<ImagingGoalTemplateItemDto> Goals { get; set; } = new();
    public Guid Id { get; set; }
    public bool IsSystemDefault { get; set; }
    public string Name { get; set; } = string.Empty;
}
