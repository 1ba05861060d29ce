using Shared.Model.DTO.Master;

namespace Blazor.Services.Api.Admin.Interfaces;

/// <summary>
/// API service for admin catalog import operations.
/// </summary>
public interface IDeepSkyObjectCatalogImportApiService
{
    /// <summary>
    /// Imports the catalog described by importDto. String progress messages go to an optional
    /// IProgress, and cancellation is optional.
    /// </summary>
    Task<CatalogImportDto?> ImportObjectsByCatalogAsync(
        CatalogImportDto importDto,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Imports every configured catalog in one call. The forceUpdate flag defaults to false.
    /// </summary>
    Task<CatalogImportDto?> ImportAllConfiguredCatalogsAsync(
        bool forceUpdate = false,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
