/*
 * Editable fields of a client license: name, expiry, machine id, and automatic image grading with
 * its criteria set.
 */
namespace Shared.Model.DTO.Client;

public class UpdateClientLicenseDto
{
    public bool AutoImageGradingEnabled { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public DateTime? ExpiresAt { get; set; }
    public Guid? ImageGradingCriteriaSetId { get; set; }
    public string? MachineId { get; set; }
}
