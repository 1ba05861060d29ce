/*
 * Stands in for the user key storage service with a dictionary keyed by preference key. Each write
 * replaces the entry with a new DTO that gets a new Id.
 */
using Blazor.Services.Api.Settings.Interfaces;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

/// <summary>
/// Keeps stored preferences in memory, as the backend's key storage keeps them.
/// </summary>
internal sealed class MemoryKeyStorage : IUserKeyStorageApiService
{
    public readonly Dictionary<string, UserKeyStorageDTO> Values = new();
    public Task<List<UserKeyStorageDTO>> GetAllAsync() => Task.FromResult(Values.Values.ToList());
    public Task<UserKeyStorageDTO?> GetByKeyAsync(string key) => Task.FromResult(Values.GetValueOrDefault(key));
    /// <summary>
    /// Adding works like an update, so it overwrites an existing key, and the caller's Id is
    /// replaced with a new one.
    /// </summary>
    public Task<UserKeyStorageDTO> AddAsync(UserKeyStorageDTO keyStorage) => UpdateByKeyAsync(keyStorage.Key, keyStorage.Value!);
    /// <summary>
    /// Finds the key by Id and removes it, returning true only if an entry was removed.
    /// </summary>
    public Task<bool> DeleteAsync(Guid id) => Task.FromResult(Values.Remove(Values.Values.FirstOrDefault(p => p.Id == id)?.Key ?? ""));
    public Task<UserKeyStorageDTO> UpdateByKeyAsync(string key, string value) =>
        Task.FromResult(Values[key] = new UserKeyStorageDTO { Id = Guid.NewGuid(), Key = key, Value = value });
}
