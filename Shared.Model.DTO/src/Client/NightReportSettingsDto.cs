/*
 * Per-license settings for automatic night reports and the email recipients they go to.
 */
namespace Shared.Model.DTO.Client;

public class NightReportSettingsDto
{
    public bool AutoGenerateReport { get; set; }
    public Guid ClientLicenseId { get; set; }
    public string? EmailRecipients { get; set; }
}
