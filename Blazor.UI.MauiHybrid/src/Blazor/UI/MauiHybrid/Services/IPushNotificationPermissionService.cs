/*
 * Lets callers ask synchronously whether notifications are enabled for the app.
 */
namespace Blazor.UI.MauiHybrid.Services;

public interface IPushNotificationPermissionService
{
    bool AreNotificationsEnabled();
}
