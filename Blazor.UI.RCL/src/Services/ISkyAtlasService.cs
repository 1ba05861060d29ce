namespace Blazor.UI.RCL.Services;

/// <summary>
/// Loads and persists Sky Atlas shared and account-specific browser settings.
/// </summary>
public interface ISkyAtlasService
{
    /// <summary>
    /// Loads shared atlas settings from local storage when present and authenticated account
    /// settings from the backend.
    /// </summary>
    Task<SkyAtlasSettings> LoadSkyAtlasSettingsAsync();

    /// <summary>
    /// Saves the supplied atlas settings as the shared local default and saves account-specific
    /// settings when the user is authenticated.
    /// </summary>
    Task SaveSkyAtlasSettingsAsync(SkyAtlasSettings settings);
}
