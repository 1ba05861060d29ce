/*
 * Switches one client license to a given scheduler mode.
 */
namespace Shared.Model.DTO.Client;

public class UpdateSchedulerModeDto
{
    public Guid ClientLicenseId { get; set; }
    public SchedulerMode Mode { get; set; }
}
