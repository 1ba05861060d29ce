namespace Blazor.UI.RCL.Services;

/// <summary>
/// Service for managing sidebar state across components
/// </summary>
public class SidebarStateService : ISidebarStateService
{
    /// <summary>
    /// Event raised when sidebar state changes
    /// </summary>
    public event Func<Task>? SidebarStateChanged;

    /// <summary>
    /// Notify subscribers that sidebar state has changed
    /// </summary>
    public async Task NotifySidebarStateChangedAsync()
    {
        // A null event means no subscribers, so notifying is a no-op.
        if (SidebarStateChanged != null)
        {
            // Invoke on a multicast Func<Task> awaits only the task returned by the last
            // subscriber, and exceptions from earlier handlers' tasks are not observed here.
            await SidebarStateChanged.Invoke();
        }
    }
}
