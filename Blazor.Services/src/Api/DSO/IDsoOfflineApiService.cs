/*
 * Declares offline deep-sky object calls: database info and the full offline object list, both
 * nullable, plus publishing a static database.
 */
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Services.Api.DSO;

public interface IDsoOfflineApiService
{
    Task<DsoOfflineDatabaseInfoDto?> GetDatabaseInfoAsync();
    Task<List<OfflineDeepSkyObject>?> GetOfflineDataAsync();
    Task<DsoStaticPublishResultDto> PublishStaticDatabaseAsync(DsoStaticPublishRequestDto request);
}
