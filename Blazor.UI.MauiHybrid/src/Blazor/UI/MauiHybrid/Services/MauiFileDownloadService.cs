using Blazor.UI.RCL.Services;
using CommunityToolkit.Maui.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Blazor.UI.MauiHybrid.Services;

public class MauiFileDownloadService : IFileDownloadService
{
    public async Task<bool> SaveAndOpenFileAsync(string fileName, byte[] content, string mimeType)
    {
        try
        {
            // Apple platforms (iOS + Mac Catalyst): route through
            // CommunityToolkit.Maui.Storage.FileSaver so the user picks
            // where the file is saved.
            if (DeviceInfo.Platform == DevicePlatform.iOS
                || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                // The stream must stay open until SaveAsync completes, hence await using around
                // the awaited call.
                await using var stream = new MemoryStream(content, writable: false);
                var result = await MainThread.InvokeOnMainThreadAsync(
                    () => FileSaver.Default.SaveAsync(fileName, stream, CancellationToken.None));
                // A cancelled or failed picker returns false rather than throwing.
                return result.IsSuccessful;
            }

            // Android (and other platforms) — cache write + open/share chain.
            // Save to cache directory
            var cacheDir = Path.Combine(FileSystem.CacheDirectory, "downloads");
            Directory.CreateDirectory(cacheDir);
            // fileName is combined unchanged, so an existing file with the same name in downloads
            // is overwritten.
            var filePath = Path.Combine(cacheDir, fileName);
            await File.WriteAllBytesAsync(filePath, content);

            // Try to open with a native app first
            try
            {
                // Returns true once the launcher accepts the request, not after the file is read.
                await Launcher.Default.OpenAsync(new OpenFileRequest(
                    "Night Report",
                    new ReadOnlyFile(filePath, mimeType)));

                return true;
            }
            catch
            {
                // No app to open it — fall back to share sheet so user can save/send
                await Share.Default.RequestAsync(new ShareFileRequest
                {
                    Title = "Night Report",
                    File = new ShareFile(filePath, mimeType)
                });
                // Reaching the share sheet counts as success even if the user dismisses it.
                return true;
            }
        }
        catch
        {
            // Any failure, including a failed share fallback, is reported as false instead of
            // propagating.
            return false;
        }
    }
}
