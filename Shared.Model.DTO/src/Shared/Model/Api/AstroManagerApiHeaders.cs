/*
 * Custom HTTP header names for client name, version and platform, API version and server version;
 * CurrentApiVersion is a header value, not a name.
 */
namespace Shared.Model.Api;

public static class AstroManagerApiHeaders
{
    public const string ClientName = "X-AstroManager-Client";
    public const string ClientVersion = "X-AstroManager-Client-Version";
    public const string ClientPlatform = "X-AstroManager-Client-Platform";
    public const string ApiVersion = "X-AstroManager-Api-Version";
    public const string ServerVersion = "X-AstroManager-Server-Version";
    public const string CurrentApiVersion = "1";
}
