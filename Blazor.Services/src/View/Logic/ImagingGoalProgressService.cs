/*
 * Measures and records progress toward a scheduled target's per-filter imaging goals. A session's
 * goal is the target's first imaging goal whose filter equals the session's filter. The count,
 * percentage and goal-met checks all derive from that goal and treat a missing goal as zero
 * planned images. UpdateImagingGoalProgressAsync recounts captured images through the image API
 * and sends the completed imaging time to the scheduler API when the count differs from the stored
 * one.
 */
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.View.Logic;

public class ImagingGoalProgressService : IImagingGoalProgressService
{
    private readonly IScheduledTargetApiService _scheduledTargetApiService;
    private readonly IAstroImageApiService _astroImageApiService;
    private readonly ILogger<ImagingGoalProgressService> _logger;

    public ImagingGoalProgressService(
        IScheduledTargetApiService scheduledTargetApiService,
        IAstroImageApiService astroImageApiService,
        ILogger<ImagingGoalProgressService> logger)
    {
        _scheduledTargetApiService = scheduledTargetApiService;
        _astroImageApiService = astroImageApiService;
        _logger = logger;
    }

    public int GetPlannedImageCount(ScheduledSessionDto session, ScheduledTargetDto scheduledTarget)
    {
        var imagingGoal = scheduledTarget.ImagingGoals?.FirstOrDefault(g => g.Filter == session.Filter);
        if (imagingGoal == null)
        {
            _logger.LogDebug("No imaging goal found for session {SessionId} with filter {Filter}", 
                session.Id, session.Filter);
            return 0;
        }

        return imagingGoal.GoalExposureCount;
    }

    /// <summary>
    /// Returns a percentage rounded to one decimal: 7 of 20 gives 35.0 and 1 of 3 gives 33.3. It is
    /// not capped, so 25 of 20 gives 125.0, and it is 0 when no goal exists.
    /// </summary>
    public double CalculateSessionProgress(ScheduledSessionDto session, ScheduledTargetDto scheduledTarget, int capturedCount)
    {
        var plannedCount = GetPlannedImageCount(session, scheduledTarget);
        if (plannedCount == 0)
        {
            return 0;
        }

        return Math.Round((double)capturedCount / plannedCount * 100, 1);
    }

    /// <summary>
    /// A missing goal, or a goal count of zero, never counts as met, even when images were
    /// captured.
    /// </summary>
    public bool IsSessionGoalMet(ScheduledSessionDto session, ScheduledTargetDto scheduledTarget, int capturedCount)
    {
        var plannedCount = GetPlannedImageCount(session, scheduledTarget);
        return plannedCount > 0 && capturedCount >= plannedCount;
    }

    /// <summary>
    /// The scheduler receives completed time, not a count: 30 captures of 300-second exposures send
    /// 150 minutes. Failures are logged and then rethrown, so callers still see them.
    /// </summary>
    public async Task UpdateImagingGoalProgressAsync(Guid targetId, ECameraFilter filter, ScheduledTargetDto scheduledTarget, IEnumerable<AstroImageDto> allImages)
    {
        try
        {
            // Find the imaging goal for this filter
            var imagingGoal = scheduledTarget.ImagingGoals?.FirstOrDefault(g => g.Filter == filter);
            if (imagingGoal == null)
            {
                _logger.LogWarning("No imaging goal found for filter {Filter} on target {TargetId}", filter, targetId);
                return;
            }

            // Count all images with this filter for this target
            var allImagesForTarget = await _astroImageApiService.GetImagesByTargetAsync(targetId);
            // Images hold their filter as text, so it is compared with the enum's name. Images are
            // also checked again for a matching ScheduledTargetId.
            var capturedCount = allImagesForTarget.Count(img => 
                img.ScheduledTargetId == targetId && img.Filter == filter.ToString());

            // Only update if the count has changed
            if (imagingGoal.CompletedExposures != capturedCount)
            {
                // Calculate completed time in minutes
                var completedTimeMinutes = (capturedCount * imagingGoal.ExposureTimeSeconds) / 60.0;
                
                // Update the imaging goal progress
                await _scheduledTargetApiService.UpdateImagingGoalProgressAsync(imagingGoal.Id, completedTimeMinutes);
                
                _logger.LogInformation("Updated imaging goal {GoalId}: {Count} exposures completed", 
                    imagingGoal.Id, capturedCount);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating imaging goal progress for target {TargetId}, filter {Filter}", 
                targetId, filter);
            throw;
        }
    }
}
