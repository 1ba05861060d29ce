/*
 * Fetches a read-only list of camera catalog entries, optionally narrowed by search text or
 * manufacturer.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface ICameraCatalogApiService
{
    Task<IReadOnlyList<CameraCatalogEntryDto>> GetCameraCatalogAsync(
        string? searchText = null,
        string? manufacturer = null);
}
