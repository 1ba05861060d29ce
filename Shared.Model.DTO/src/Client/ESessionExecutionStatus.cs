/*
 * Members are in alphabetical order, so Aborted has the value zero and is the default.
 */
namespace Shared.Model.DTO.Client;

public enum ESessionExecutionStatus
{
    Aborted,
    Completed,
    Failed,
    Imaging,
    Initializing,
    Pending,
    PlateSolving,
    Slewing,
    TimedOut
}
