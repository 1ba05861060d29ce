namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Raised by <see cref="IAuthService.AuthenticationStateChanged"/>: the new state, the token that
/// goes with it, which path raised it (for example "signin-silent") and the account name.
/// </summary>
public class AuthStateChangedEventArgs : EventArgs
{
    public AuthStateChangedEventArgs(bool isAuthenticated, string? accessToken, string source, string? username)
    {
        IsAuthenticated = isAuthenticated;
        AccessToken = accessToken;
        Source = source;
        Username = username;
    }

    public bool IsAuthenticated { get; }

    public string? AccessToken { get; }

    public string Source { get; }

    public string? Username { get; }
}
