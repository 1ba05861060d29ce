/*
 * A target's id and name, with an optional UTC time until which it stays inactive.
 */
namespace Shared.Model.DTO.Scheduler;

public class ScheduledTargetTemporarySkipDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public DateTime? TemporaryInactiveUntilUtc { get; set; }
}
