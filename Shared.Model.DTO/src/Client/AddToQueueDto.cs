/*
 * Links one scheduled target to one client licence; both ids are plain Guids and cannot be null.
 */
namespace Shared.Model.DTO.Client;

public class AddToQueueDto
{
    public Guid ClientLicenseId { get; set; }
    public Guid ScheduledTargetId { get; set; }
}
