/*
 * Describes a generated imaging schedule for telescope sync: a session window plus a list of
 * blocks. Each block names a target, a time slot, one filter with its exposure plan, the actions
 * it needs, optional mosaic panel data and computed sky values. Both classes are plain property
 * bags. Nothing checks that blocks fall inside the session or that DurationMinutes matches EndTime
 * minus StartTime.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// DTO for exporting/importing generated schedules for telescope synchronization
    /// </summary>
    public class ScheduleExportDto
    {
        /// <summary>
        /// A new id and the current UTC time are assigned at construction; deserializing input that
        /// contains these fields replaces them through the setters.
        /// </summary>
        public Guid ScheduleId { get; set; } = Guid.NewGuid();
        public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;
        public DateTime SessionStart { get; set; }
        public DateTime SessionEnd { get; set; }
        public List<ScheduledBlockDto> Blocks { get; set; } = new();
    }

    /// <summary>
    /// DTO for a scheduled imaging block
    /// </summary>
    public class ScheduledBlockDto
    {
        /// <summary>
        /// Each block also gets a fresh id at construction unless one is supplied.
        /// </summary>
        public Guid BlockId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Carries the block's order explicitly; nothing here keeps it in step with the block's
        /// index in Blocks.
        /// </summary>
        public int SequenceNumber { get; set; }
        public Guid TargetId { get; set; }
        public string TargetName { get; set; } = string.Empty;
        public double RightAscension { get; set; }
        public double Declination { get; set; }
        public double? PositionAngle { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int DurationMinutes { get; set; }
        public string Filter { get; set; } = string.Empty;
        public int ExposureTimeSeconds { get; set; }
        public int NumberOfExposures { get; set; }
        
        // Actions
        public bool RequiresAutofocus { get; set; }
        public bool RequiresDither { get; set; }
        public bool RequiresMeridianFlip { get; set; }
        
        // Mosaic-specific
        public bool IsMosaicPanel { get; set; }
        /// <summary>
        /// These three stay null unless set, so blocks that are not mosaic panels can leave them
        /// out.
        /// </summary>
        public int? PanelIndex { get; set; }
        public double? PanelCenterRA { get; set; }
        public double? PanelCenterDec { get; set; }
        
        // Calculations
        public double CalculatedAltitude { get; set; }
        public double CalculatedAzimuth { get; set; }
        public double MoonSeparationDegrees { get; set; }
        public double MoonIlluminationPercent { get; set; }
    }
}
