/*
 * Declares create, read, update and delete calls for image grading criteria sets and a default-set
 * lookup. It also offers cache control through the forceRefresh flag on GetAllAsync and through
 * InvalidateCache.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IImageGradingCriteriaSetApiService
{
    Task<IEnumerable<ImageGradingCriteriaSetDto>> GetAllAsync(bool forceRefresh = false);
    Task<ImageGradingCriteriaSetDto?> GetByIdAsync(Guid id);
    Task<ImageGradingCriteriaSetDto?> GetDefaultAsync();
    Task<ImageGradingCriteriaSetDto> CreateAsync(ImageGradingCriteriaSetDto dto);
    Task<ImageGradingCriteriaSetDto?> UpdateAsync(ImageGradingCriteriaSetDto dto);
    Task<bool> DeleteAsync(Guid id);
    /// <summary>
    /// Synchronous and void, so it can be called right after a write without awaiting.
    /// </summary>
    void InvalidateCache();
}
