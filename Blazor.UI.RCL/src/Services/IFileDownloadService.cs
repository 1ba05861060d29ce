namespace Blazor.UI.RCL.Services;

/// <summary>
/// Saves a file to a platform appropriate location and opens it with the OS default app.
/// Web: Blob download + window.open. Mobile/Desktop: Platform service write + Launcher open.
/// </summary>
public interface IFileDownloadService
{
    /// <summary>
    /// The bool reports whether saving and opening succeeded; callers should check it.
    /// </summary>
    Task<bool> SaveAndOpenFileAsync(string fileName, byte[] content, string mimeType);
}
