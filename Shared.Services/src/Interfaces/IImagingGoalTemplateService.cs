/*
 * Declares async operations to list, fetch, create, update, delete and seed imaging goal
 * templates; every operation takes a userId, and listing can be narrowed to one equipment Guid.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Services.Interfaces;

/// <summary>
/// Interface for managing imaging goal templates
/// </summary>
public interface IImagingGoalTemplateService
{
    Task<IEnumerable<ImagingGoalTemplateDto>> GetUserTemplatesAsync(string userId);
    Task<IEnumerable<ImagingGoalTemplateDto>> GetTemplatesByEquipmentAsync(string userId, Guid equipmentId);
    Task<ImagingGoalTemplateDto> GetTemplateByIdAsync(Guid id, string userId);
    Task<ImagingGoalTemplateDto> CreateTemplateAsync(CreateImagingGoalTemplateDto createDto, string userId);
    Task<ImagingGoalTemplateDto> UpdateTemplateAsync(UpdateImagingGoalTemplateDto updateDto, string userId);
    Task<bool> DeleteTemplateAsync(Guid id, string userId);
    /// <summary>
    /// Seeding returns no templates, so a caller must list them afterwards to see the seeded set.
    /// </summary>
    Task SeedDefaultTemplatesAsync(string userId);
}
