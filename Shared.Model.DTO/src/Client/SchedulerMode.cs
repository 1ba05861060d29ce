/*
 * Scheduler modes; Automatic is listed first, so it is 0 and the default.
 */
namespace Shared.Model.DTO.Client;

public enum SchedulerMode
{
    Automatic,
    Manual,
    Normal
}
