/*
 * Declares no members, so an instance carries no data.
 */
namespace Shared.Model.DTO.Scheduler;

public class ScheduledTargetStatsDto
{

}
