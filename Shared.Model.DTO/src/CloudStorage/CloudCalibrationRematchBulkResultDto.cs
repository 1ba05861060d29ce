/*
 * Tallies for one bulk rematch request; the class sets no relation between its six counters, and
 * each starts at zero.
 */
namespace Shared.Model.DTO.CloudStorage;

public class CloudCalibrationRematchBulkResultDto
{
    public int RequestedCount { get; set; }
    public int QueuedCount { get; set; }
    public int AlreadyPendingCount { get; set; }
    public int EvaluatedCount { get; set; }
    public int MatchedCount { get; set; }
    public int SkippedCount { get; set; }
}
