/*
 * Reads the startup diagnostics log from the app data folder and passes it to the file download
 * service, which saves and opens it as UTF-8 plain text.
 */
using Blazor.UI.RCL.Services;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiStartupDiagnosticsFileService(IFileDownloadService fileDownloadService) : IStartupDiagnosticsFileService
{
    private readonly IFileDownloadService _fileDownloadService = fileDownloadService;
    public bool IsAvailable => true;

    public async Task<string?> ReadStartupDiagnosticsAsync()
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, "startup-diagnostics.log");
        if (!File.Exists(path))
        {
            return null;
        }

        return await File.ReadAllTextAsync(path);
    }

    public async Task<bool> ExportStartupDiagnosticsAsync(string suggestedFileName)
    {
        var contents = await ReadStartupDiagnosticsAsync();
        // A missing, empty or whitespace-only log returns false and never calls the download
        // service.
        if (string.IsNullOrWhiteSpace(contents))
        {
            return false;
        }

        var bytes = System.Text.Encoding.UTF8.GetBytes(contents);
        return await _fileDownloadService.SaveAndOpenFileAsync(suggestedFileName, bytes, "text/plain");
    }
}
