/*
 * Wraps an MSAL public client configured against an OIDC authority and keeps the latest
 * AuthenticationResult in memory as the single source for IsAuthenticated, AccessToken and the
 * user's claims. The constructor reads the "Keycloak" configuration section, applies platform
 * choices from IPlatformAuthService and builds the client. Silent restore, sign-in, refresh, token
 * lookup and sign-out all write that result and announce changes through
 * AuthenticationStateChanged. Two semaphores serialise the MSAL calls, and three flags record
 * whether an interactive prompt is running, whether a silent restore was already tried, and
 * whether the next prompt must force a fresh login after sign-out.
 */
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using Blazor.UI.RCL.Services.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;

namespace Blazor.UI.RCL.Services.Auth;

public class AuthService : IAuthService
{
    private readonly IPublicClientApplication _pca;
    /// <summary>
    /// Latest token result from any acquisition path; null before sign-in and after sign-out, a
    /// UI-required refresh failure or a token that cannot be parsed as a JWT.
    /// </summary>
    private AuthenticationResult? _authResult;
    /// <summary>
    /// Built once by BuildScopes and passed unchanged to every silent and interactive acquisition.
    /// </summary>
    private readonly string[] _scopes;
    private readonly string _redirectUri;
    private readonly IPlatformAuthService _platformAuthService;

    private readonly ILogger<AuthService> _logger;
    private readonly IServiceProvider? _serviceProvider;
    /// <summary>
    /// Set only around the interactive call in SignInAsync and read before its semaphore wait, so a
    /// second caller fails at once instead of queueing behind a browser prompt.
    /// </summary>
    private bool _isInteractionInProgress = false;
    /// <summary>
    /// Limits TryRestoreSessionAsync to one real attempt per instance; it is set even when that
    /// attempt fails, and sign-out sets it to keep restore from signing the user back in.
    /// </summary>
    private bool _sessionRestoreAttempted = false;
    private readonly string _authority;
    private readonly string _clientId;
    /// <summary>
    /// Set by local sign-out and reset only after a successful interactive sign-in; while set,
    /// SignInAsync skips the silent attempt and prompts with ForceLogin.
    /// </summary>
    private bool _forceInteractiveLoginAfterSignOut = false;
    /// <summary>
    /// Upper bound for one interactive prompt; when it elapses the cancellation turns into a
    /// TimeoutException in SignInAsync.
    /// </summary>
    private static readonly TimeSpan InteractiveAuthTimeout = TimeSpan.FromMinutes(5);

    public event EventHandler<AuthStateChangedEventArgs>? AuthenticationStateChanged;

    /// <summary>
    /// Compares the stored expiry with the current UTC time and allows no margin, so a token a
    /// second from expiry still counts as valid.
    /// </summary>
    public bool IsAuthenticated => _authResult != null && _authResult.ExpiresOn > DateTimeOffset.UtcNow;

    public string? AccessToken => _authResult?.AccessToken;
    public string? UserName => _authResult?.Account?.Username;
    public string? UserId => _authResult?.Account?.HomeAccountId?.ObjectId;

    // Thread-safety for MSAL operations
    private readonly SemaphoreSlim _authSemaphore = new(1, 1);
    /// <summary>
    /// Guards only TryRestoreSessionAsync, separate from _authSemaphore, so a restore and a sign-in
    /// or refresh do not wait on each other.
    /// </summary>
    private readonly SemaphoreSlim _restoreSemaphore = new(1, 1);

    public AuthService(IConfiguration configuration, IPlatformAuthService platformAuthService,
        ILogger<AuthService> logger, IServiceProvider? serviceProvider = null)
    {
        _platformAuthService = platformAuthService;
        _logger = logger;
        _serviceProvider = serviceProvider;
        LogStartup("AuthService constructor entered");

        // Each required value is checked twice: the ?? throws when the key is absent, and the
        // whitespace check below throws when it is present but blank.
        var authSection = configuration.GetSection("Keycloak");
        var clientId = authSection["ClientId"]
            ?? throw new InvalidOperationException("Keycloak:ClientId is not configured.");
        var authority = authSection["Authority"]
            ?? throw new InvalidOperationException("Keycloak:Authority is not configured.");

        if (string.IsNullOrWhiteSpace(clientId))
        {
            throw new InvalidOperationException("Keycloak:ClientId is not configured.");
        }

        if (string.IsNullOrWhiteSpace(authority))
        {
            throw new InvalidOperationException("Keycloak:Authority is not configured.");
        }

        if (_platformAuthService.IsAndroid())
        {
            // On Android a non-empty ClientIdAndroid replaces the shared client id; everything
            // after this, including the redirect URI, uses the replaced value.
            var androidClientId = authSection["ClientIdAndroid"];
            if (!string.IsNullOrEmpty(androidClientId))
            {
                clientId = androidClientId;
            }
        }

        // The redirect URI is derived from the final client id, so it must be computed after the
        // Android override above.
        _redirectUri = _platformAuthService.GetRedirectUri(clientId);
        // Only the copy kept for BuildLogoutUrl is trimmed, so an authority ending in a slash
        // still yields a single slash before the logout path; the client builder and the log get
        // the value as configured.
        _authority = authority.TrimEnd('/');
        _clientId = clientId;

        _logger.LogInformation("AuthService initialized. ClientId={ClientId}, RedirectUri={RedirectUri}, Authority={Authority}", clientId, _redirectUri, authority);

        LogStartup($"AuthService constructor resolved config clientId={clientId} redirectUri={_redirectUri}");

        // A missing or blank Scope key still yields the four standard OIDC scopes.
        _scopes = BuildScopes(authSection["Scope"]);
        LogStartup($"AuthService constructor built scopes count={_scopes.Length}");

        var builder = PublicClientApplicationBuilder.Create(clientId)
            .WithExperimentalFeatures()
            .WithOidcAuthority(authority)
            .WithRedirectUri(_redirectUri);

        // A keychain group is applied only when the platform returns a non-blank one, so platforms
        // that return null or whitespace build the client without it.
        var appleKeychainSecurityGroup = _platformAuthService.GetAppleKeychainSecurityGroup();
        if (!string.IsNullOrWhiteSpace(appleKeychainSecurityGroup))
        {
            builder = builder.WithIosKeychainSecurityGroup(appleKeychainSecurityGroup);
            LogStartup($"AuthService constructor configured Apple keychain security group={appleKeychainSecurityGroup}");
        }

        _pca = builder.Build();
        LogStartup("AuthService constructor built PublicClientApplication");

        // File-based cache persistence is chosen per platform; when it is skipped, the client's
        // default cache handling applies.
        if (_platformAuthService.ShouldEnableFileTokenCacheSerialization())
        {
            LogStartup("AuthService constructor enabling token cache serialization");
            TokenCacheHelper.EnableSerialization(_pca.UserTokenCache, _platformAuthService);
            LogStartup("AuthService constructor enabled token cache serialization");
        }
        else
        {
            LogStartup("AuthService constructor skipping file token cache serialization on this platform");
        }

        LogStartup("AuthService constructor completed");
    }

    /// <summary>
    /// Attempts to restore a previously authenticated session from cached tokens
    /// without starting an interactive browser flow.
    /// </summary>
    public async Task<bool> TryRestoreSessionAsync()
    {
        // Checked once before taking the lock for a cheap fast path and again inside it, so
        // callers that queued behind a running restore return its outcome instead of starting
        // another.
        if (IsAuthenticated)
        {
            LogStartup("AuthService.TryRestoreSessionAsync returning true because session is already authenticated");
            return true;
        }

        if (_sessionRestoreAttempted)
        {
            LogStartup("AuthService.TryRestoreSessionAsync skipped because silent restore was already attempted");
            return IsAuthenticated;
        }

        await _restoreSemaphore.WaitAsync();
        try
        {
            if (IsAuthenticated)
            {
                LogStartup("AuthService.TryRestoreSessionAsync returning true after entering restore lock because session is already authenticated");
                return true;
            }

            if (_sessionRestoreAttempted)
            {
                LogStartup("AuthService.TryRestoreSessionAsync detected prior restore attempt after entering restore lock");
                return IsAuthenticated;
            }

            // Marked before any MSAL call, so even a restore that throws or finds no account
            // counts as the single allowed attempt.
            _sessionRestoreAttempted = true;
            LogStartup("AuthService.TryRestoreSessionAsync started");

            var accounts = (await _pca.GetAccountsAsync()).ToList();
            LogStartup($"AuthService.TryRestoreSessionAsync accounts discovered count={accounts.Count}");

            // When several accounts are cached, only the first one returned is tried.
            var account = accounts.FirstOrDefault();
            if (account == null)
            {
                LogStartup("AuthService.TryRestoreSessionAsync found no cached account");
                return false;
            }

            try
            {
                _authResult = await _pca.AcquireTokenSilent(_scopes, account).ExecuteAsync();
                LogTokenDiagnostics("AcquireTokenSilent(RestoreSession)", _authResult.AccessToken);
                // Unlike SignInAsync, a restored session raises the state event but does not
                // initialise push registration.
                RaiseAuthenticationStateChanged(true, _authResult.AccessToken, "restore-session");
                LogStartup($"AuthService.TryRestoreSessionAsync restored session for user={_authResult.Account?.Username ?? "(unknown)"}");
                return true;
            }
            catch (MsalUiRequiredException ex)
            {
                _logger.LogInformation(ex, "Silent session restore requires interaction");
                LogStartup(ex, "AuthService.TryRestoreSessionAsync requires interactive sign-in");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Silent session restore failed");
                LogStartup(ex, "AuthService.TryRestoreSessionAsync failed");
                return false;
            }
        }
        finally
        {
            _restoreSemaphore.Release();
        }
    }

    /// <summary>
    /// Signs in the user with an interactive prompt and caches the token.
    /// </summary>
    /// <remarks>
    /// This method throws an exception if authentication fails.
    /// Consider checking user state before calling this method.
    /// </remarks>
    public async Task<AuthenticationResult> SignInAsync()
    {
        LogStartup("AuthService.SignInAsync entered");

        // Read before the semaphore wait so a concurrent caller gets an immediate
        // InvalidOperationException; GetUserClaimsAsync relies on the word "interaction" in this
        // message to treat it as "try later".
        if (_isInteractionInProgress)
        {
            LogStartup("AuthService.SignInAsync blocked because an interaction is already in progress");
            throw new InvalidOperationException("Authentication interaction is already in progress. Please wait for the current operation to complete.");
        }

        await _authSemaphore.WaitAsync();
        try
        {
            // Inside the lock, a caller that waited behind a successful sign-in returns that
            // result without touching MSAL again.
            if (IsAuthenticated && _authResult is not null)
            {
                LogStartup("AuthService.SignInAsync returning cached authenticated result");
                return _authResult;
            }

            var existingAccounts = await _pca.GetAccountsAsync();
            LogStartup($"AuthService.SignInAsync discovered accounts count={existingAccounts.Count()}");

            if (!_forceInteractiveLoginAfterSignOut)
            {
                try
                {
                    // Uses the first cached account, which is null when the cache is empty; only
                    // MsalUiRequiredException falls through to the interactive prompt, and other
                    // failures reach the outer catch blocks.
                    _authResult = await _pca.AcquireTokenSilent(_scopes, existingAccounts.FirstOrDefault())
                        .ExecuteAsync();

                    LogTokenDiagnostics("AcquireTokenSilent(SignIn)", _authResult.AccessToken);

                    TryInitializePushRegistrationCoordinatorAfterSignIn();
                    RaiseAuthenticationStateChanged(true, _authResult.AccessToken, "signin-silent");
                    LogStartup($"AuthService.SignInAsync silent sign-in completed user={_authResult.Account?.Username ?? "(unknown)"}");
                    return _authResult;
                }
                catch (MsalUiRequiredException)
                {
                    LogStartup("AuthService.SignInAsync silent sign-in requires interaction");
                    // Silent flow requires interaction, proceed with interactive login.
                }
            }

            _isInteractionInProgress = true;

            try
            {
                // After a sign-out ForceLogin makes the identity provider ask for credentials
                // again; otherwise the user is shown an account picker.
                var prompt = _forceInteractiveLoginAfterSignOut
                    ? Prompt.ForceLogin
                    : Prompt.SelectAccount;

                var builder = _pca.AcquireTokenInteractive(_scopes)
                    .WithPrompt(prompt);

                // On Android the interactive flow is tied to the current activity when the
                // platform can supply one.
                if (_platformAuthService.IsAndroid())
                {
                    var parentActivity = _platformAuthService.GetParentActivity();
                    if (parentActivity is not null)
                    {
                        builder = builder.WithParentActivityOrWindow(parentActivity);
                    }
                }

                // The platform can ask for an embedded web view; otherwise non-Android platforms
                // are explicitly sent to the system browser, while Android is left with the
                // library default.
                if (_platformAuthService.ShouldUseEmbeddedWebViewForInteractiveAuth())
                {
                    builder = builder.WithUseEmbeddedWebView(true);
                    LogStartup("AuthService.SignInAsync configured embedded web view for interactive sign-in");
                }
                else if (!_platformAuthService.IsAndroid())
                {
                    builder = builder.WithUseEmbeddedWebView(false);
                    LogStartup("AuthService.SignInAsync configured system browser for interactive sign-in");
                }

                try
                {
                    // The timeout source is disposed when this block exits, and its token cancels
                    // the prompt after InteractiveAuthTimeout.
                    using var authTimeoutCts = new CancellationTokenSource(InteractiveAuthTimeout);
                    _authResult = await builder.ExecuteAsync(authTimeoutCts.Token);
                    // A completed interactive login ends the forced-login mode, so later calls may
                    // try silent acquisition again.
                    _forceInteractiveLoginAfterSignOut = false;
                    LogTokenDiagnostics("AcquireTokenInteractive", _authResult.AccessToken);

                    TryInitializePushRegistrationCoordinatorAfterSignIn();
                    RaiseAuthenticationStateChanged(true, _authResult.AccessToken, "signin-interactive");
                    LogStartup($"AuthService.SignInAsync interactive sign-in completed user={_authResult.Account?.Username ?? "(unknown)"}");
                    return _authResult;
                }
                catch (OperationCanceledException ex)
                {
                    LogStartup(ex, "AuthService.SignInAsync interactive sign-in timed out");
                    // The TimeoutException keeps the cancellation as its inner exception and then
                    // passes through the outer catch-all, which logs it and rethrows it.
                    throw new TimeoutException(
                        "Sign-in timed out. If you closed the browser tab, please try again and complete login in the opened browser window.",
                        ex);
                }
            }
            finally
            {
                // Runs before the outer catch blocks and the semaphore release, so the flag is
                // already clear when any error reaches the caller.
                _isInteractionInProgress = false;
            }
        }
        catch (MsalClientException ex) when (
            string.Equals(ex.ErrorCode, "authentication_canceled", StringComparison.OrdinalIgnoreCase))
        {
            LogStartup(ex, "AuthService.SignInAsync was canceled by the user");
            throw new InvalidOperationException(
                "Sign-in was canceled. Please reopen login and complete it in the browser tab.",
                ex);
        }
        catch (MsalException ex) when (ex.ErrorCode == "interaction_in_progress")
        {
            LogStartup(ex, "AuthService.SignInAsync detected interaction_in_progress");
            throw new InvalidOperationException("Another authentication operation is in progress. Please wait and try again.", ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Authentication error during SignInAsync");
            LogStartup(ex, "AuthService.SignInAsync failed");
            _isInteractionInProgress = false;
            throw;
        }
        finally
        {
            // Released on every exit path, including the early return of a cached result and every
            // rethrow.
            _authSemaphore.Release();
            LogStartup("AuthService.SignInAsync exiting");
        }
    }

    /// <summary>
    /// Signs out the user from the Identity Provider and clears local tokens.
    /// </summary>
    public async Task SignOutAsync()
    {
        LogStartup("AuthService.SignOutAsync entered");

        // Shares the semaphore with sign-in, refresh and token lookup, so sign-out waits for them
        // and they cannot run while state is being cleared.
        await _authSemaphore.WaitAsync();
        try
        {
            // Android signs out locally only and never opens the provider's logout endpoint.
            if (_platformAuthService.IsAndroid())
            {
                await ClearLocalAuthenticationStateAsync();
                _logger.LogInformation("Skipped remote Keycloak logout on Android and cleared local authentication state");
                LogStartup("AuthService.SignOutAsync completed Android local sign-out without remote logout");
                return;
            }

            try
            {
                // The id token, when one is held, is passed as a hint so the provider can end the
                // matching session.
                var logoutUrl = BuildLogoutUrl(_authResult?.IdToken);
                await _platformAuthService.CompleteLogoutAsync(logoutUrl, _redirectUri);
                _logger.LogInformation("Completed remote Keycloak logout");
                LogStartup("AuthService.SignOutAsync completed remote logout");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Remote Keycloak logout did not complete cleanly; continuing with local sign-out");
                LogStartup(ex, "AuthService.SignOutAsync remote logout failed; continuing with local state clear");
            }

            await ClearLocalAuthenticationStateAsync();
            LogStartup("AuthService.SignOutAsync completed local sign-out");
        }
        finally
        {
            _authSemaphore.Release();
            LogStartup("AuthService.SignOutAsync exiting");
        }
    }

    private async Task ClearLocalAuthenticationStateAsync()
    {
        LogStartup("AuthService.ClearLocalAuthenticationStateAsync entered");

        // Raised before _authResult is cleared so subscribers still receive the outgoing token and
        // RaiseAuthenticationStateChanged can still read the username.
        RaiseAuthenticationStateChanged(false, _authResult?.AccessToken, "signout-local-clear");

        var accounts = await _pca.GetAccountsAsync();
        LogStartup($"AuthService.ClearLocalAuthenticationStateAsync removing accounts count={accounts.Count()}");

        // Every cached account is removed, not just the first one that the sign-in paths use.
        foreach (var account in accounts)
        {
            await _pca.RemoveAsync(account);
        }

        _authResult = null;
        _isInteractionInProgress = false;
        _forceInteractiveLoginAfterSignOut = true;
        // Together with the flag above, this keeps TryRestoreSessionAsync from restoring a session
        // and makes the next SignInAsync prompt with ForceLogin.
        _sessionRestoreAttempted = true; // Prevent auto-login after sign-out

        TokenCacheHelper.ClearCache();
        _logger.LogInformation("Local authentication state and token cache cleared during sign-out");
        LogStartup("AuthService.ClearLocalAuthenticationStateAsync completed");
    }

    private string BuildLogoutUrl(string? idTokenHint)
    {
        // The redirect URI and client id are always sent, each escaped with Uri.EscapeDataString,
        // so reserved characters cannot break the query string.
        var segments = new List<string>
        {
            $"post_logout_redirect_uri={Uri.EscapeDataString(_redirectUri)}",
            $"client_id={Uri.EscapeDataString(_clientId)}"
        };

        if (!string.IsNullOrWhiteSpace(idTokenHint))
        {
            segments.Add($"id_token_hint={Uri.EscapeDataString(idTokenHint)}");
        }

        // Joins the trimmed authority with the OpenID Connect logout path; with no id token the
        // query carries only the redirect URI and client id.
        return $"{_authority}/protocol/openid-connect/logout?{string.Join("&", segments)}";
    }

    /// <summary>
    /// Gets the currently authenticated user claims.
    /// </summary>
    /// <returns>
    /// A <see cref="ClaimsPrincipal"/> containing user information.
    /// </returns>
    public async Task<ClaimsPrincipal> GetUserClaimsAsync()
    {
        // An unauthenticated caller gets an anonymous principal without any prompt when the
        // platform requires sign-in to be started by the user.
        if (!IsAuthenticated)
        {
            if (!_platformAuthService.ShouldAutoStartInteractiveSignIn())
            {
                LogStartup("AuthService.GetUserClaimsAsync returning anonymous because interactive sign-in must be user-initiated on this platform");
                return new ClaimsPrincipal();
            }

            try
            {
                LogStartup("AuthService.GetUserClaimsAsync invoking SignInAsync because browser interactive sign-in is allowed");
                await SignInAsync();
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("interaction"))
            {
                // Interaction already in progress, return anonymous for now
                LogStartup(ex, "AuthService.GetUserClaimsAsync detected interaction already in progress");
                return new ClaimsPrincipal();
            }
        }

        // Still null when SignInAsync swallowed nothing but left no result, so an anonymous
        // principal is returned rather than reading a missing token.
        if (_authResult is null)
        {
            return new ClaimsPrincipal();
        }

        try
        {
            var handler = new JwtSecurityTokenHandler();
            // The access token is only read, not validated; a token that is not a JWT throws here
            // and sends control to the recovery path below.
            var jwtToken = handler.ReadJwtToken(_authResult.AccessToken);

            var claimsList = new List<Claim>();

            claimsList.AddRange(jwtToken.Claims);

            // The username fills both the standard name and email-address claim types, so name
            // lookups and email lookups both find it.
            if (!string.IsNullOrEmpty(UserName))
            {
                claimsList.Add(new Claim(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",
                    UserName
                ));
                claimsList.Add(new Claim(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress",
                    UserName
                ));
            }

            if (!string.IsNullOrEmpty(UserId))
            {
                claimsList.Add(new Claim(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                    UserId
                ));
            }

            // Role claims are appended last so AddRoleClaims can find role data among the token
            // claims already in the list.
            AddRoleClaims(claimsList);

            // The authentication type makes ClaimsIdentity report IsAuthenticated as true; a
            // principal built without one counts as anonymous.
            var identity = new ClaimsIdentity(claimsList, "OIDC");
            return new ClaimsPrincipal(identity);
        }
        catch (Exception ex)
        {
            _ = ex;

            // Clear invalid token
            _authResult = null;
            TokenCacheHelper.ClearCache();

            // Try to sign in
            try
            {
                await SignInAsync();

                // If sign-in succeeded, try again to get claims
                if (_authResult != null)
                {
                    var handler = new JwtSecurityTokenHandler();
                    // Same claim-building steps as the main path; if the new token also cannot be
                    // parsed, the inner catch swallows it and the method returns an anonymous
                    // principal.
                    var jwtToken = handler.ReadJwtToken(_authResult.AccessToken);

                    var claimsList = new List<Claim>();
                    claimsList.AddRange(jwtToken.Claims);

                    if (!string.IsNullOrEmpty(UserName))
                    {
                        claimsList.Add(new Claim(
                            "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",
                            UserName
                        ));
                        claimsList.Add(new Claim(
                            "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress",
                            UserName
                        ));
                    }

                    if (!string.IsNullOrEmpty(UserId))
                    {
                        claimsList.Add(new Claim(
                            "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                            UserId
                        ));
                    }

                    AddRoleClaims(claimsList);

                    var identity = new ClaimsIdentity(claimsList, "OIDC");
                    return new ClaimsPrincipal(identity);
                }
            }
            catch (Exception signInEx)
            {
                // Sign-in also failed, return anonymous
                _ = signInEx;
            }

            // Both token handling and sign-in failed, return anonymous
            return new ClaimsPrincipal();
        }
    }

    /// <summary>
    /// Refreshes the access token silently.
    /// </summary>
    /// <remarks>
    /// This method will throw an exception if the token cannot be refreshed silently.
    /// If the refresh fails, the user will need to sign in again using SignInAsync.
    /// </remarks>
    public async Task RefreshTokenAsync()
    {
        await _authSemaphore.WaitAsync();
        try
        {
            var accounts = await _pca.GetAccountsAsync();
            var account = accounts.FirstOrDefault();
            // With no cached account the method returns quietly and leaves _authResult as it was,
            // so callers cannot tell that nothing was refreshed.
            if (account is null) return;

            _authResult = await _pca.AcquireTokenSilent(_scopes, account)
                .ExecuteAsync();

            LogTokenDiagnostics("AcquireTokenSilent(Refresh)", _authResult.AccessToken);

            RaiseAuthenticationStateChanged(true, _authResult.AccessToken, "refresh-token");

        }
        catch (MsalUiRequiredException)
        {
            // A refresh that needs interaction drops the stored result, so IsAuthenticated becomes
            // false, but no state-changed event is raised on this path.
            _authResult = null;
            throw;
        }
        catch (Exception)
        {
            // Any other failure leaves the previous _authResult in place and reaches the caller
            // unchanged.
            throw;
        }
        finally
        {
            _authSemaphore.Release();
        }
    }

    /// <summary>
    /// Gets a valid access token, refreshing silently when possible.
    /// </summary>
    /// <remarks>
    /// This method attempts to acquire a token silently if there's no valid cached token.
    /// Returns null if no account is found or if silent acquisition requires interaction.
    /// </remarks>
    public async Task<string?> GetValidAccessTokenAsync()
    {
        // Fast path without the lock; the same test runs again inside it so callers queued behind
        // a refresh reuse its token.
        if (!string.IsNullOrWhiteSpace(_authResult?.AccessToken) && _authResult.ExpiresOn > DateTimeOffset.UtcNow)
        {
            return _authResult.AccessToken;
        }

        await _authSemaphore.WaitAsync();
        try
        {
            if (!string.IsNullOrWhiteSpace(_authResult?.AccessToken) && _authResult.ExpiresOn > DateTimeOffset.UtcNow)
            {
                return _authResult.AccessToken;
            }

            var accounts = await _pca.GetAccountsAsync();
            var account = accounts.FirstOrDefault();
            if (account is null)
            {
                _logger.LogWarning("GetValidAccessTokenAsync: no MSAL account found");
                return null;
            }

            try
            {
                // A silent refresh here updates _authResult but, unlike RefreshTokenAsync, raises
                // no state-changed event.
                _authResult = await _pca.AcquireTokenSilent(_scopes, account).ExecuteAsync();
                LogTokenDiagnostics("AcquireTokenSilent(GetValidAccessToken)", _authResult.AccessToken);
                return _authResult.AccessToken;
            }
            catch (MsalUiRequiredException)
            {
                // Interaction-required is reported as null and leaves _authResult untouched; other
                // MSAL failures are not caught here and reach the caller.
                _logger.LogWarning("GetValidAccessTokenAsync: interactive login required (MsalUiRequiredException)");
                return null;
            }
        }
        finally
        {
            _authSemaphore.Release();
        }
    }

    private void LogTokenDiagnostics(string source, string accessToken)
    {
        try
        {
            var handler = new JwtSecurityTokenHandler();
            // Parses without validation only to log identity details; a token that cannot be read
            // produces a warning and never affects the acquisition that called this.
            var jwt = handler.ReadJwtToken(accessToken);

            var subject = jwt.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            var preferredUsername = jwt.Claims.FirstOrDefault(c => c.Type == "preferred_username")?.Value;
            var audiences = string.Join(",", jwt.Audiences);
            // Distinct sorted claim types give a stable list, such as "aud,exp,sub" whatever order
            // the token uses.
            var claimTypes = string.Join(",", jwt.Claims.Select(c => c.Type).Distinct().OrderBy(c => c));

            _logger.LogInformation(
                "Auth token acquired via {Source}. exp={ExpiresUtc:o}, sub={Subject}, preferred_username={PreferredUsername}, iss={Issuer}, aud={Audiences}, claim_types={ClaimTypes}",
                source,
                jwt.ValidTo,
                subject,
                preferredUsername,
                jwt.Issuer,
                audiences,
                claimTypes);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to parse access token for diagnostics ({Source})", source);
        }
    }

    private void RaiseAuthenticationStateChanged(bool isAuthenticated, string? accessToken, string source)
    {
        // The username is read from the current _authResult rather than passed in, so callers must
        // raise the event before clearing that field.
        var username = _authResult?.Account?.Username;
        LogStartup($"AuthService.RaiseAuthenticationStateChanged source={source} isAuthenticated={isAuthenticated} user={username ?? "(unknown)"}");
        AuthenticationStateChanged?.Invoke(
            this,
            new AuthStateChangedEventArgs(isAuthenticated, accessToken, source, username));
    }

    private static string[] BuildScopes(string? configuredScope)
    {
        var result = new List<string>
        {
            "openid",
            "profile",
            "email",
            "offline_access"
        };

        if (!string.IsNullOrWhiteSpace(configuredScope))
        {
            // Configured scopes may be separated by spaces, commas or both; for example "api.read,
            // api.write Email" adds api.read, api.write and Email.
            result.AddRange(configuredScope.Split(
                [' ', ','],
                StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
        }

        // Duplicates are removed ignoring case, keeping the first spelling, so in that example
        // "Email" is dropped in favour of "email" and six scopes remain.
        return result
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Copies role values from three token shapes into the standard role claim type so role checks
    /// find them: extension_xRole claims, flat "role"/"roles" claims and the roles array inside
    /// realm_access.
    /// </summary>
    private static void AddRoleClaims(List<Claim> claims)
    {
        // Each query is materialised with ToList before the loop adds to the same list, because
        // changing a List<T> while enumerating it throws.
        foreach (var role in claims
            .Where(c => c.Type == "extension_xRole")
            .Select(c => c.Value)
            .ToList())
        {
            claims.Add(new Claim(
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                role));
        }

        // Values are not de-duplicated across sources, so a role listed both here and in
        // realm_access becomes two identical role claims.
        foreach (var flatRole in claims
            .Where(c => c.Type is "role" or "roles")
            .Select(c => c.Value)
            .ToList())
        {
            claims.Add(new Claim(
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                flatRole));
        }

        // Only the first realm_access claim is read, and a token without one stops here after the
        // flat roles are added.
        var realmAccessClaim = claims.FirstOrDefault(c => c.Type == "realm_access");
        if (realmAccessClaim is null)
        {
            return;
        }

        try
        {
            // For a value such as {"roles":["admin","user"]} this adds two role claims, admin and
            // user.
            using var doc = JsonDocument.Parse(realmAccessClaim.Value);
            var root = doc.RootElement;
            if (root.TryGetProperty("roles", out var rolesElement) &&
                rolesElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var roleElement in rolesElement.EnumerateArray())
                {
                    // GetString throws on a non-string element; the catch below then ends the
                    // loop, keeping any roles added before that element.
                    var roleName = roleElement.GetString();
                    if (!string.IsNullOrWhiteSpace(roleName))
                    {
                        claims.Add(new Claim(
                            "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                            roleName));
                    }
                }
            }
        }
        catch
        {
            // Ignore malformed optional claim and continue.
        }
    }

    /// <summary>
    /// Called only after silent or interactive success in SignInAsync; restore and refresh paths do
    /// not call it.
    /// </summary>
    private void TryInitializePushRegistrationCoordinatorAfterSignIn()
    {
        if (_serviceProvider is null)
        {
            return;
        }

        try
        {
            // The coordinator is optional: when it is not registered the call is skipped, and an
            // exception from it is logged without failing sign-in.
            var coordinator = _serviceProvider.GetService(typeof(IPushRegistrationCoordinator)) as IPushRegistrationCoordinator;
            coordinator?.Initialize(queueStartupRegistration: false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Unable to initialize push registration coordinator after sign-in");
        }
    }

    private void LogStartup(string message)
    {
        // The sink is resolved again on every call, so a sink registered after construction is
        // still used; without it the message goes to the class logger.
        var sink = _serviceProvider?.GetService(typeof(IStartupDiagnosticsSink)) as IStartupDiagnosticsSink;
        if (sink is not null)
        {
            sink.Log(message);
            return;
        }

        _logger.LogInformation("{StartupDiagnosticMessage}", message);
    }

    /// <summary>
    /// Same routing as the plain overload, but the logger fallback writes at Error level even for
    /// outcomes such as an expected interaction-required restore.
    /// </summary>
    private void LogStartup(Exception ex, string message)
    {
        var sink = _serviceProvider?.GetService(typeof(IStartupDiagnosticsSink)) as IStartupDiagnosticsSink;
        if (sink is not null)
        {
            sink.Log(ex, message);
            return;
        }

        _logger.LogError(ex, "{StartupDiagnosticMessage}", message);
    }
}
