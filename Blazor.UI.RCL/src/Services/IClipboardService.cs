namespace Blazor.UI.RCL.Services;

/// <summary>
/// Service for interacting with the system clipboard.
/// Projects to navigator.clipboard.writeText on web and platform clipboard on mobile/desktop.
/// </summary>
public interface IClipboardService
{
    /// <summary>
    /// Writes text to the system clipboard.
    /// </summary>
    /// <param name="text">The text to copy.</param>
    Task SetTextAsync(string text);

    /// <summary>
    /// Reads text from the system clipboard.
    /// </summary>
    Task<string> GetTextAsync();
}
