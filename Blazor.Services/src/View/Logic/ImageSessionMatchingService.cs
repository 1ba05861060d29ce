/*
 * Links astro images to scheduled sessions. A match needs the same target, the same panel when one
 * is given, the same filter name ignoring case, and a capture time inside the inclusive start to
 * end window. FindOrCreateSessionAsync reuses such a match or builds a completed session starting
 * at the capture time and saves it through the scheduled-session API. GetSessionForImage prefers
 * the image's own session id and otherwise falls back to target and time alone. When several
 * sessions fit, the first in the given order wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.View.Logic;

/// <summary>
/// Service for matching images to scheduled sessions based on targets, filters, and time windows
/// </summary>
public class ImageSessionMatchingService(
    ILogger<ImageSessionMatchingService> logger, IScheduledSessionApiService scheduledSessionApiService) : IImageSessionMatchingService
{
    /// <summary>
    /// Finds a matching session for an image based on target, filter, and time window
    /// </summary>
    public ScheduledSessionDto? FindMatchingSession(
        AstroImageDto image, 
        IEnumerable<ScheduledSessionDto> availableSessions,
        ScheduledTargetPanelDto? panel = null)
    {
        // An image with no target or filter cannot match anything, so the search is skipped.
        if (image.ScheduledTargetId == null || image.ScheduledTargetId == Guid.Empty || string.IsNullOrEmpty(image.Filter))
        {
            return null;
        }

        // A panel matches by id or by panel number, so a session with the right number but a
        // different id still counts.
        var matchingSession = availableSessions.FirstOrDefault(s =>
            s.ScheduledTargetId == image.ScheduledTargetId &&
            (panel == null || s.PanelId == panel.Id || s.PanelNumber == panel.PanelNumber) &&
            s.Filter.ToString().Equals(image.Filter, StringComparison.OrdinalIgnoreCase) &&
            image.CaptureDate >= s.StartTimeUtc &&
            image.CaptureDate <= s.EndTimeUtc
        );

        if (matchingSession != null)
        {
            logger.LogDebug("Found matching session {SessionId} for image {FileName}", 
                matchingSession.Id, image.FileName);
        }

        return matchingSession;
    }

    /// <summary>
    /// Finds an existing session or creates a new one for the image's target/filter
    /// </summary>
    public async Task<ScheduledSessionDto?> FindOrCreateSessionAsync(
        AstroImageDto image,
        ScheduledTargetDto scheduledTarget,
        IEnumerable<ScheduledSessionDto> availableSessions,
        ScheduledTargetPanelDto? panel = null)
    {
        // The default Enum.TryParse is case-sensitive, so the filter text must match the member
        // name's casing or be a numeric value; anything else returns null before any lookup.
        if (
            image.ScheduledTargetId == null || image.ScheduledTargetId == Guid.Empty ||
            string.IsNullOrEmpty(image.Filter) ||
            !Enum.TryParse<ECameraFilter>(image.Filter, out var filter))
        {
            return null;
        }

        var existingSession = FindMatchingSession(image, availableSessions, panel);
        if (existingSession != null)
        {
            logger.LogInformation("Found existing session {SessionId} for image {FileName}", 
                existingSession.Id, image.FileName);
            return existingSession;
        }

        logger.LogInformation("No matching session found for image {FileName}. Session creation would be needed.", 
            image.FileName);
        
        // The panel goal must be enabled and have the same filter; its remaining minutes win over
        // the target's goal for that filter, which has no enabled check, and 0 is used when
        // neither exists.
        var panelGoal = panel?.ImagingGoals?.FirstOrDefault(g => g.IsEnabled && g.Filter == filter);
        var plannedDurationMinutes = panelGoal?.RemainingTimeMinutes
            ?? scheduledTarget.ImagingGoals?.FirstOrDefault(g => g.Filter == filter)?.RemainingTimeMinutes
            ?? 0;

        // Find the goal for this filter to get planned time
        var goal = scheduledTarget.ImagingGoals?
            .FirstOrDefault(g => g.Filter == filter);

        // The target must have a goal for the filter even when a panel goal already gave the
        // duration; otherwise nothing is created.
        if (goal == null)
        {
            logger.LogWarning("No imaging goal found for filter {Filter} on target {TargetId}", 
                filter, scheduledTarget.Id);
            return null;
        }

        // Create a new session with planned time from the goal
        var sessionStart = image.CaptureDate;
        // The duration is at least 120 minutes: 90 remaining gives 120, 200 gives 200, and 0 gives
        // 120.
        var sessionDuration = Math.Max(120, plannedDurationMinutes > 0 ? plannedDurationMinutes : 120); // Default 2 hours
        
        // The session starts at the capture time, so the image falls inside its window;
        // PlannedDurationMinutes rounds up, e.g. 150.5 becomes 151.
        var newSession = new ScheduledSessionDto
        {
            ScheduledTargetId = scheduledTarget.Id,
            Filter = filter,
            PanelId = panel?.Id,
            PanelNumber = panel?.PanelNumber,
            PanelCenterRA = panel?.RaHours,
            PanelCenterDec = panel?.DecDegrees,
            StartTimeUtc = sessionStart,
            EndTimeUtc = sessionStart.AddMinutes(sessionDuration),
            PlannedDurationMinutes = (int)Math.Ceiling(sessionDuration),
            SessionDate = sessionStart.Date,
            Status = "Completed",
            CreatedAt = DateTime.UtcNow
        };
        
        logger.LogInformation("Creating new session for target {TargetId}, filter {Filter}, starting at {StartTime}",
            scheduledTarget.Id, filter, sessionStart);
        
        // The created session comes back from the API, and the nullable return type allows null.
        return await scheduledSessionApiService.CreateSessionAsync(newSession);
    }


    /// <summary>
    /// Gets session info for linking images to sessions during scan
    /// </summary>
    public ScheduledSessionDto? GetSessionForImage(
        AstroImageDto image,
        IEnumerable<ScheduledSessionDto> availableSessions)
    {
        // Direct match by ScheduledSessionId if available
        if (image.ScheduledSessionId != null && image.ScheduledSessionId != Guid.Empty)
        {
            // With an id set there is no fallback: if no session in the list has that id, the
            // result is null.
            return availableSessions.FirstOrDefault(s => s.Id == image.ScheduledSessionId);
        }

        // Fallback: match by target and time
        return availableSessions.FirstOrDefault(s =>
            s.ScheduledTargetId == image.ScheduledTargetId &&
            image.CaptureDate >= s.StartTimeUtc &&
            image.CaptureDate <= s.EndTimeUtc
        );
    }

    /// <summary>
    /// Counts captured images for a session
    /// </summary>
    public int GetCapturedImageCount(
        ScheduledSessionDto session,
        IEnumerable<AstroImageDto> allImages)
    {
        // Counting uses only the stored session id; images linked by time alone in
        // GetSessionForImage are not counted.
        return allImages.Count(img => img.ScheduledSessionId == session.Id);
    }
}
