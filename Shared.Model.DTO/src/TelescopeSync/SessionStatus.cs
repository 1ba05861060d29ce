namespace Shared.Model.DTO.TelescopeSync;

/// <summary>
/// Zero is NotStarted, so an uninitialized status reads as not started.
/// </summary>
public enum SessionStatus
{
    NotStarted = 0,      // Initial state before any action
    Running = 1,         // Sequence is actively executing
    Paused = 2,          // User has paused the sequence
    Completed = 3,       // All targets complete or meets end condition
    Aborted = 4,         // User manually aborted
    Error = 5            // Error condition occurred
}
