using System.Threading.Tasks;

namespace Blazor.Services.View.Logic.Interfaces
{
    /// <summary>
    /// Native file and folder dialogs; every picker returns null when the user cancels or the
    /// platform is mobile, so callers must handle null.
    /// </summary>
    public interface IFileInteropService
    {
        /// <summary>
        /// Opens a directory picker dialog (desktop only, returns null on mobile)
        /// </summary>
        /// <param name="startingDirectory">Optional starting directory path</param>
        /// <returns>Selected directory path or null if cancelled or on mobile</returns>
        Task<string?> PickDirectoryAsync(string? startingDirectory = null);

        /// <summary>
        /// Opens a file picker dialog to select a file (desktop only, returns null on mobile)
        /// </summary>
        /// <param name="filters">Optional file filter strings separated by |</param>
        /// <returns>Selected file path or null if cancelled or on mobile</returns>
        Task<string?> PickFileAsync(string? filters = null);

        /// <summary>
        /// Opens a save file dialog to save a new file (desktop only, returns null on mobile)
        /// </summary>
        Task<string?> PickSaveFileAsync(string suggestedName, string? filters = null);
    }
}
