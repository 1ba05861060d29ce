/*
 * Input for creating a client licence. The three ids are optional, and ClientName and
 * ImagingSoftware default to empty.
 */
namespace Shared.Model.DTO.Client;

public class CreateClientLicenseDto
{
    public bool AutoImageGradingEnabled { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public Guid? EquipmentId { get; set; }
    public Guid? ImageGradingCriteriaSetId { get; set; }
    public string ImagingSoftware { get; set; } = string.Empty;
    public Guid? ObservatoryId { get; set; }
}
