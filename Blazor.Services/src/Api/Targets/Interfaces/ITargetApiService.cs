/*
 * Declares asynchronous create, read, update, delete and filter operations for targets. It also
 * covers target type lookup and two quick-creation paths, one from a deep sky object and one from
 * raw coordinates.
 */
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets.Interfaces;

/// <summary>
/// Interface for target API service operations.
/// </summary>
public interface ITargetApiService
{
    Task<IEnumerable<TargetDto>> GetAllTargetsAsync();
    /// <summary>
    /// A lookup by id may return null, while create and update are declared to return a non-null
    /// TargetDto.
    /// </summary>
    Task<TargetDto?> GetTargetByIdAsync(Guid id);
    Task<TargetDto> CreateTargetAsync(TargetDto targetDto);
    Task<TargetDto> UpdateTargetAsync(TargetDto targetDto);
    Task<bool> DeleteTargetAsync(Guid id);
    Task<IEnumerable<TargetDto>> SearchTargetsByNameAsync(string searchTerm);
    Task<IEnumerable<TargetDto>> GetTargetsByObservatoryAsync(Guid observatoryId);
    Task<IEnumerable<TargetDto>> GetTargetsByEquipmentAsync(Guid equipmentId);
    Task<IEnumerable<TargetDto>> GetTargetsByTypeAsync(string type);

    // Target type methods
    Task<IEnumerable<TargetTypeDto>> GetAllTargetTypesAsync();

    // Quick target creation methods
    Task<TargetDto> CreateTargetFromDsoAsync(Guid dsoId, Guid observatoryId, Guid equipmentId, Guid? workingDirectoryId = null, string? customName = null);
    /// <summary>
    /// Coordinates are passed as decimal here, whereas the list item coordinate method takes
    /// double. The target type, working directory and description are optional.
    /// </summary>
    Task<TargetDto> CreateTargetFromCoordinatesAsync(string name, decimal rightAscension, decimal declination, Guid observatoryId, Guid equipmentId, Guid? targetTypeId = null, Guid? workingDirectoryId = null, string? description = null);
}
