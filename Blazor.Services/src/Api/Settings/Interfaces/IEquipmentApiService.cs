/*
 * Declares equipment create, read, update and delete calls plus three optics calculations, all
 * asynchronous like the rest of the contract.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IEquipmentApiService
{
    Task<IEnumerable<EquipmentDto>> GetAllEquipmentAsync();
    Task<EquipmentDto> GetEquipmentByIdAsync(Guid id);
    Task<EquipmentDto> CreateEquipmentAsync(EquipmentDto equipmentDto);
    Task<EquipmentDto> UpdateEquipmentAsync(EquipmentDto equipmentDto);
    Task<bool> DeleteEquipmentAsync(Guid id);
    Task<double> CalculateFocalRatioAsync(double aperture, double focalLength);
    Task<double> CalculatePixelScaleAsync(double pixelSize, double focalLength);
    /// <summary>
    /// Unlike the other two calculations this yields a string, so the field of view comes back
    /// already formatted rather than as a number.
    /// </summary>
    Task<string> CalculateFOVAsync(int pixelX, int pixelY, double pixelSize, double focalLength);
}
