/*
 * Declares create, read, update and delete for client configurations, addressed by their own id or
 * looked up by license id.
 */
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

public interface IClientConfigurationApiService
{
    Task<List<ClientConfigurationDto>> GetAllConfigurationsAsync();
    Task<ClientConfigurationDto?> GetConfigurationByIdAsync(Guid id);
    Task<ClientConfigurationDto?> GetConfigurationByLicenseAsync(Guid licenseId);
    Task<ClientConfigurationDto?> CreateConfigurationAsync(ClientConfigurationDto dto);
    /// <summary>
    /// The id is passed separately from the DTO body.
    /// </summary>
    Task<ClientConfigurationDto?> UpdateConfigurationAsync(Guid id, ClientConfigurationDto dto);
    /// <summary>
    /// Returns a bool instead of a DTO.
    /// </summary>
    Task<bool> DeleteConfigurationAsync(Guid id);
}
