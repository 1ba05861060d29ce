/*
 * Declares link handling: TryGetInternalRoute maps a link to an in-app route, and the To*Url
 * methods turn a route into different URL forms.
 */
namespace Blazor.UI.RCL.Services;

public interface IAstroManagerLinkService
{
    bool TryGetInternalRoute(string link, out string route);
    Task OpenAsync(string link, bool forceLoad = false);
    string ToWebUrl(string route);
    string ToAppPreferredWebUrl(string route);
    string ToPublicShareUrl(string route);
    string ToSmartOpenUrl(string route);
    string ToCustomSchemeUrl(string route);
}
