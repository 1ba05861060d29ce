namespace Blazor.UI.RCL.Services;

/// <summary>
/// Fallback app-window service for host configurations that do not support secondary windows.
/// </summary>
public sealed class UnsupportedAppWindowService : IAppWindowService
{
    /// <inheritdoc />
    public bool CanOpenAdditionalWindows => false;

    /// <inheritdoc />
    public Task OpenNewWindowAsync()
    {
        // Completes immediately and opens nothing; callers should check CanOpenAdditionalWindows
        // first.
        return Task.CompletedTask;
    }
}
