/*
 * Reports notifications as enabled on every platform, without checking anything.
 */
using Blazor.UI.RCL.Services;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class DefaultPushNotificationPermissionService : IPushNotificationPermissionService
{
    public bool AreNotificationsEnabled() => true;
}
