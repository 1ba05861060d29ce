/*
 * Declares the operations for managing the current user's target lists and for fetching cached
 * AstroBin or HiPS images for list items.
 */
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets.Interfaces;

/// <summary>
/// Interface for target list API service operations.
/// </summary>
public interface ITargetListApiService
{
    // Target list operations
    Task<IEnumerable<TargetListDto>> GetUserTargetListsAsync();
    Task<TargetListDto?> GetTargetListByIdAsync(Guid targetListId, bool includeItems = false);
    Task<TargetListDto> CreateTargetListAsync(TargetListDto targetListDto);
    Task<TargetListDto> UpdateTargetListAsync(TargetListDto targetListDto);
    Task<bool> DeleteTargetListAsync(Guid targetListId);
    /// <summary>
    /// The default list may come back null.
    /// </summary>
    Task<TargetListDto?> GetOrCreateDefaultTargetListAsync();
    /// <summary>
    /// The new order is given as a list of list ids.
    /// </summary>
    Task<bool> ReorderTargetListsAsync(List<Guid> targetListIds);

    // Target list item operations
    Task<IEnumerable<TargetListItemDto>> GetAllTargetListItemsAsync();
    /// <summary>
    /// Images come back as a data string with its content type, or null when none is returned.
    /// </summary>
    Task<(string ImageData, string ContentType)?> GetAstroBinCachedImageAsync(string astroBinImageId);
    Task<(string ImageData, string ContentType)?> GetHipsImageAsync(Guid targetListItemId);
}
