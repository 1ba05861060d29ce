/*
 * A client licence with its links to equipment and observatory. Those ids and names, the expiry,
 * last-seen time, machine id and user email may be null. LicenseKey defaults to empty, and
 * ImageGradingCriteriaSetId is a plain Guid.
 */
namespace Shared.Model.DTO.Client;

public class ClientLicenseDto
{
    public bool AutoImageGradingEnabled { get; set; }
    public string? ClientName { get; set; }
    public Guid? EquipmentId { get; set; }
    public string? EquipmentName { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public Guid Id { get; set; }
    public Guid ImageGradingCriteriaSetId { get; set; }
    public string? ImagingSoftware { get; set; }
    public bool IsActivated { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastSeenAt { get; set; }
    public string LicenseKey { get; set; } = string.Empty;
    public string? MachineId { get; set; }
    public Guid? ObservatoryId { get; set; }
    public string? ObservatoryName { get; set; }
    public string? UserEmail { get; set; }
}
