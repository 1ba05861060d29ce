using System.Collections.Concurrent;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Hand-off point for a notification or link the platform opened the app with: the platform code
/// queues the route before the UI is up, and it stays queued until the app takes it.
/// </summary>
public class PushNotificationOpenService
{
    private static readonly ConcurrentQueue<PushNotificationOpenRequest> PendingRequests = new();

    public static void QueueFromPlatform(PushNotificationOpenRequest request)
    {
        PendingRequests.Enqueue(request);
    }
}

/// <summary>
/// A route inside the app that an opened notification or link leads to.
/// </summary>
public class PushNotificationOpenRequest
{
    public string Route { get; set; } = string.Empty;
}
