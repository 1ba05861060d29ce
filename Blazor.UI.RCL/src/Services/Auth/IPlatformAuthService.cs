namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Platform-specific authentication service interface
/// Each platform (Android, iOS, Windows, Desktop) implements this interface
/// </summary>
public interface IPlatformAuthService
{
    /// <summary>
    /// Gets the platform-specific redirect URI for MSAL authentication
    /// </summary>
    /// <param name="clientId">MSAL client ID</param>
    /// <returns>Platform-specific redirect URI</returns>
    string GetRedirectUri(string clientId);

    /// <summary>
    /// Gets the platform-specific token cache directory path
    /// </summary>
    /// <returns>Path to store token cache files</returns>
    string GetTokenCacheDirectory();

    /// <summary>
    /// Gets the platform-specific Apple Keychain security group (iOS/Mac only)
    /// </summary>
    /// <returns>Keychain security group identifier</returns>
    string GetAppleKeychainSecurityGroup();

    /// <summary>
    /// Determines if file-based token cache serialization should be enabled
    /// </summary>
    /// <returns>True if file-based caching is enabled</returns>
    bool ShouldEnableFileTokenCacheSerialization();

    /// <summary>
    /// Determines interactive sign-in should start automatically during app startup.
    /// </summary>
    bool ShouldAutoStartInteractiveSignIn();

    /// <summary>
    /// Determines whether MSAL should use its embedded web view for interactive auth.
    /// </summary>
    bool ShouldUseEmbeddedWebViewForInteractiveAuth();

    /// <summary>
    /// Determines if the current platform is a mobile platform
    /// </summary>
    Task<bool> IsMobilePlatformAsync();

    /// <summary>
    /// Determines if the current platform is Android
    /// </summary>
    /// <returns>True if platform is Android</returns>
    bool IsAndroid();

    /// <summary>
    /// Gets the platform-specific parent activity/window for auth UI
    /// Used primarily on Android for Custom Tabs
    /// </summary>
    /// <returns>Platform-specific UI context object</returns>
    object? GetParentActivity();

    /// <summary>
    /// Completes logout by signing out from Entra ID (opens browser tab on Android),
    /// clearing tokens, and writing the auth cache file so AuthCallbackActivity can detect the signed-out state.
    /// </summary>
    Task CompleteLogoutAsync(string logoutUrl, string callbackUrl);
}
