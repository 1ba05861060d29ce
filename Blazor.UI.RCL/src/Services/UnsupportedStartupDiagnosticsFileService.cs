namespace Blazor.UI.RCL.Services;

/// <summary>
/// Fallback startup-diagnostics access service that preserves the headless pipeline contract
/// without pretending the host owns desktop file exchange.
/// </summary>
public sealed class UnsupportedStartupDiagnosticsFileService : IStartupDiagnosticsFileService
{
    /// <inheritdoc />
    public bool IsAvailable => false;

    /// <inheritdoc />
    public Task<string?> ReadStartupDiagnosticsAsync()
    {
        // Null means no diagnostics can be read on this host, matching IsAvailable being false.
        return Task.FromResult<string?>(null);
    }

    /// <inheritdoc />
    public Task<bool> ExportStartupDiagnosticsAsync(string suggestedFileName)
    {
        // Always reports failure without touching the file system; the suggested name is ignored.
        return Task.FromResult(false);
    }
}
