using Microsoft.Identity.Client;

namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Keeps the MSAL user token cache in a file in the platform's token cache directory, so a sign-in
/// survives a restart of the app.
/// </summary>
public static class TokenCacheHelper
{
    private const string CacheFileName = "msal_token_cache.bin";
    private static readonly object FileLock = new();
    private static string? _cacheFilePath;

    /// <summary>
    /// Reads the file before MSAL reads the cache and writes it after MSAL changed the cache.
    /// </summary>
    public static void EnableSerialization(ITokenCache tokenCache, IPlatformAuthService platformAuthService)
    {
        var directory = platformAuthService.GetTokenCacheDirectory();
        Directory.CreateDirectory(directory);
        _cacheFilePath = Path.Combine(directory, CacheFileName);

        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
    }

    /// <summary>
    /// Deletes the cache file; without serialization enabled there is none and nothing happens.
    /// </summary>
    public static void ClearCache()
    {
        lock (FileLock)
        {
            if (_cacheFilePath is not null && File.Exists(_cacheFilePath))
            {
                File.Delete(_cacheFilePath);
            }
        }
    }

    private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        lock (FileLock)
        {
            // A missing file leaves the cache empty, as on the first start.
            var data = _cacheFilePath is not null && File.Exists(_cacheFilePath)
                ? File.ReadAllBytes(_cacheFilePath)
                : null;
            args.TokenCache.DeserializeMsalV3(data);
        }
    }

    private static void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        if (!args.HasStateChanged || _cacheFilePath is null)
        {
            return;
        }

        lock (FileLock)
        {
            File.WriteAllBytes(_cacheFilePath, args.TokenCache.SerializeMsalV3());
        }
    }
}
