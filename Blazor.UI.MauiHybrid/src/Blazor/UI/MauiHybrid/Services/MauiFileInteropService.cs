using Blazor.Services.View.Logic.Interfaces;
#if WINDOWS
using WinRT.Interop;
using XamlWindow = Microsoft.UI.Xaml.Window;
using WindowsPickers = Windows.Storage.Pickers;
#endif

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiFileInteropService : IFileInteropService, IAsyncDisposable
{
    private static readonly string PickedFilesRoot = Path.Combine(FileSystem.CacheDirectory, "picked-files");

    public async Task<string?> PickDirectoryAsync(string? startingDirectory = null)
    {
        return await TryPickDirectoryOnWindowsAsync();
    }

    public async Task<string?> PickFileAsync(string? filters = null)
    {
#if WINDOWS
        return await TryPickFileOnWindowsAsync(filters);
#else
        return await TryPickFileWithMauiAsync(filters);
#endif
    }

    public async Task<string?> PickSaveFileAsync(string suggestedName, string? filters = null)
    {
        try
        {
            await using var stream = new MemoryStream(Array.Empty<byte>());
            var result = await MainThread.InvokeOnMainThreadAsync(async () =>
                await CommunityToolkit.Maui.Storage.FileSaver.Default.SaveAsync(suggestedName, stream));

            return result.IsSuccessful ? result.FilePath : null;
        }
        catch
        {
            return null;
        }
    }

    private static Task<string?> TryPickDirectoryOnWindowsAsync()
    {
        return MainThread.InvokeOnMainThreadAsync(async () =>
        {
#if WINDOWS
            try
            {
                var window = Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView as XamlWindow;
                if (window is null)
                {
                    return null;
                }

                var picker = new WindowsPickers.FolderPicker
                {
                    FileTypeFilter = { "*" }
                };

                InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
                var folder = await picker.PickSingleFolderAsync();
                return folder?.Path;
            }
            catch
            {
                return null;
            }
#else
            await Task.CompletedTask;
            return (string?)null;
#endif
        });
    }

    private static Task<string?> TryPickFileOnWindowsAsync(string? filters)
    {
        return MainThread.InvokeOnMainThreadAsync(async () =>
        {
#if WINDOWS
            try
            {
                var window = Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView as XamlWindow;
                if (window is null)
                {
                    return null;
                }

                var picker = new WindowsPickers.FileOpenPicker();
                InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));

                foreach (var extension in ParseExtensions(filters))
                {
                    picker.FileTypeFilter.Add(extension);
                }

                if (picker.FileTypeFilter.Count == 0)
                {
                    picker.FileTypeFilter.Add("*");
                }

                var file = await picker.PickSingleFileAsync();
                return file?.Path;
            }
            catch
            {
                return null;
            }
#else
            await Task.CompletedTask;
            return (string?)null;
#endif
        });
    }

    private static async Task<string?> TryPickFileWithMauiAsync(string? filters)
    {
        try
        {
            var pickOptions = new PickOptions
            {
                PickerTitle = "Select file"
            };

            var extensions = ParseExtensions(filters).ToArray();
            if (extensions.Length > 0)
            {
                pickOptions.FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    [DevicePlatform.WinUI] = extensions,
                    [DevicePlatform.MacCatalyst] = extensions,
                    [DevicePlatform.iOS] = ["public.data"],
                    [DevicePlatform.Android] = ["*/*"]
                });
            }

            var result = await MainThread.InvokeOnMainThreadAsync(() => FilePicker.Default.PickAsync(pickOptions));
            return await MaterializeFileResultAsync(result);
        }
        catch
        {
            return null;
        }
    }

    private static async Task<string?> MaterializeFileResultAsync(FileResult? result)
    {
        if (result is null)
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(result.FullPath)
            && (File.Exists(result.FullPath) || Directory.Exists(result.FullPath)))
        {
            return result.FullPath;
        }

        try
        {
            Directory.CreateDirectory(PickedFilesRoot);

            var fileName = string.IsNullOrWhiteSpace(result.FileName)
                ? $"{Guid.NewGuid():N}.bin"
                : result.FileName;

            var destinationPath = BuildUniquePath(PickedFilesRoot, fileName);

            await using var sourceStream = await result.OpenReadAsync();
            await using var destinationStream = File.Create(destinationPath);
            await sourceStream.CopyToAsync(destinationStream);

            return destinationPath;
        }
        catch
        {
            return null;
        }
    }

    private static string? GetExistingStartingDirectory(string? startingDirectory)
    {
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

    private static string BuildUniquePath(string directory, string fileName)
    {
        var safeName = string.IsNullOrWhiteSpace(fileName) ? $"{Guid.NewGuid():N}.bin" : fileName;
        var path = Path.Combine(directory, safeName);
        if (!File.Exists(path))
        {
            return path;
        }

        var baseName = Path.GetFileNameWithoutExtension(safeName);
        var extension = Path.GetExtension(safeName);
        var suffix = 1;

        while (true)
        {
            path = Path.Combine(directory, $"{baseName}-{suffix}{extension}");
            if (!File.Exists(path))
            {
                return path;
            }

            suffix++;
        }
    }

    private static IEnumerable<string> ParseExtensions(string? filters)
    {
        if (string.IsNullOrWhiteSpace(filters))
        {
            yield break;
        }

        var segments = filters.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (segments.Length < 2)
        {
            yield break;
        }

        var patterns = segments[1].Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var pattern in patterns)
        {
            if (pattern == "*" || pattern == "*.*")
            {
                yield return "*";
                continue;
            }

            if (pattern.StartsWith("*.", StringComparison.Ordinal))
            {
                yield return pattern[1..];
                continue;
            }

            if (pattern.StartsWith('.'))
            {
                yield return pattern;
            }
        }
    }

    public ValueTask DisposeAsync()
    {
        return ValueTask.CompletedTask;
    }
}
