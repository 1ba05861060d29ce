/*
 * Options for regrading a target's captured images: a cap on the image count, target and override
 * filters, an optional criteria set and licence, and whether goal progress is recalculated.
 */
namespace Shared.Model.DTO.Scheduler;

public class RegradeCapturedImagesRequestDto
{
    public Guid? ClientLicenseId { get; set; }
    public Guid? GradingCriteriaSetId { get; set; }
    public bool IncludeManualOverrides { get; set; }
    public int MaxImages { get; set; }
    public bool OnlyActiveTargets { get; set; }
    public bool RecalculateGoalProgress { get; set; }
    public Guid TargetId { get; set; }
}
