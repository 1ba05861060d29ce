/*
 * A user's named set of image grading criteria. It has flags for default, active, use in initial
 * capture grading and exclusion from assessments, and it keeps an optional auto-score profile as a
 * JSON string.
 */
namespace Shared.Model.DTO.Settings;

public class ImageGradingCriteriaSetDto
{
    public string? AutoScoreProfileJson { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public bool IsDefault { get; set; }
    public bool UseForInitialCaptureGrading { get; set; }
    public bool ExcludeFromAssessments { get; set; }
    /// <summary>
    /// Minimum score for each letter grade, A through D.
    /// </summary>
    public int MinScoreForA { get; set; }
    public int MinScoreForB { get; set; }
    public int MinScoreForC { get; set; }
    public int MinScoreForD { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime? UpdatedAt { get; set; }
    public Guid UserId { get; set; }
}
