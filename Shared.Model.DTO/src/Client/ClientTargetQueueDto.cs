/*
 * One entry in a client's target queue, with its QueueOrder position, exposure counts, progress
 * and status. Coordinates and name may be null, and Filters starts empty.
 */
using Shared.Model.DTO.DSO;

namespace Shared.Model.DTO.Client;

public class ClientTargetQueueDto
{
    public int CompletedExposures { get; set; }
    public double? Declination { get; set; }
    public List<UpdateSavedFilterDto> Filters { get; set; } = new();
    public Guid Id { get; set; }
    public int ProgressPercent { get; set; }
    public int QueueOrder { get; set; }
    public double? RightAscension { get; set; }
    public Guid ScheduledTargetId { get; set; }
    public QueueItemStatus Status { get; set; }
    public string? TargetName { get; set; }
    public int TotalExposures { get; set; }
}
