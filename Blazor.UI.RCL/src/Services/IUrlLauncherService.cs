namespace Blazor.UI.RCL.Services;

/// <summary>
/// Opens external or protocol-handler URLs using platform-native launchers.
/// </summary>
public interface IUrlLauncherService
{
    /// <summary>
    /// Opens the specified URL using the platform's URI launcher.
    /// </summary>
    /// <param name="url">The URL to open.</param>
    /// <returns>A task that completes when the URI is dispatched.</returns>
    Task OpenUrlAsync(string url);
}
