/*
 * Supports the integration preview UI: deciding access from the subscription, offering scale
 * percents, picking qualifying frames, and estimating the run time, which FormatEstimate turns
 * into display text.
 */
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Users;

namespace Blazor.UI.RCL.Helpers;

public static class IntegrationPreviewUiHelper
{
    public static bool HasPaidCloudPreviewAccess(UserSubscriptionDto? subscription)
    {
        return subscription?.HasCloudStorageSubscription == true;
    }

    public static IReadOnlyList<int> GetAllowedScalePercents(bool hasPaidCloudPreviewAccess)
    {
        return hasPaidCloudPreviewAccess
            ? new[] { 25, 50, 100 }
            : new[] { 25 };
    }

    public static IReadOnlyList<CapturedImageDto> GetEligibleFrames(
        IEnumerable<CapturedImageDto> frames,
        Guid imagingGoalId,
        int? minimumGradeScore,
        bool acceptedOnly = true)
    {
        // Frames need an AstroImageId and cloud availability, and must belong to the goal directly
        // or through PanelImagingGoalId; a missing GradeScore counts as 0, so a minimum of 1
        // excludes ungraded frames.
        return frames
            .Where(frame => frame.AstroImageId.HasValue && frame.IsCloudAvailable)
            .Where(frame => frame.ImagingGoalId == imagingGoalId
                || (frame.PanelImagingGoalId.HasValue && frame.PanelImagingGoalId.Value == imagingGoalId))
            .Where(frame => !acceptedOnly || frame.IsAccepted)
            .Where(frame => !minimumGradeScore.HasValue || (frame.GradeScore ?? 0) >= minimumGradeScore.Value)
            .OrderByDescending(frame => frame.GradeScore ?? 0)
            .ThenByDescending(frame => frame.StarCount ?? 0)
            .ThenByDescending(frame => frame.CapturedAt)
            .ToList();
    }

    public static TimeSpan EstimateDuration(int frameCount, int previewScalePercent, string? rejectionMethod)
    {
        if (frameCount <= 0)
            return TimeSpan.Zero;

        var perFrameSeconds = previewScalePercent switch
        {
            >= 100 => 18.0,
            >= 50 => 7.8,
            _ => 3.4
        };

        var rejectionFactor = string.Equals(rejectionMethod, "sigmaClip", StringComparison.OrdinalIgnoreCase)
            ? 1.28
            : 1.0;

        // 10 frames at 50% with sigmaClip: 20 + 10 × 7.8 × 1.28 = 119.84, which rounds up to 120
        // s.
        return TimeSpan.FromSeconds(Math.Ceiling(20 + (frameCount * perFrameSeconds * rejectionFactor)));
    }

    public static string FormatEstimate(TimeSpan duration)
    {
        if (duration <= TimeSpan.Zero)
            return "n/a";

        if (duration.TotalMinutes >= 1)
        {
            var minutes = Math.Floor(duration.TotalMinutes);
            var seconds = duration.Seconds;
            // Examples: 120 s gives "~2m" and 125 s gives "~2m 05s".
            return seconds > 0 ? $"~{minutes:0}m {seconds:00}s" : $"~{minutes:0}m";
        }

        // Under a minute the value is rounded up with a floor of 1, so 0.2 s gives "~1s".
        return $"~{Math.Max(1, (int)Math.Ceiling(duration.TotalSeconds))}s";
    }
}
