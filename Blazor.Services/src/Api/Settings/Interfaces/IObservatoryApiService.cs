/*
 * Declares observatory create, read, update and delete calls plus getting and setting a default
 * observatory.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IObservatoryApiService
{
    Task<IEnumerable<ObservatoryDto>> GetUserObservatoriesAsync();
    Task<ObservatoryDto> GetObservatoryByIdAsync(Guid id);
    Task<ObservatoryDto> CreateObservatoryAsync(ObservatoryDto observatoryDto);
    Task<ObservatoryDto> UpdateObservatoryAsync(ObservatoryDto observatoryDto);
    Task<bool> DeleteObservatoryAsync(Guid id);
    /// <summary>
    /// The return type is nullable, so callers must handle the case where there is no default.
    /// </summary>
    Task<ObservatoryDto?> GetDefaultObservatoryAsync();
    Task SetDefaultObservatoryAsync(Guid observatoryId);
}
