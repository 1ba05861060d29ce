// Stand-in for the CommunityToolkit.Maui package, which no registry serves: only the members this program calls.
namespace CommunityToolkit.Maui.Storage;

/// <summary>
/// Saves a stream as a file for the user. With no platform save dialog here, the file goes into
/// the user's Downloads folder under the suggested name, numbered when that name is taken.
/// </summary>
public sealed class FileSaver
{
    public static FileSaver Default { get; } = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));

    private readonly string _folder;

    public FileSaver(string folder)
    {
        _folder = folder;
    }

    /// <summary>
    /// Writes the stream from its current position to the end. The result tells whether the file was
    /// written and where; a failure is reported in the result, not thrown.
    /// </summary>
    public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        try
        {
            Directory.CreateDirectory(_folder);
            var path = FreePath(Path.GetFileName(fileName));
            await using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
                await stream.CopyToAsync(file, cancellationToken);
            }

            return new FileSaverResult(path, null);
        }
        catch (Exception exception)
        {
            return new FileSaverResult(null, exception);
        }
    }

    private string FreePath(string fileName)
    {
        var path = Path.Combine(_folder, fileName);
        var baseName = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        for (var number = 1; File.Exists(path); number++)
        {
            path = Path.Combine(_folder, $"{baseName} ({number}){extension}");
        }

        return path;
    }
}
