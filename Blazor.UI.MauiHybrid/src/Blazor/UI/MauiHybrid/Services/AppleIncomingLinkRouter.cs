using Blazor.UI.RCL.Services;

namespace Blazor.UI.MauiHybrid.Services;

/// <summary>
/// Resolves incoming link payloads on Apple platforms (iOS, macOS Catalyst)
/// into AstroManager routes and enqueues them.
/// </summary>
internal static class AppleIncomingLinkRouter
{
    /// <summary>
    /// Returns false without queuing anything when the link is not a known AstroManager URL, so the
    /// caller can hand it to other handlers.
    /// </summary>
    public static bool TryHandle(string link)
    {
        if (AstroManagerLinkParser.TryGetInternalRouteFromKnownAstroUrls(link, out var route))
        {
            PushNotificationOpenService.QueueFromPlatform(new PushNotificationOpenRequest
            {
                Route = route
            });

            return true;
        }

        return false;
    }
}
