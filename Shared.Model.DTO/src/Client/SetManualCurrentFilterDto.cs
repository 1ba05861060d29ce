/*
 * Sets a license's current filter by hand, optionally for one piece of equipment.
 */
namespace Shared.Model.DTO.Client;

public class SetManualCurrentFilterDto
{
    public Guid ClientLicenseId { get; set; }
    public string CurrentFilter { get; set; } = string.Empty;
    public Guid? EquipmentId { get; set; }
}
