using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets.Interfaces;

/// <summary>
/// Interface for target list item API service operations.
/// </summary>
public interface ITargetListItemApiService
{
    // Target list item operations
    Task<IEnumerable<TargetListItemDto>> GetTargetListItemsAsync(Guid targetListId);

    /// <summary>
    /// Get all target list items for the current user across all their lists.
    /// </summary>
    Task<IEnumerable<TargetListItemDto>> GetAllUserTargetListItemsAsync();
    /// <summary>
    /// Returns null when the item is not found.
    /// </summary>
    Task<TargetListItemDto?> GetTargetListItemByIdAsync(Guid itemId);
    Task<TargetListItemDto> CreateTargetListItemAsync(TargetListItemDto targetListItemDto);

    /// <summary>
    /// Create target list item from a Deep Sky Object
    /// </summary>
    Task<IEnumerable<TargetListItemDto>> CreateTargetListItemFromDsoAsync(Guid dsoId, List<Guid> targetListIds, int priority = 50, string? notes = null);

    /// <summary>
    /// Create a target from arbitrary coordinates (RA/Dec in degrees)
    /// </summary>
    Task<IEnumerable<TargetListItemDto>> CreateTargetListItemFromCoordinatesAsync(
        string name,
        double rightAscension,
        double declination,
        List<Guid> targetListIds,
        int priority = 50,
        string? notes = null,
        string? description = null);

    Task<TargetListItemDto> UpdateTargetListItemAsync(TargetListItemDto targetListItemDto);
    Task<bool> DeleteTargetListItemAsync(Guid itemId);
    /// <summary>
    /// Returns the moved item so its new list id can be taken from the result.
    /// </summary>
    Task<TargetListItemDto> MoveTargetListItemAsync(Guid itemId, Guid newTargetListId);
    /// <summary>
    /// Copies into every list given, returning one new item per list.
    /// </summary>
    Task<IEnumerable<TargetListItemDto>> CopyTargetListItemAsync(Guid itemId, List<Guid> targetListIds);

    // AstroBin integration methods
    Task<(bool Success, string? AstroBinImageId, string? AstroBinImageUrl)> AssignAstroBinImageAsync(Guid itemId, string astroBinImageId);
    Task<bool> RemoveAstroBinImageAsync(Guid itemId);
    /// <summary>
    /// Triggers a fresh render of the HiPS image for the item.
    /// </summary>
    Task<TargetListItemImageDto> RegenerateHipsImageAsync(Guid itemId);
}
