using Microsoft.Identity.Client;
using System.Security.Claims;

namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Defines the contract for authentication services managing Microsoft Entra ID (Azure AD) integration.
/// Implementations must handle authentication flows, token management, and user session state.
/// </summary>
public interface IAuthService
{
    /// <summary>
    /// Occurs when the authentication state changes, including sign-in, sign-out, or authentication errors.
    /// </summary>
    event EventHandler<AuthStateChangedEventArgs> AuthenticationStateChanged;

    /// <summary>
    /// Gets a value indicating whether the user is currently authenticated with a valid access token.
    /// </summary>
    bool IsAuthenticated { get; }

    /// <summary>
    /// Gets the current JWT access token for API access, or null if not authenticated.
    /// </summary>
    string? AccessToken { get; }

    /// <summary>
    /// Gets the authenticated user's name, or null if not authenticated.
    /// </summary>
    string? UserName { get; }

    /// <summary>
    /// Gets the authenticated user's unique identifier (Microsoft Graph ID), or null if not authenticated.
    /// </summary>
    string? UserId { get; }

    /// <summary>
    /// Attempts to restore an existing authentication session from cached tokens.
    /// Useful for maintaining session state across page refreshes or app restarts.
    /// </summary>
    /// <returns>True if session was successfully restored; false if authentication is required.</returns>
    Task<bool> TryRestoreSessionAsync();

    /// <summary>
    /// Initiates the interactive sign-in flow using Microsoft Authentication Library (MSAL).
    /// On Android, uses Chrome Custom Tabs with PKCE flow and custom URI scheme for proper token cache persistence.
    /// Upon successful authentication, creates or updates the user account in Shared.Data.
    /// </summary>
    /// <returns>The authentication result containing tokens and user information.</returns>
    /// <exception cref="MsalException">Thrown when authentication fails (user cancellation, network error, etc.).</exception>
    Task<AuthenticationResult> SignInAsync();

    /// <summary>
    /// Signs out the current user, clears authentication state, and removes all cached tokens.
    /// On Android, opens Microsoft's logout endpoint in a Custom Tab to clear the session.
    /// </summary>
    Task SignOutAsync();

    /// <summary>
    /// Gets the current user's claims from the authenticated identity token.
    /// Useful for accessing custom claims such as roles, email, or profile information.
    /// </summary>
    /// <returns>The claims principal containing user identity and claims, or null if not authenticated.</returns>
    Task<ClaimsPrincipal?> GetUserClaimsAsync();

    /// <summary>
    /// Forces a token refresh by acquiring new tokens silently without user interaction.
    /// Useful when tokens are near expiration or after detecting token-related authentication failures.
    /// </summary>
    /// <exception cref="MsalException">Thrown when token refresh fails and interactive re-authentication is required.</exception>
    Task RefreshTokenAsync();

    /// <summary>
    /// Gets a valid access token for API calls, refreshing if necessary
    /// </summary>
    /// <returns>A valid JWT access token, or null if authentication is not possible</returns>
    Task<string?> GetValidAccessTokenAsync();
}
