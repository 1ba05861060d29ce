using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

/// <summary>
/// API service for managing imaging goal templates.
/// </summary>
public interface IImagingGoalTemplateApiService
{
    /// <summary>
    /// Gets all imaging goal templates for the current user.
    /// </summary>
    Task<IEnumerable<ImagingGoalTemplateDto>> GetUserTemplatesAsync();

    /// <summary>
    /// Gets all imaging goal templates for a specific equipment.
    /// </summary>
    Task<IEnumerable<ImagingGoalTemplateDto>> GetTemplatesByEquipmentAsync(Guid equipmentId);

    /// <summary>
    /// Gets a specific imaging goal template by ID.
    /// </summary>
    Task<ImagingGoalTemplateDto?> GetTemplateByIdAsync(Guid id);

    /// <summary>
    /// Creates a new imaging goal template.
    /// </summary>
    Task<ImagingGoalTemplateDto> CreateTemplateAsync(CreateImagingGoalTemplateDto createDto);

    /// <summary>
    /// Updates an existing imaging goal template.
    /// </summary>
    Task<ImagingGoalTemplateDto> UpdateTemplateAsync(Guid id, UpdateImagingGoalTemplateDto updateDto);

    /// <summary>
    /// Deletes an imaging goal template.
    /// </summary>
    Task<bool> DeleteTemplateAsync(Guid id);

    /// <summary>
    /// Seeds default templates for new users.
    /// </summary>
    Task SeedDefaultTemplatesAsync();
}
