using Blazor.Services.Interop;

namespace Blazor.Services.View.Helper
{
    /// <summary>
    /// Interface for browser geolocation services
    /// </summary>
    public interface IGeolocationService
    {
        /// <summary>
        /// Checks if geolocation is supported by the browser
        /// </summary>
        Task<bool> IsGeolocationSupportedAsync();

        /// <summary>
        /// Requests geolocation permission from the user
        /// </summary>
        /// <returns>Permission state: "granted", "denied", or "prompt"</returns>
        Task<string> RequestPermissionAsync();

        /// <summary>
        /// Gets the current geolocation position
        /// </summary>
        /// <returns>GeolocationResult with position or error</returns>
        Task<GeolocationResult> GetCurrentPositionAsync();
    }
}
