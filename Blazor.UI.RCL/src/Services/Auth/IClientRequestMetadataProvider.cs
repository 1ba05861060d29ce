namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Provides client request metadata (name, version, platform) for API calls.
/// </summary>
public interface IClientRequestMetadataProvider
{
    /// <summary>
    /// Gets the client application name (e.g., "AstroManagerApp", "AstroManagerPwa").
    /// </summary>
    string ClientName { get; }

    /// <summary>
    /// Gets the client application version (e.g., "1.0.0.0").
    /// </summary>
    string ClientVersion { get; }

    /// <summary>
    /// Gets the client platform (e.g., "Android", "Windows", "Browser", "Xamarin.iOS").
    /// </summary>
    string ClientPlatform { get; }
}
