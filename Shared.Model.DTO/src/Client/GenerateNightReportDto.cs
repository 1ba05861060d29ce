/*
 * Asks for the night report of one client licence for NightDate.
 */
namespace Shared.Model.DTO.Client;

public class GenerateNightReportDto
{
    public Guid ClientLicenseId { get; set; }
    public DateTime NightDate { get; set; }
}
