/*
 * Opens an absolute URL from the app. Android http and https links try the external browser first,
 * and all other links go to the system launcher; any failure is logged and rethrown as
 * InvalidOperationException.
 */
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.MauiHybrid.Services;

public class MauiUrlLauncherService : IUrlLauncherService
{
    private readonly ILogger<MauiUrlLauncherService> _logger;

    public MauiUrlLauncherService(ILogger<MauiUrlLauncherService> logger)
    {
        _logger = logger;
    }

    public async Task OpenUrlAsync(string url)
    {
        try
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                // A relative or malformed URL is thrown here and wrapped again by the outer catch,
                // so callers see the original message as the inner exception.
                throw new InvalidOperationException($"URL is not absolute: {url}");
            }

            // For http/https links on Android, prefer the external browser and fall back to the launcher.
            if (DeviceInfo.Platform == DevicePlatform.Android &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    await RunOnMainThreadAsync(() =>
                        Browser.Default.OpenAsync(uri, BrowserLaunchMode.External));
                    return;
                }
                catch (Exception ex)
                {
                    // A browser failure is logged only as a warning, and control falls through to
                    // the launcher below.
                    _logger.LogWarning(ex, "Failed to open URL in Android external browser. Falling back to launcher: {Url}", url);
                }
            }

            await RunOnMainThreadAsync(() => Launcher.Default.OpenAsync(uri));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to open URL: {Url}", url);
            throw new InvalidOperationException($"Unable to open URL: {url}", ex);
        }
    }

    private static Task RunOnMainThreadAsync(Func<Task> action)
    {
        // The action runs directly when already on the main thread; otherwise it is marshalled
        // there.
        return MainThread.IsMainThread
            ? action()
            : MainThread.InvokeOnMainThreadAsync(action);
    }
}
