/*
 * Live status of an imaging session: observatory and equipment names, the current target, panel,
 * filter, exposure and goal progress, total exposures and imaging time, last activity, last error
 * and recent images.
 */
namespace Shared.Model.DTO.Client;

public class SessionStatusDto
{
    public double CurrentExposureTimeSeconds { get; set; }
    public string? CurrentFilter { get; set; }
    public string? CurrentGoalCompleted { get; set; }
    public double CurrentGoalProgressPercent { get; set; }
    public int CurrentGoalTotal { get; set; }
    public string? CurrentOperation { get; set; }
    public string? CurrentPanelName { get; set; }
    public string? CurrentTargetName { get; set; }
    public string? EquipmentName { get; set; }
    public bool IsActive { get; set; }
    public DateTime LastActivityUtc { get; set; }
    public DateTime? LastErrorAtUtc { get; set; }
    public string? LastErrorMessage { get; set; }
    public string? ObservatoryName { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so items can be added without a null check.
    /// </summary>
    public List<RecentCapturedImageDto> RecentImages { get; set; } = new();
    public string? Status { get; set; }
    public int TotalExposuresTaken { get; set; }
    public string? TotalImagingTimeFormatted { get; set; }
}
