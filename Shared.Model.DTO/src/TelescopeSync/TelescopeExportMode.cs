/*
 * Export modes numbered from 1, so a default 0 matches no member.
 */
namespace Shared.Model.DTO.TelescopeSync;

public enum TelescopeExportMode
{
    PreCalculatedSchedule = 1,
    ScheduledTargets = 2,
}
