/*
 * Shows file and folder dialogs by running zenity and, if that yields null, kdialog, returning the
 * chosen path or null. Folder picking starts from a validated starting folder or the home folder.
 * Filter strings are translated into zenity's syntax.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Blazor.Services.View.Logic.Interfaces;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxFileInteropService : IFileInteropService
{
    public async Task<string?> PickDirectoryAsync(string? startingDirectory = null)
    {
        var start = GetExistingStartingDirectory(startingDirectory) ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // The trailing separator makes zenity open inside the start folder instead of treating it
        // as a file name in its parent.
        var value = await LinuxProcess.TryReadAsync("zenity", $"--file-selection --directory --filename={LinuxProcess.Quote(start + Path.DirectorySeparatorChar)}");
        value ??= await LinuxProcess.TryReadAsync("kdialog", $"--getexistingdirectory {LinuxProcess.Quote(start)}");
        return value;
    }

    public async Task<string?> PickFileAsync(string? filters = null)
    {
        var zenityFilters = BuildZenityFilter(filters);
        var value = await LinuxProcess.TryReadAsync("zenity", $"--file-selection{zenityFilters}");
        // The kdialog fallback ignores filters and starts in the current working directory.
        value ??= await LinuxProcess.TryReadAsync("kdialog", "--getopenfilename .");
        return value;
    }

    public async Task<string?> PickSaveFileAsync(string suggestedName, string? filters = null)
    {
        // Only the file-name part is suggested, so directories inside suggestedName are dropped.
        var safeName = string.IsNullOrWhiteSpace(suggestedName) ? "astromanager-file" : Path.GetFileName(suggestedName);
        var value = await LinuxProcess.TryReadAsync("zenity", $"--file-selection --save --confirm-overwrite --filename={LinuxProcess.Quote(safeName)}");
        value ??= await LinuxProcess.TryReadAsync("kdialog", $"--getsavefilename {LinuxProcess.Quote(safeName)}");
        return value;
    }

    /// <summary>
    /// Turns Images|*.png into --file-filter with the quoted text Images | *.png. Only the first
    /// two non-empty parts are used, and fewer than two means no filter. The leading space
    /// separates the option from --file-selection.
    /// </summary>
    private static string BuildZenityFilter(string? filters)
    {
        if (string.IsNullOrWhiteSpace(filters))
        {
            return string.Empty;
        }

        var part = filters.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (part.Length < 2)
        {
            return string.Empty;
        }

        return $" --file-filter={LinuxProcess.Quote($"{part[0]} | {part[1]}")}";
    }

    private static string? GetExistingStartingDirectory(string? startingDirectory)
    {
        // Unexpanded placeholders such as %HOME% or {Docs} are rejected. A path that throws while
        // resolving or that does not exist also yields null, so the caller falls back to home.
        if (string.IsNullOrWhiteSpace(startingDirectory) || LooksLikeTemplatePath(startingDirectory))
        {
            return null;
        }

        try
        {
            var fullPath = Path.GetFullPath(startingDirectory);
            return Directory.Exists(fullPath) ? fullPath : null;
        }
        catch
        {
            return null;
        }
    }

    private static bool LooksLikeTemplatePath(string value)
    {
        return value.Contains('%') || value.Contains('{') || value.Contains('}');
    }
}
