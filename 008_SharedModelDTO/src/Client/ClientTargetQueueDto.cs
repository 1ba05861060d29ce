namespace Shared.Model.DTO.Client;

public class ClientTargetQueueDto
{
    public Guid Id { get; set; }
    public int QueueOrder { get; set; }
    public QueueItemStatus Status { get; set; }
    public string? TargetName { get; set; }
}
