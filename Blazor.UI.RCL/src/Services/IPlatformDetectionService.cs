namespace Blazor.UI.RCL.Services
{
    /// <summary>
    /// Service for detecting the current platform/device type.
    /// Used to determine default layouts and settings.
    /// Platform-specific implementations in MAUI projects.
    /// </summary>
    public interface IPlatformDetectionService
    {
        /// <summary>
        /// Returns true if running on a mobile platform (phone or tablet).
        /// Returns false for desktop/web (PC/Browser).
        /// </summary>
        Task<bool> IsMobilePlatformAsync();

        /// <summary>
        /// Gets the platform name for logging/debugging.
        /// Examples: "PC", "Browser", "Camera", "Tablet", "Phone"
        /// </summary>
        Task<string> GetPlatformAsync();
    }
}
