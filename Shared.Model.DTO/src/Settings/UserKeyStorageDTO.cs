/*
 * One stored user setting: a key and its value as a JSON string.
 */
namespace Shared.Model.DTO.Settings;

public class UserKeyStorageDTO
{
    public Guid Id { get; set; }
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
}
