/*
 * A new queue order for one license, given as a list of item ids that starts empty.
 */
namespace Shared.Model.DTO.Client;

public class ReorderQueueDto
{
    public Guid ClientLicenseId { get; set; }
    public List<Guid> QueueItemIds { get; set; } = new();
}
