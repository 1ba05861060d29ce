/*
 * Push token source that always yields a null token.
 */
namespace Blazor.UI.MauiHybrid.Services;

public sealed class NullPushTokenProvider : IPushTokenProvider
{
    public Task<string?> GetTokenAsync(CancellationToken cancellationToken = default) => Task.FromResult<string?>(null);
}
