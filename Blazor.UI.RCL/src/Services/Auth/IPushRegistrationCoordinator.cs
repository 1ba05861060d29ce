namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Coordinates accounted SignalR push registration with authentication state.
/// </summary>
public interface IPushRegistrationCoordinator
{
    /// <summary>
    /// Subscribes to auth-state notifications. When queueStartupRegistration is true,
    /// also queues an immediate register attempt off the UI thread.
    /// </summary>
    void Initialize(bool queueStartupRegistration = true);
}
