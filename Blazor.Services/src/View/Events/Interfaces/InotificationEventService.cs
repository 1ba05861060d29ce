using Shared.Model.Common;

namespace Blazor.Services.View.Events.Interfaces
{
    /// <summary>
    /// Service for showing toast notifications in the Blazor interface
    /// </summary>
    public interface INotificationEventService
    {
        /// <summary>
        /// Event triggered when a notification is added or cleared
        /// </summary>
        event Func<Task>? OnNotificationsChanged;

        /// <summary>
        /// Notify that the notification count changed
        /// </summary>
        Task NotifyChangeAsync();

        /// <summary>
        /// Event triggered when a toast should be shown
        /// </summary>
        event Action<EToastType, string, string, int>? OnShow;

        /// <summary>
        /// Show a toast notification
        /// </summary>
        void ShowToast(EToastType type, string message, string title = "Success", int timeout = 5000);
    }
}
