/*
 * A single scheduler policy flag that defaults to false.
 */
namespace Shared.Model.DTO.Scheduler
{
    public class SchedulerCollaborationTargetPolicyDto
    {
        public bool ExcludeCollaborationTargets { get; set; }
    }
}
