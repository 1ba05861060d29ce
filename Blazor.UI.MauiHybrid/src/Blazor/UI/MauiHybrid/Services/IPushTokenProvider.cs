/*
 * Supplies a push token asynchronously. The result may be null, and cancellation is optional.
 */
namespace Blazor.UI.MauiHybrid.Services;

public interface IPushTokenProvider
{
    Task<string?> GetTokenAsync(CancellationToken cancellationToken = default);
}
