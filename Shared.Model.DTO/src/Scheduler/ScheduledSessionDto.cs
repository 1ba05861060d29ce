/*
 * One planned or run imaging session for a target: UTC start and end times, planned and actual
 * durations, filter, panel position and status text.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class ScheduledSessionDto
{
    /// <summary>
    /// Stored as an int, while the minute fields are doubles, so it holds whole hours only.
    /// </summary>
    public int ActualDurationHours { get; set; }
    public double ActualDurationMinutes { get; set; }
    public double? AverageAltitude { get; set; }
    public DateTime CreatedAt { get; set; }
    public double DurationMinutes { get; set; }
    public string? EffectiveFilterName { get; set; }
    public DateTime EndTimeUtc { get; set; }
    /// <summary>
    /// Filter is the enum value; EffectiveFilterName is separate free text.
    /// </summary>
    public ECameraFilter Filter { get; set; }
    public Guid Id { get; set; }
    public string? Notes { get; set; }
    public double? PanelCenterDec { get; set; }
    public double? PanelCenterRA { get; set; }
    public Guid? PanelId { get; set; }
    public int? PanelNumber { get; set; }
    public double PlannedDurationHours { get; set; }
    public double PlannedDurationMinutes { get; set; }
    public Guid ScheduledTargetId { get; set; }
    public DateTime SessionDate { get; set; }
    public DateTime StartTimeUtc { get; set; }
    public string? Status { get; set; }
    public string? TargetName { get; set; }
}
