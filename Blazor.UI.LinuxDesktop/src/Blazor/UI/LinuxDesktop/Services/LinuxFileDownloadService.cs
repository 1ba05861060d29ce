/*
 * Writes downloaded bytes into the app's cache folder, then asks the desktop to open the file with
 * xdg-open and returns that launch result.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxFileDownloadService : RCL.Services.IFileDownloadService
{
    public async Task<bool> SaveAndOpenFileAsync(string fileName, byte[] content, string mimeType)
    {
        // Path.GetFileName keeps only the last segment, so a/b.csv is saved as b.csv. An existing
        // file with that name is overwritten.
        var safeName = string.IsNullOrWhiteSpace(fileName)
            ? $"astromanager-download-{DateTime.UtcNow:yyyyMMddHHmmss}"
            : Path.GetFileName(fileName);
        var path = Path.Combine(LinuxAppPaths.CacheDirectory, safeName);
        await File.WriteAllBytesAsync(path, content);
        return await LinuxProcess.TryStartAsync("xdg-open", LinuxProcess.Quote(path));
    }
}
