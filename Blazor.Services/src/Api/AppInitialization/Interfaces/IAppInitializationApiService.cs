/*
 * Declares one call that fetches startup data in bulk as a nullable DTO.
 */
using Shared.Model.DTO.Master;

namespace Blazor.Services.Api.AppInitialization.Interfaces
{
    public interface IAppInitializationApiService
    {
        Task<AppInitializationDataDto?> GetBulkInitializationDataAsync();
    }
}
