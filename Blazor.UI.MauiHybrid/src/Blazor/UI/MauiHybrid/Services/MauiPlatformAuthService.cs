/*
 * Answers authentication setup questions by checking DeviceInfo.Platform: the redirect URI, the
 * token cache folder, the keychain group, and which sign-in behaviours to turn on. Logout finishes
 * by opening the logout URL in the system web authenticator.
 */
using Blazor.UI.RCL.Services.Auth;

namespace Blazor.UI.MauiHybrid.Services;

/// <summary>
/// MAUI-specific implementation of platform-specific authentication behavior.
/// </summary>
public class MauiPlatformAuthService : IPlatformAuthService
{
    public string GetRedirectUri(string clientId)
    {
        return DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS
            ? $"msal{clientId}://auth"
            : "http://localhost";
    }

    public string GetTokenCacheDirectory()
    {
        return FileSystem.AppDataDirectory;
    }

    public string? GetAppleKeychainSecurityGroup()
    {
        // iOS and Mac Catalyst each get their own fixed keychain access group, and every other
        // platform returns null.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return "com.microsoft.adalcache";
        }

        if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
        {
            return "com.microsoft.identity.universalstorage";
        }

        return null;
    }

    public bool ShouldEnableFileTokenCacheSerialization()
    {
        return DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst;
    }

    public bool ShouldAutoStartInteractiveSignIn() => false;

    public bool ShouldUseEmbeddedWebViewForInteractiveAuth() => false;

    public Task<bool> IsMobilePlatformAsync()
    {
        var isMobile = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
        return Task.FromResult(isMobile);
    }

    public bool IsAndroid() => DeviceInfo.Platform == DevicePlatform.Android;

    public object? GetParentActivity() => null;

    public async Task CompleteLogoutAsync(string logoutUrl, string callbackUrl)
    {
        var authUrl = new Uri(logoutUrl);
        var returnUrl = new Uri(callbackUrl);
        // Waits until the authenticator flow reaches the callback URL; its result is not used.
        await WebAuthenticator.Default.AuthenticateAsync(authUrl, returnUrl);
    }
}
