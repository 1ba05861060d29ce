namespace Shared.Model.DTO.TelescopeSync;

/// <summary>
/// Zero is Pending, the default for a fresh target.
/// </summary>
public enum TargetStatus
{
    Pending = 0,         // Target not yet started
    InProgress = 1,      // Currently executing
    Completed = 2,       // Meets end condition
    Paused = 3,          // Resume Later open
    Skipped = 4,         // User moved to next target
    Failed = 5           // Error during execution
}
