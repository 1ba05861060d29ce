/*
 * Actions a safety rule can take: park, notify, or stop and disable the active sequence.
 */
namespace Shared.Model.DTO.Settings;

public enum SchedulerViolationAction
{
    Park,
    SendNotification,
    StopAndDisableActiveSequence
}
