namespace Blazor.Services.Api.Client;

/// <summary>
/// Provides the access token used by SignalR clients.
/// </summary>
public interface ISignalRAccessTokenProvider
{
    /// <summary>
    /// Returns the access token, or <c>null</c> when not signed in.
    /// </summary>
    Task<string?> GetAccessTokenAsync();
}
