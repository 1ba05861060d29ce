/*
 * Counts of targets auto-completed and reactivated; Processed and Updated are held as text.
 */
namespace Shared.Model.DTO.Scheduler;

public class RegradeCapturedImagesResultDto
{
    public int AutoCompletedTargets { get; set; }
    public string? Processed { get; set; }
    public int ReactivatedTargets { get; set; }
    public string? Updated { get; set; }
}
