/*
 * Provides two Linux desktop services. One reads the startup diagnostics log from the app cache
 * directory, copies it into the user's home folder and asks xdg-open to show the folder holding
 * the copy. The other hands URLs to xdg-open and throws when the launch fails.
 */
namespace Blazor.UI.LinuxDesktop.Services;

/// <summary>
/// Linux desktop implementation for startup diagnostics.
/// </summary>
public sealed class LinuxStartupDiagnosticsFileService : Blazor.UI.RCL.Services.IStartupDiagnosticsFileService
{
    /// <summary>
    /// Recomputed on each access, so every member checks the same cache-directory file.
    /// </summary>
    private static string DiagnosticsPath => Path.Combine(LinuxAppPaths.CacheDirectory, "startup-diagnostics.log");

    public bool IsAvailable => File.Exists(DiagnosticsPath);

    public async Task<string?> ReadStartupDiagnosticsAsync()
    {
        return File.Exists(DiagnosticsPath) ? await File.ReadAllTextAsync(DiagnosticsPath) : null;
    }

    public async Task<bool> ExportStartupDiagnosticsAsync(string suggestedFileName)
    {
        if (!File.Exists(DiagnosticsPath))
        {
            return false;
        }

        // Path.GetFileName drops any directory part of the suggested name, so the copy always
        // lands directly in the home folder, and a blank name falls back to the default.
        var destinationPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            string.IsNullOrWhiteSpace(suggestedFileName) ? "astromanager-startup-diagnostics.log" : Path.GetFileName(suggestedFileName));

        // Replaces an earlier export with the same name.
        File.Copy(DiagnosticsPath, destinationPath, overwrite: true);
        // The launch result is ignored, so the export still reports true when the folder cannot be
        // opened.
        await LinuxProcess.TryStartAsync("xdg-open", LinuxProcess.Quote(Path.GetDirectoryName(destinationPath) ?? "."));
        return true;
    }
}

/// <summary>
/// Linux desktop implementation for URL launching.
/// </summary>
public sealed class LinuxUrlLauncherService : Blazor.UI.RCL.Services.IUrlLauncherService
{
    public async Task OpenUrlAsync(string url)
    {
        if (!await LinuxProcess.TryStartAsync("xdg-open", LinuxProcess.Quote(url)))
        {
            throw new InvalidOperationException($"Unable to open URL: {url}");
        }
    }
}
