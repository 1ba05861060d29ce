/*
 * What a rule does when its data is unknown: only log it, or warn and then stop.
 */
namespace Shared.Model.DTO.Settings;

public enum RuntimeSafetyUnknownDataBehavior
{
    LogOnly,
    TriggerWarningThenStop
}
