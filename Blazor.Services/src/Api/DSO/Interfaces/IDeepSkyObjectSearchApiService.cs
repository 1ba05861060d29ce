/*
 * Declares the search-side contract for deep-sky objects: filtered search, lookup by int id,
 * constellation, object type and catalog lists in plain and display forms, saved filters, batched
 * chart data and a cone search around a sky position. Its saved-filter members match
 * IFilterApiService member for member, so either interface can serve saved-filter screens.
 */
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;

namespace Blazor.Services.Api.DSO.Interfaces;

public interface IDeepSkyObjectSearchApiService
{
    Task<DeepSkyObjectSearchResponseDto> SearchDeepSkyObjectsAsync(DeepSkyObjectSearchFilterDto filterDto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks objects up by int id, unlike IDeepSkyObjectApiService, which uses a Guid.
    /// </summary>
    Task<DeepSkyObjectDto?> GetDeepSkyObjectByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<List<string>> GetConstellationsAsync(CancellationToken cancellationToken = default);
    Task<List<string>> GetObjectTypesAsync(CancellationToken cancellationToken = default);
    Task<List<string>> GetCatalogsAsync(CancellationToken cancellationToken = default);
    Task<List<ConstellationDisplayDto>> GetConstellationsDisplayAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the list calls above it, this takes no CancellationToken; baseTypesOnly defaults to
    /// false.
    /// </summary>
    Task<List<ObjectTypeDisplayDto>> GetObjectTypesDisplayAsync(bool baseTypesOnly = false);
    /// <summary>
    /// QuickFilterType is written fully qualified because this file has no using for
    /// Shared.Model.Enums.
    /// </summary>
    Task<List<SavedFilterDto>> GetSavedFiltersAsync(Shared.Model.Enums.QuickFilterType? filterType = null);
    Task<SavedFilterDto?> GetSavedFilterAsync(Guid id);
    Task<SavedFilterDto> CreateSavedFilterAsync(CreateSavedFilterDto request);
    Task<SavedFilterDto> UpdateSavedFilterAsync(Guid id, UpdateSavedFilterDto request);
    Task<bool> DeleteSavedFilterAsync(Guid id);
    /// <summary>
    /// Results are keyed by deep-sky object Guid; chartDataRequest may be null and the whole
    /// dictionary result is nullable.
    /// </summary>
    Task<Dictionary<Guid, BatchChartDataResponseDto>?> GetChartDataBatchAsync(List<Guid> dsoIds, BatchChartDataRequestDto? chartDataRequest, CancellationToken cancellationToken = default);
    /// <summary>
    /// radiusDegrees defaults to 5.0 and maxResults to 50; sortByDistance defaults to true and
    /// popularityFilter to null.
    /// </summary>
    Task<List<DeepSkyObjectSearchResultDto>?> SearchNearbyAsync(
        double ra, double dec, double radiusDegrees = 5.0, int maxResults = 50,
        bool sortByDistance = true, PopularityLevel? popularityFilter = null, CancellationToken cancellationToken = default);
}
