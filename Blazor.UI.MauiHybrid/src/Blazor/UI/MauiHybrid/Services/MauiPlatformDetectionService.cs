using Blazor.UI.RCL.Services;

namespace Blazor.UI.MauiHybrid.Services;

/// <summary>
/// Detects the current platform using MAUI's DeviceInfo.
/// This service is only used in MAUI hybrid scenarios.
/// </summary>
public sealed class MauiPlatformDetectionService : IPlatformDetectionService
{
    /// <summary>
    /// Mac Catalyst and Windows count as desktop here.
    /// </summary>
    public Task<bool> IsMobilePlatformAsync()
    {
        // Android and iOS only.
        var isMobile = DeviceInfo.Platform == DevicePlatform.Android ||
                       DeviceInfo.Platform == DevicePlatform.iOS;

        return Task.FromResult(isMobile);
    }

    public Task<string> GetPlatformAsync()
    {
        var platform = DeviceInfo.Platform;

        // Known platforms map to fixed display names, so Mac Catalyst reports "macOS"; any other
        // platform falls back to its own ToString value.
        var platformName = platform == DevicePlatform.Android ? "Android" :
                          platform == DevicePlatform.iOS ? "iOS" :
                                               platform == DevicePlatform.MacCatalyst ? "macOS" :
                                               platform == DevicePlatform.WinUI ? "Windows" :
                                               platform.ToString();

        return Task.FromResult(platformName);
    }
}
