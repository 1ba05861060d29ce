using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.View.Logic.Interfaces
{
    /// <summary>
    /// Service for validating images against target, session, and equipment settings
    /// </summary>
    public interface IImageValidationService
    {
        /// <summary>
        /// Validates an image against scheduled target settings
        /// </summary>
        /// <param name="image">Image to validate</param>
        /// <param name="scheduledTarget">Scheduled target settings (optional)</param>
        /// <param name="observatory">Observatory settings (optional)</param>
        /// <param name="equipment">Equipment settings (optional)</param>
        /// <param name="session">Session settings (optional)</param>
        /// <returns>Validation result</returns>
        ImageValidationResult ValidateImage(AstroImageDto image, ScheduledTargetDto? scheduledTarget = null, ObservatoryDto? observatory = null, EquipmentDto? equipment = null, ScheduledSessionDto? session = null);

        /// <summary>
        /// Validates an image against target settings
        /// </summary>
        /// <param name="image">Image to validate</param>
        /// <param name="target">Target settings</param>
        /// <returns>List of issues found</returns>
        List<string> ValidateAgainstTarget(AstroImageDto image, ScheduledTargetDto target);

        /// <summary>
        /// Validates an image against observatory settings
        /// </summary>
        /// <param name="image">Image to validate</param>
        /// <param name="observatory">Observatory settings</param>
        /// <returns>List of issues found</returns>
        List<string> ValidateAgainstObservatory(AstroImageDto image, ObservatoryDto observatory);

        /// <summary>
        /// Validates an image against equipment settings
        /// </summary>
        /// <param name="image">Image to validate</param>
        /// <param name="equipment">Equipment settings</param>
        /// <returns>List of issues found</returns>
        List<string> ValidateAgainstEquipment(AstroImageDto image, EquipmentDto equipment);

        /// <summary>
        /// Checks if an image is a duplicate based on checksum and metadata
        /// </summary>
        /// <param name="image">Image to check</param>
        /// <param name="existingImages">Existing images to check against</param>
        /// <returns>True if image appears to be a duplicate</returns>
        bool IsDuplicate(AstroImageDto image, IEnumerable<AstroImageDto> existingImages);
    }
}
