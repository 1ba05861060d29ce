using System.Net.Http;

namespace Blazor.Services.Api.Client;

/// <summary>
/// Takes the access token from the "WebAPI" client: that client's handlers sign each request in,
/// so the bearer token they attach to a request is the one the SignalR hubs of the same backend
/// accept. The backend address of that client is kept as well, for the hub URLs.
/// </summary>
public class SignalRAccessTokenProvider : ISignalRAccessTokenProvider
{
    private readonly IHttpClientFactory _httpClientFactory;

    public SignalRAccessTokenProvider(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
    }

    /// <summary>
    /// The BaseAddress of the "WebAPI" client, or null when that client has none.
    /// </summary>
    public Uri? BackendAddress => _httpClientFactory.CreateClient("WebAPI").BaseAddress;

    /// <inheritdoc/>
    public async Task<string?> GetAccessTokenAsync()
    {
        using var client = _httpClientFactory.CreateClient("WebAPI");
        if (client.BaseAddress is null)
        {
            return null;
        }

        // A HEAD request on the backend root carries whatever the signing handlers attach; the
        // answer itself does not matter, only the Authorization header that was sent with it.
        using var request = new HttpRequestMessage(HttpMethod.Head, client.BaseAddress);
        using var response = await client.SendAsync(request);
        var authorization = response.RequestMessage?.Headers.Authorization ?? request.Headers.Authorization;

        return string.Equals(authorization?.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase)
               && !string.IsNullOrWhiteSpace(authorization!.Parameter)
            ? authorization.Parameter
            : null;
    }
}
