/*
 * Declares key-value storage calls where entries are read and updated by string key but deleted by
 * Guid id.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IUserKeyStorageApiService
{
    Task<List<UserKeyStorageDTO>> GetAllAsync();
    Task<UserKeyStorageDTO?> GetByKeyAsync(string key);
    Task<UserKeyStorageDTO> AddAsync(UserKeyStorageDTO keyStorage);
    Task<bool> DeleteAsync(Guid id);
    Task<UserKeyStorageDTO> UpdateByKeyAsync(string key, string value);
}
