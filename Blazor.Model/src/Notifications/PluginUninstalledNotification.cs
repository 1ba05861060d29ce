/*
 * Carries no data, so the notification type itself is the whole message.
 */
namespace Blazor.Model.Notifications;

public class PluginUninstalledNotification
{
}
