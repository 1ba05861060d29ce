/*
 * Declares read-only constellation queries: all, by id, by search term, by family, and those
 * visible from a latitude, longitude and DateTime; each collection result is nullable.
 */
using Shared.Model.DTO.Master;

namespace Blazor.Services.Api.Master.Interfaces;

public interface IConstellationApiService
{
    Task<IEnumerable<ConstellationDto>?> GetAllConstellationsAsync();
    Task<ConstellationDto> GetConstellationByIdAsync(Guid id);
    Task<IEnumerable<ConstellationDto>?> SearchConstellationsAsync(string searchTerm);
    Task<IEnumerable<ConstellationDto>?> GetConstellationsByFamilyAsync(string family);
    Task<IEnumerable<ConstellationDto>?> GetVisibleConstellationsAsync(double latitude, double longitude, DateTime dateTime);
}
