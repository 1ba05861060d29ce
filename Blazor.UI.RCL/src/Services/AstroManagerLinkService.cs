/*
 * Maps links of any form to in-app routes, and builds outward URLs from routes.
 * AstroManagerLinkParser is pure static logic that accepts relative paths, custom-scheme URIs, and
 * http(s) URLs whose host and port match a known base, with special handling for "/open?route="
 * and the billing checkout result page. AstroManagerLinkService feeds it the NavigationManager
 * base URI and the AstroSiteUrl or FrontendUrl setting. OpenAsync navigates inside the app when a
 * route resolves and otherwise hands the absolute URL to the launcher. The To*Url methods first
 * resolve the route, throwing if it cannot be resolved, and then build web, share, smart-open or
 * custom-scheme URLs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;

namespace Blazor.UI.RCL.Services;

public static class AstroManagerLinkParser
{
    public const string CustomScheme = "astromanager";
    public const string PublicSiteBaseUrl = "https://astro.example/";
    public const string WebAppBaseUrl = "https://app.astro.example/";
    public const string BillingCheckoutResultPath = "/billing/checkout-result";

    /// <summary>
    /// The checks run in order: relative form, custom scheme, known host, then the "/open" and
    /// billing special cases, then plain path, query and fragment. Empty input, unparsable input
    /// and foreign hosts return false with an empty route.
    /// </summary>
    public static bool TryGetInternalRoute(string? link, string? currentBaseUrl, string? configuredAppBaseUrl, out string route)
    {
        route = string.Empty;

        if (string.IsNullOrWhiteSpace(link))
            return false;

        var trimmed = link.Trim();
        // This runs before URI parsing, so a bare string such as "targets/5" becomes "/targets/5"
        // here.
        if (TryNormalizeRelativeRoute(trimmed, out route))
            return true;

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri))
            return false;

        if (IsCustomSchemeUri(uri))
            return TryGetRouteFromCustomSchemeUri(uri, out route);

        if (!IsKnownAstroManagerUri(uri, currentBaseUrl, configuredAppBaseUrl))
            return false;

        if (TryGetRouteFromKnownAstroOpenUri(uri, out route))
            return true;

        if (TryGetRouteFromKnownBillingCheckoutResultUri(uri, out route))
            return true;

        route = BuildRouteFromUri(uri);
        return !string.IsNullOrWhiteSpace(route);
    }

    public static string ToCustomSchemeUrl(string? route)
    {
        if (!TryNormalizeRelativeRoute(route, out var normalizedRoute))
            throw new InvalidOperationException($"Route '{route}' is not a valid AstroManager route.");

        var routeWithoutLeadingSlash = normalizedRoute.TrimStart('/');
        return string.IsNullOrWhiteSpace(routeWithoutLeadingSlash)
            ? $"{CustomScheme}://open?route={Uri.EscapeDataString(normalizedRoute)}"
            : $"{CustomScheme}://{routeWithoutLeadingSlash}";
    }

    public static bool TryGetInternalRouteFromKnownAstroUrls(string? link, out string route)
        => TryGetInternalRoute(link, PublicSiteBaseUrl, WebAppBaseUrl, out route);

    /// <summary>
    /// A return path is local when it starts with one "/" and is not one that a browser reads as
    /// another host ("//host" or "/\host").
    /// </summary>
    public static bool IsLocalPath(string path)
        => path.StartsWith('/')
           && !path.StartsWith("//", StringComparison.Ordinal)
           && !path.StartsWith("/\\", StringComparison.Ordinal);

    /// <summary>
    /// A single leading "/" and a "#" fragment are kept as-is. Anything containing "://", or
    /// starting with mailto: or tel:, is rejected. Everything else gets exactly one leading slash,
    /// so "//x" becomes "/x" through TrimStart.
    /// </summary>
    private static bool TryNormalizeRelativeRoute(string? link, out string route)
    {
        route = string.Empty;

        if (string.IsNullOrWhiteSpace(link))
            return false;

        if (link.StartsWith("/", StringComparison.Ordinal) && !link.StartsWith("//", StringComparison.Ordinal))
        {
            route = link;
            return true;
        }

        if (link.StartsWith("#", StringComparison.Ordinal))
        {
            route = link;
            return true;
        }

        if (link.Contains("://", StringComparison.Ordinal))
            return false;

        if (link.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ||
            link.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        route = $"/{link.TrimStart('/')}";
        return true;
    }

    private static bool IsCustomSchemeUri(Uri uri)
        => string.Equals(uri.Scheme, CustomScheme, StringComparison.OrdinalIgnoreCase);

    private static bool IsKnownAstroManagerUri(Uri uri, string? currentBaseUrl, string? configuredAppBaseUrl)
    {
        if (!IsWebUri(uri))
            return false;

        return MatchesBaseUri(uri, currentBaseUrl) || MatchesBaseUri(uri, configuredAppBaseUrl);
    }

    /// <summary>
    /// Hosts are compared case-insensitively and the scheme is ignored. Ports must be equal or both
    /// default, so http on 80 and https on 443 for the same host count as a match.
    /// </summary>
    private static bool MatchesBaseUri(Uri uri, string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl) || !Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri))
            return false;

        if (!string.Equals(uri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
            return false;

        return uri.Port == baseUri.Port || (uri.IsDefaultPort && baseUri.IsDefaultPort);
    }

    private static bool TryGetRouteFromCustomSchemeUri(Uri uri, out string route)
    {
        route = string.Empty;

        if (!IsCustomSchemeUri(uri))
            return false;

        if (string.Equals(uri.Host, "open", StringComparison.OrdinalIgnoreCase) &&
            TryNormalizeRelativeRoute(TryGetQueryParameter(uri.Query, "route"), out route))
        {
            return true;
        }

        var routePath = uri.AbsolutePath;
        if (!string.IsNullOrWhiteSpace(uri.Host))
        {
            var relativePath = routePath.TrimStart('/');
            routePath = string.IsNullOrWhiteSpace(relativePath)
                ? $"/{uri.Host}"
                : $"/{uri.Host}/{relativePath}";
        }

        if (string.IsNullOrWhiteSpace(routePath))
            return false;

        route = routePath;
        if (!string.IsNullOrWhiteSpace(uri.Query))
            route += uri.Query;
        if (!string.IsNullOrWhiteSpace(uri.Fragment))
            route += uri.Fragment;

        return true;
    }

    /// <summary>
    /// The route parameter goes through TryNormalizeRelativeRoute, so a value containing "://" is
    /// refused and the caller moves on to the later checks.
    /// </summary>
    private static bool TryGetRouteFromKnownAstroOpenUri(Uri uri, out string route)
    {
        route = string.Empty;

        if (!string.Equals(uri.AbsolutePath, "/open", StringComparison.OrdinalIgnoreCase))
            return false;

        var target = TryGetQueryParameter(uri.Query, "route");
        return TryNormalizeRelativeRoute(target, out route);
    }

    /// <summary>
    /// Only subscription and session_id are carried over, re-escaped; every other parameter is
    /// dropped and the target is always /profile.
    /// </summary>
    private static bool TryGetRouteFromKnownBillingCheckoutResultUri(Uri uri, out string route)
    {
        route = string.Empty;

        if (!string.Equals(uri.AbsolutePath, BillingCheckoutResultPath, StringComparison.OrdinalIgnoreCase))
            return false;

        var queryParts = new List<string>();
        var subscription = TryGetQueryParameter(uri.Query, "subscription");
        if (!string.IsNullOrWhiteSpace(subscription))
            queryParts.Add($"subscription={Uri.EscapeDataString(subscription)}");

        var sessionId = TryGetQueryParameter(uri.Query, "session_id");
        if (!string.IsNullOrWhiteSpace(sessionId))
            queryParts.Add($"session_id={Uri.EscapeDataString(sessionId)}");

        route = queryParts.Count == 0
            ? "/profile"
            : $"/profile?{string.Join("&", queryParts)}";

        return true;
    }

    /// <summary>
    /// PathAndQuery keeps the escaped path and query; the fragment is appended separately because
    /// PathAndQuery leaves it out.
    /// </summary>
    private static string BuildRouteFromUri(Uri uri)
    {
        var route = uri.PathAndQuery;
        if (string.IsNullOrWhiteSpace(route))
            route = "/";
        if (!string.IsNullOrWhiteSpace(uri.Fragment))
            route += uri.Fragment;

        return route;
    }

    private static bool IsWebUri(Uri uri)
        => uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;

    /// <summary>
    /// Keys are unescaped and compared case-insensitively, and the first match wins. A key without
    /// "=" returns an empty string, and a missing key returns null.
    /// </summary>
    private static string? TryGetQueryParameter(string? query, string key)
    {
        if (string.IsNullOrWhiteSpace(query))
            return null;

        var parts = query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            var separatorIndex = part.IndexOf('=');
            var partKey = separatorIndex < 0 ? part : part[..separatorIndex];
            if (!string.Equals(Uri.UnescapeDataString(partKey), key, StringComparison.OrdinalIgnoreCase))
                continue;

            var value = separatorIndex < 0 ? string.Empty : part[(separatorIndex + 1)..];
            return Uri.UnescapeDataString(value);
        }

        return null;
    }
}

/// <summary>
/// Adds the app's navigation state and configuration to the parser, and launches URLs that do not
/// map to a route.
/// </summary>
public sealed class AstroManagerLinkService : IAstroManagerLinkService
{
    private readonly NavigationManager _navigationManager;
    private readonly IUrlLauncherService _urlLauncherService;
    private readonly IConfiguration _configuration;

    public AstroManagerLinkService(
        NavigationManager navigationManager,
        IUrlLauncherService urlLauncherService,
        IConfiguration configuration)
    {
        _navigationManager = navigationManager;
        _urlLauncherService = urlLauncherService;
        _configuration = configuration;
    }

    /// <summary>
    /// Both the current base URI and the configured site address (AstroSiteUrl, else FrontendUrl)
    /// count as known hosts.
    /// </summary>
    public bool TryGetInternalRoute(string? link, out string route)
        => AstroManagerLinkParser.TryGetInternalRoute(
            link,
            _navigationManager.BaseUri,
            _configuration["AstroSiteUrl"] ?? _configuration["FrontendUrl"],
            out route);

    /// <summary>
    /// A second attempt is made after the link is made absolute against the current base; anything
    /// still unresolved goes to the external URL launcher.
    /// </summary>
    public async Task OpenAsync(string? link, bool forceLoad = false)
    {
        if (string.IsNullOrWhiteSpace(link))
            return;

        if (TryGetInternalRoute(link, out var route))
        {
            _navigationManager.NavigateTo(route, forceLoad);
            return;
        }

        var target = link.Trim();
        if (!Uri.TryCreate(target, UriKind.Absolute, out var targetUri))
        {
            targetUri = _navigationManager.ToAbsoluteUri(target);
        }

        if (TryGetInternalRoute(targetUri.ToString(), out route))
        {
            _navigationManager.NavigateTo(route, forceLoad);
            return;
        }

        await _urlLauncherService.OpenUrlAsync(targetUri.ToString());
    }

    public string ToWebUrl(string? route)
    {
        var normalizedRoute = NormalizeRoute(route);
        return new Uri(new Uri(GetPreferredBaseUrl(), UriKind.Absolute), normalizedRoute.TrimStart('/')).ToString();
    }

    /// <summary>
    /// openInApp=true is appended after any query the route already carries.
    /// </summary>
    public string ToAppPreferredWebUrl(string? route)
    {
        var normalizedRoute = NormalizeRoute(route);
        var uri = new Uri(new Uri(GetPublicShareBaseUrl(), UriKind.Absolute), normalizedRoute.TrimStart('/'));
        var builder = new UriBuilder(uri.ToString());
        var query = builder.Query.TrimStart('?');
        builder.Query = string.IsNullOrWhiteSpace(query)
            ? "openInApp=true"
            : $"{query}&openInApp=true";
        return builder.Uri.ToString();
    }

    public string ToPublicShareUrl(string? route)
    {
        var normalizedRoute = NormalizeRoute(route);
        return new Uri(new Uri(GetPublicShareBaseUrl(), UriKind.Absolute), normalizedRoute.TrimStart('/')).ToString();
    }

    /// <summary>
    /// For example, "/targets/5" becomes "{base}open?route=%2Ftargets%2F5", which
    /// TryGetRouteFromKnownAstroOpenUri reads back.
    /// </summary>
    public string ToSmartOpenUrl(string? route)
    {
        var normalizedRoute = NormalizeRoute(route);
        var webBaseUri = new Uri(new Uri(GetPreferredBaseUrl(), UriKind.Absolute), "open");
        var builder = new UriBuilder(webBaseUri)
        {
            Query = $"route={Uri.EscapeDataString(normalizedRoute)}"
        };
        return builder.Uri.ToString();
    }

    public string ToCustomSchemeUrl(string? route)
        => AstroManagerLinkParser.ToCustomSchemeUrl(NormalizeRoute(route));

    /// <summary>
    /// Throws for empty, external or otherwise unresolvable input, so every To*Url method throws in
    /// those cases.
    /// </summary>
    private string NormalizeRoute(string? route)
    {
        if (TryGetInternalRoute(route, out var normalizedRoute))
            return normalizedRoute;

        throw new InvalidOperationException($"Route '{route}' is not a valid AstroManager route.");
    }

    private string GetPreferredBaseUrl()
    {
        if (Uri.TryCreate(_navigationManager.BaseUri, UriKind.Absolute, out var currentBaseUri) &&
            (currentBaseUri.Scheme == Uri.UriSchemeHttp || currentBaseUri.Scheme == Uri.UriSchemeHttps) &&
            !string.Equals(currentBaseUri.Host, "0.0.0.0", StringComparison.OrdinalIgnoreCase))
        {
            return currentBaseUri.ToString().EndsWith('/')
                ? currentBaseUri.ToString()
                : $"{currentBaseUri}/";
        }

        var configuredBase = _configuration["AstroSiteUrl"] ?? _configuration["FrontendUrl"];
        if (!string.IsNullOrWhiteSpace(configuredBase))
        {
            return configuredBase.EndsWith('/') ? configuredBase : $"{configuredBase}/";
        }

        return _navigationManager.BaseUri;
    }

    /// <summary>
    /// Unlike GetPreferredBaseUrl, this prefers the configured addresses (AstroSiteUrl, then
    /// FrontendUrl) over the current base URI.
    /// </summary>
    private string GetPublicShareBaseUrl()
    {
        var configuredBase = _configuration["AstroSiteUrl"];
        if (!string.IsNullOrWhiteSpace(configuredBase))
        {
            return configuredBase.EndsWith('/') ? configuredBase : $"{configuredBase}/";
        }

        configuredBase = _configuration["FrontendUrl"];
        if (!string.IsNullOrWhiteSpace(configuredBase))
        {
            return configuredBase.EndsWith('/') ? configuredBase : $"{configuredBase}/";
        }

        return GetPreferredBaseUrl();
    }
}
