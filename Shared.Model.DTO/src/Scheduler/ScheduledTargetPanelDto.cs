/*
 * One mosaic panel: its centre in RA hours and Dec degrees, an enable flag, an optional shooting
 * order, an image count and two lists of goals.
 */
namespace Shared.Model.DTO.Scheduler;

public class ScheduledTargetPanelDto
{
    public int CapturedImageCount { get; set; }
    public double DecDegrees { get; set; }
    public Guid Id { get; set; }
    public List<PanelImagingGoalDto> ImagingGoals { get; set; } = new();
    public bool IsEnabled { get; set; }
    public List<PanelImagingGoalDto> PanelGoals { get; set; } = new();
    public string PanelName { get; set; } = string.Empty;
    public int PanelNumber { get; set; }
    public double RaHours { get; set; }
    /// <summary>
    /// Null means no order is set; UpdatePanelPropertiesDto carries the same value.
    /// </summary>
    public int? ShootingOrder { get; set; }
}
