namespace Blazor.UI.RCL.Services;

/// <summary>
/// Platform access for the persisted startup diagnostics log.
/// Web does not implement this service because browser DevTools own logging.
/// </summary>
public interface IStartupDiagnosticsFileService
{
    bool IsAvailable { get; }
    Task<string> ReadStartupDiagnosticsAsync();
    /// <summary>
    /// The name is only a suggestion; false means the export did not complete.
    /// </summary>
    Task<bool> ExportStartupDiagnosticsAsync(string suggestedFileName);
}
