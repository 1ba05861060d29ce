/*
 * A UTC span of a preview that was left unfilled, with the reason and the best candidate, if there
 * was one.
 */
namespace Shared.Model.DTO.Scheduler;

public class UnscheduledSlotDto
{
    public double? BestCandidateScore { get; set; }
    public string? BestCandidateTargetName { get; set; }
    public DateTime EndTimeUtc { get; set; }
    public string Reason { get; set; } = string.Empty;
    public DateTime StartTimeUtc { get; set; }
}
