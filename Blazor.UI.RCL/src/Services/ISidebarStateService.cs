/*
 * Declares an event and a notify call for sidebar state changes.
 */
namespace Blazor.UI.RCL.Services;

public interface ISidebarStateService
{
    event Func<Task>? SidebarStateChanged;

    Task NotifySidebarStateChangedAsync();
}
