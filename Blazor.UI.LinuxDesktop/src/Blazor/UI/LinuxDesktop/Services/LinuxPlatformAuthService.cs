/*
 * Supplies the Linux answers the shared sign-in code asks for: a loopback redirect, a file token
 * cache in the XDG config folder, no mobile or Apple features, no embedded web view and no
 * automatic interactive sign-in.
 */
using System;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services.Auth;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxPlatformAuthService : IPlatformAuthService
{
    public string GetRedirectUri(string clientId) => "http://localhost";

    public string GetTokenCacheDirectory() => LinuxAppPaths.ConfigDirectory;

    public string? GetAppleKeychainSecurityGroup() => null;

    public bool ShouldEnableFileTokenCacheSerialization() => true;

    public bool ShouldAutoStartInteractiveSignIn() => false;

    public bool ShouldUseEmbeddedWebViewForInteractiveAuth() => false;

    public Task<bool> IsMobilePlatformAsync() => Task.FromResult(false);

    public bool IsAndroid() => false;

    public object? GetParentActivity() => null;

    /// <summary>
    /// Opens the logout URL in the default browser through xdg-open. The launch result is not
    /// checked.
    /// </summary>
    public async Task CompleteLogoutAsync(string logoutUrl, string callbackUrl)
    {
        await LinuxProcess.TryStartAsync("xdg-open", LinuxProcess.Quote(logoutUrl));
    }
}
