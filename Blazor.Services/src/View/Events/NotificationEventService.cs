/*
 * Relays UI signals to subscribers: an awaited notifications-changed event and a toast request
 * whose title and timeout fall back to defaults.
 */
using Blazor.Services.View.Events.Interfaces;
using Shared.Model.Common;

namespace Blazor.Services.View.Events;

public class NotificationEventService : INotificationEventService
{
    public event Func<Task>? OnNotificationsChanged;
    
    public async Task NotifyChangeAsync()
    {
        if (OnNotificationsChanged != null)
        {
            // With several handlers attached, only the last handler's task is awaited.
            await OnNotificationsChanged();
        }
    }

    public event Action<EToastType, string, string, int>? OnShow;

    public void ShowToast(EToastType type, string message, string title = "Success", int timeout = 5000)
    {
        OnShow?.Invoke(type, message, title, timeout);
    }
}
