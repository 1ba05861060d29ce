/*
 * Declares SIMBAD object type management keyed by int id or label: reads, create, update, delete
 * and an import returning an int. Update takes only the DTO, so the DTO must carry the id being
 * updated.
 */
using Shared.Model.DTO.Master;

namespace Blazor.Services.Api.Master.Interfaces;

public interface ISimbadObjectTypeApiService
{
    Task<IEnumerable<SimbadObjectTypeDto>?> GetAllObjectTypesAsync();
    Task<SimbadObjectTypeDto> GetObjectTypeByIdAsync(int id);
    Task<SimbadObjectTypeDto> GetObjectTypeByLabelAsync(string label);
    Task<SimbadObjectTypeDto> CreateObjectTypeAsync(SimbadObjectTypeDto objectTypeDto);
    Task<SimbadObjectTypeDto> UpdateObjectTypeAsync(SimbadObjectTypeDto objectTypeDto);
    Task<bool> DeleteObjectTypeAsync(int id);
    Task<int> ImportObjectTypesFromSimbadAsync();
}
