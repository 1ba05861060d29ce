/*
 * Log severities ordered by number, from Trace at 0 to Critical at 5.
 */
namespace Shared.Model.DTO.TelescopeSync;

public enum LogLevel
{
    Trace = 0,
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4,
    Critical = 5
}
