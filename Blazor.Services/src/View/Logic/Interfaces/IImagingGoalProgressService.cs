using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.View.Logic.Interfaces
{
    /// <summary>
    /// Service for calculating imaging goal progress for sessions and images
    /// </summary>
    public interface IImagingGoalProgressService
    {
        /// <summary>
        /// Gets the planned image count for a session from the target's imaging goal
        /// </summary>
        /// <param name="session">Session to get planned count for</param>
        /// <param name="scheduledTarget">Scheduled target containing the imaging goal</param>
        /// <returns>Number of planned images: -1 if session not associated with goal or not found, 0 if no imaging goal, or count of matching images in goal (matched by type and filter)</returns>
        int GetPlannedImageCount(ScheduledSessionDto? session, ScheduledTargetDto scheduledTarget);

        /// <summary>
        /// Calculates progress percentage for a session
        /// </summary>
        /// <param name="session">Session to calculate progress for</param>
        /// <param name="scheduledTarget">Scheduled target containing the imaging goal</param>
        /// <param name="capturedCount">Number of captured images for the session</param>
        /// <returns>Progress percentage (0-100)</returns>
        double CalculateSessionProgress(ScheduledSessionDto session, ScheduledTargetDto scheduledTarget, int capturedCount);

        /// <summary>
        /// Checks if a session has met its planned image goal
        /// </summary>
        /// <param name="session">Session to check</param>
        /// <param name="scheduledTarget">Scheduled target containing the imaging goal</param>
        /// <param name="capturedCount">Number of captured images for the session</param>
        /// <returns>True if session has met or exceeded its planned goal</returns>
        bool IsSessionGoalMet(ScheduledSessionDto session, ScheduledTargetDto scheduledTarget, int capturedCount);

        /// <summary>
        /// Updates session progress and imaging goal progress when an image is imported or deleted.
        /// Recalculates all progress metrics for the session and updates capture count for matching imaging goals.
        /// </summary>
        /// <param name="targetId">Target ID the image belongs to</param>
        /// <param name="filter">Filter used for the image</param>
        /// <param name="scheduledTarget">Scheduled target for progress calculation</param>
        /// <param name="allImages">All images in the repository</param>
        Task UpdateImagingGoalProgressAsync(Guid targetId, ECameraFilter filter, ScheduledTargetDto scheduledTarget, IEnumerable<AstroImageDto> allImages);
    }
}
