/*
 * Declares deep-sky object reads and writes: lookups by Guid, identifier, type id and
 * constellation abbreviation, alternate names, create, update, delete and a batched constellation
 * update. Collection results are nullable IEnumerables, while single lookups by id are declared
 * non-nullable.
 */
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;

namespace Blazor.Services.Api.DSO.Interfaces;

public interface IDeepSkyObjectApiService
{
    Task<IEnumerable<DeepSkyObjectDto>?> GetAllDeepSkyObjectsAsync();
    Task<DeepSkyObjectDto> GetDeepSkyObjectByIdAsync(Guid id);
    /// <summary>
    /// The detail lookup also takes a BatchChartDataRequestDto, the same request type
    /// IDeepSkyObjectSearchApiService uses for batched chart data.
    /// </summary>
    Task<DeepSkyObjectDetailDto> GetDeepSkyObjectDetailByIdAsync(Guid id, BatchChartDataRequestDto chartDataRequestDto);
    Task<IEnumerable<DeepSkyObjectDto>?> GetDeepSkyObjectsByIdentifierAsync(string identifier);
    Task<IEnumerable<DeepSkyObjectDto>?> GetDeepSkyObjectsByTypeAsync(int typeId);
    Task<IEnumerable<DeepSkyObjectDto>?> GetDeepSkyObjectsByConstellationAsync(string constellationAbbreviation);
    /// <summary>
    /// batchSize defaults to 100 items per batch.
    /// </summary>
    Task<int> UpdateAllConstellationsAsync(int batchSize = 100);
    Task<IEnumerable<ObjectNameDto>?> GetDeepSkyObjectNamesAsync(Guid id);
    Task<DeepSkyObjectDto> CreateDeepSkyObjectAsync(DeepSkyObjectCreateUpdateDto dto);
    Task<DeepSkyObjectDto> UpdateDeepSkyObjectAsync(Guid id, DeepSkyObjectCreateUpdateDto dto);
    Task<bool> DeleteDeepSkyObjectAsync(Guid id);
}
