/*
 * Carries what the offline stacking preview needs: which target and optional imaging goal, frame
 * filters, and a frame cap, plus the outcome with counts, used frame IDs and an image data URL.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Core.AImage.Interfaces;

public sealed class LocalIntegrationPreviewRequest
{
    public Guid ScheduledTargetId { get; set; }
    public Guid? ImagingGoalId { get; set; }
    public bool AcceptedOnly { get; set; } = true;
    public int? MinimumGradeScore { get; set; }
    /// <summary>
    /// The preview service in this document clamps this to the range 1 to 128.
    /// </summary>
    public int MaxFrameCount { get; set; } = 32;
}

public sealed class LocalIntegrationPreviewResult
{
    public bool Success { get; set; }
    public string? PreviewDataUrl { get; set; }
    public int UsedFrameCount { get; set; }
    public int SkippedFrameCount { get; set; }
    public Guid ScheduledTargetId { get; set; }
    public Guid? ImagingGoalId { get; set; }
    public string Message { get; set; } = string.Empty;
    public IReadOnlyList<Guid> UsedCapturedImageIds { get; set; } = [];
}
