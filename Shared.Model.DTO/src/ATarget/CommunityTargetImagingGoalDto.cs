/*
 * One imaging goal of a community target: filter, optional mosaic panel, exposure settings, goal
 * count and progress. MinGradeBand defaults to "E". The seconds totals are stored beside
 * CompletedExposures and GoalExposureCount rather than derived from them here.
 */
namespace Shared.Model.DTO.ATarget;

public class CommunityTargetImagingGoalDto
{
    public Guid Id { get; set; }
    public string FilterName { get; set; } = string.Empty;
    public int? PanelNumber { get; set; }
    public string? PanelLabel { get; set; }
    public int ExposureTimeSeconds { get; set; }
    public int Binning { get; set; }
    public int Gain { get; set; }
    public int Offset { get; set; }
    public int GoalExposureCount { get; set; }
    public string MinGradeBand { get; set; } = "E";
    public int CompletedExposures { get; set; }
    public double PlannedExposureTotalSeconds { get; set; }
    public double CurrentExposureTotalSeconds { get; set; }
    public bool IsEnabled { get; set; }
}
