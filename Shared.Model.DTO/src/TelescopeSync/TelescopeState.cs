namespace Shared.Model.DTO.TelescopeSync;

/// <summary>
/// Zero is Idle, the default for an unset state.
/// </summary>
public enum TelescopeState
{
    Idle = 0,              // Ready, no sequence running
    Initializing = 1,      // Running startup sequence
    Slewing = 2,           // Moving to target
    Focusing = 3,          // Running autofocus
    Imaging = 4,           // Capturing exposures
    Dithering = 5,         // Between exposures
    ChangingFilter = 6,    // Switching filters
    MeridianFlip = 7,      // Performing meridian flip
    Paused = 8,            // Sequence paused by user
    Error = 9,             // Error state
    ShuttingDown = 10      // Running shutdown sequence
}
