/*
 * Declares reading, clearing, deleting and writing error log entries, which use int ids.
 */
using Shared.Model.DTO.Admin;

namespace Blazor.Services.Api.Admin.Interfaces
{
    public interface IErrorLogApiService
    {
        Task<List<ErrorLogDto>> GetLogsAsync(int count = 100);
        Task<ErrorLogDto?> GetLogAsync(int id);
        Task ClearLogsAsync();
        Task DeleteLogAsync(int id);
        Task LogErrorAsync(ErrorLogDto log);
    }
}
