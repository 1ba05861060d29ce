using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.View.Logic.Interfaces
{
    /// <summary>
    /// Service for matching images to scheduled sessions based on type, filter, and exposure
    /// </summary>
    public interface IImageSessionMatchingService
    {
        /// <summary>
        /// Finds the scheduled session that matches an image based on type, filter, and exposure
        /// </summary>
        /// <param name="image">Image to match</param>
        /// <param name="availableSessions">Available sessions to search</param>
        /// <param name="panel">Optional panel for mosaic matching</param>
        /// <returns>Matching session or null if no match found</returns>
        ScheduledSessionDto? FindMatchingSession(AstroImageDto image, IEnumerable<ScheduledSessionDto> availableSessions, ScheduledTargetPanelDto? panel = null);

        /// <summary>
        /// Finds or creates a session for an image based on type, filter, and exposure from the target's imaging goal.
        /// Creates a new session if no matching session is found.
        /// </summary>
        /// <param name="image">Image to match</param>
        /// <param name="scheduledTarget">Scheduled target to search within</param>
        /// <param name="availableSessions">Available sessions to search</param>
        /// <param name="panel">Optional panel for mosaic matching</param>
        /// <returns>Existing session or newly created session</returns>
        Task<ScheduledSessionDto> FindOrCreateSessionAsync(AstroImageDto image, ScheduledTargetDto scheduledTarget, IEnumerable<ScheduledSessionDto> availableSessions, ScheduledTargetPanelDto? panel = null);
        
        /// <summary>
        /// Gets the session that an image belongs to based on its ScheduledSessionId
        /// </summary>
        /// <param name="image">Image to lookup</param>
        /// <param name="availableSessions">Available sessions to search</param>
        /// <returns>Session or null if not found</returns>
        ScheduledSessionDto? GetSessionForImage(AstroImageDto image, IEnumerable<ScheduledSessionDto> availableSessions);
        
        /// <summary>
        /// Gets the count of captured images for a session
        /// </summary>
        /// <param name="session">Session to count images for</param>
        /// <param name="allImages">All available images</param>
        /// <returns>Number of captured images</returns>
        int GetCapturedImageCount(ScheduledSessionDto session, IEnumerable<AstroImageDto> allImages);
    }
}
