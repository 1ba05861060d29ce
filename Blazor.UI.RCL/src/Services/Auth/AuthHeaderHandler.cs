/*
 * Attaches a bearer token to outgoing HTTP requests that have no Authorization header, before
 * handing them to the inner handler of the HttpClient pipeline. If no token is available, it may
 * first try an interactive sign-in, but only when the platform service allows it. If there is
 * still no token, it returns a locally built 401 and never sends the request. After a real 401
 * from the server, it signs in again (when the platform allows) and resends the same request once.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Services.Auth;

public class AuthHeaderHandler : DelegatingHandler
{
    private readonly IAuthService _authService;
    private readonly IPlatformAuthService _platformAuthService;
    private readonly ILogger<AuthHeaderHandler> _logger;

    public AuthHeaderHandler(IAuthService authService, IPlatformAuthService platformAuthService, ILogger<AuthHeaderHandler> logger)
    {
        _authService = authService ?? throw new ArgumentNullException(nameof(authService));
        _platformAuthService = platformAuthService ?? throw new ArgumentNullException(nameof(platformAuthService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Any exception thrown while getting the token is logged by the outer catch, and the
        // request is then sent without a header.
        try
        {
            // Only add the header if one hasn't been set explicitly
            if (!request.Headers.Contains("Authorization"))
            {
                var token = await _authService.GetValidAccessTokenAsync();
                // Interactive sign-in is tried only when the token is blank and the platform
                // permits it; otherwise the blank token is just logged.
                if (string.IsNullOrWhiteSpace(token) && _platformAuthService.ShouldAutoStartInteractiveSignIn())
                {
                    try
                    {
                        _logger.LogDebug("No valid token available, attempting interactive sign-in...");
                        await _authService.SignInAsync();
                        // The token is read again after sign-in. If sign-in throws, the token
                        // stays blank, so the code below returns the local 401.
                        token = await _authService.GetValidAccessTokenAsync();
                    }
                    catch (Exception innerEx)
                    {
                        _logger.LogWarning(innerEx, "Interactive sign-in failed before request {RequestUri}", request.RequestUri);
                    }
                }
                else if (string.IsNullOrWhiteSpace(token))
                {
                    _logger.LogInformation(
                        "No valid token available for request {RequestUri}; skipping background interactive sign-in on this platform",
                        request.RequestUri);
                }

                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    _logger.LogDebug("Added bearer token to request");
                }
                else
                {
                    _logger.LogWarning(
                        "No access token available for request {RequestUri}; request will not be sent",
                        request.RequestUri);

                    // The inner handler is skipped here. RequestMessage is set so callers can
                    // still tell which request was refused.
                    return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized)
                    {
                        RequestMessage = request,
                        ReasonPhrase = "No access token available"
                    };
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting authorization header");
        }

        var response = await base.SendAsync(request, cancellationToken);

        // Handle 401 by attempting re-authentication
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            _logger.LogWarning("Received 401 Unauthorized. Token may be corrupted or invalid. Attempting re-authentication...");

            // When the platform forbids interactive sign-in, the server's original 401 is returned
            // unchanged.
            if (!_platformAuthService.ShouldAutoStartInteractiveSignIn())
            {
                _logger.LogInformation(
                    "Skipping automatic interactive re-authentication after 401 for request {RequestUri} on this platform",
                    request.RequestUri);
                return response;
            }

            try
            {
                await _authService.SignInAsync();
                // The token comes from the AccessToken property, not GetValidAccessTokenAsync. If
                // it is empty, the first 401 response is returned.
                var token = _authService.AccessToken;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    _logger.LogInformation("Re-authenticated successfully, retrying request");
                    // This is the only retry, so a second 401 is returned as is.
                    response = await base.SendAsync(request, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // When re-authentication fails, the first 401 response is the one returned.
                _logger.LogError(ex, "Re-authentication failed after receiving 401");
            }
        }

        return response;
    }
}
