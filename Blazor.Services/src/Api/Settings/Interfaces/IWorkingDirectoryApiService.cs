/*
 * Declares working directory create, read, update and delete calls and a fetch of the available
 * path placeholders. It also has a synchronous GetFullPath that builds a path from a directory and
 * a placeholder-to-value dictionary.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IWorkingDirectoryApiService
{
    Task<IEnumerable<WorkingDirectoryDto>> GetAllAsync();
    Task<WorkingDirectoryDto?> GetByIdAsync(Guid id);
    Task<WorkingDirectoryDto> CreateAsync(WorkingDirectoryDto workingDirectory);
    Task<WorkingDirectoryDto?> UpdateAsync(WorkingDirectoryDto workingDirectory);
    Task<bool> DeleteAsync(Guid id);
    Task<IEnumerable<PathPlaceholderDto>> GetPlaceholdersAsync();
    string GetFullPath(WorkingDirectoryDto directory, Dictionary<string, string> placeholders);
}
