/*
 * Declares saved-filter CRUD for the client: a list optionally restricted to one QuickFilterType,
 * a nullable fetch by id, create, update by id, and delete reporting success as a bool.
 */
using Shared.Model.DTO.DSO;
using Shared.Model.Enums;

namespace Blazor.Services.Api.Common.Interfaces;

public interface IFilterApiService
{
    Task<List<SavedFilterDto>> GetSavedFiltersAsync(QuickFilterType? filterType = null);
    Task<SavedFilterDto?> GetSavedFilterAsync(Guid id);
    Task<SavedFilterDto> CreateSavedFilterAsync(CreateSavedFilterDto request);
    Task<SavedFilterDto> UpdateSavedFilterAsync(Guid id, UpdateSavedFilterDto request);
    Task<bool> DeleteSavedFilterAsync(Guid id);
}
