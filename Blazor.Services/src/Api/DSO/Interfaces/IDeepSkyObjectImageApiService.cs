/*
 * Declares catalog image calls: a batched save for one catalog, a synchronous image URL for an
 * object id, and an asynchronous existence check.
 */
namespace Blazor.Services.Api.DSO.Interfaces;

public interface IDeepSkyObjectImageApiService
{
    Task<SaveCatalogImagesResponse> SaveCatalogImagesAsync(string catalog, int batchSize, CancellationToken cancellationToken = default);
    string GetImageUrl(Guid deepSkyObjectId);
    Task<bool> HasImageAsync(Guid deepSkyObjectId, CancellationToken cancellationToken = default);
}
