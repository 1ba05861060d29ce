using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Services.Auth;

/// <summary>
/// Tells the backend which client sends each request: name, version and platform, as headers.
/// </summary>
public class ClientMetadataHeaderHandler : DelegatingHandler
{
    private readonly IClientRequestMetadataProvider _metadataProvider;

    public ClientMetadataHeaderHandler(IClientRequestMetadataProvider metadataProvider)
    {
        _metadataProvider = metadataProvider ?? throw new ArgumentNullException(nameof(metadataProvider));
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Headers the caller set on the request are kept.
        AddHeader(request, "X-Client-Name", _metadataProvider.ClientName);
        AddHeader(request, "X-Client-Version", _metadataProvider.ClientVersion);
        AddHeader(request, "X-Client-Platform", _metadataProvider.ClientPlatform);
        return base.SendAsync(request, cancellationToken);
    }

    private static void AddHeader(HttpRequestMessage request, string name, string value)
    {
        if (!request.Headers.Contains(name) && !string.IsNullOrWhiteSpace(value))
        {
            request.Headers.TryAddWithoutValidation(name, value);
        }
    }
}
