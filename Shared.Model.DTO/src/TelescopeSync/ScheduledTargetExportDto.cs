/*
 * Carries a scheduled target for telescope sync export and import, together with its per-filter
 * imaging goals. The target refers to its observatory, equipment and optional moon avoidance
 * profile by id only, rather than nesting those objects. Goals travel inline as a list that starts
 * empty.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// DTO for exporting/importing scheduled targets for telescope synchronization
    /// </summary>
    public class ScheduledTargetExportDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Held as a nullable string here, whereas TargetListItemFormModel keeps this id as a
        /// Guid?, so values must be converted when moving between the two.
        /// </summary>
        public string? DeepSkyObjectId { get; set; }
        public string? ObjectType { get; set; }
        public double RightAscension { get; set; }
        public double Declination { get; set; }
        public double? PositionAngle { get; set; }
        public ScheduledTargetStatus Status { get; set; }
        public int Priority { get; set; }
        public Guid ObservatoryId { get; set; }
        public Guid EquipmentId { get; set; }
        public Guid? MoonAvoidanceProfileId { get; set; }
        public List<ImagingGoalExportDto> ImagingGoals { get; set; } = new();
        public bool IsMosaic { get; set; }
        /// <summary>
        /// The mosaic fields are nullable and not tied to IsMosaic by any check; the form model
        /// instead defaults its grid to 1×1 and its overlap to 10.
        /// </summary>
        public int? MosaicPanelsX { get; set; }
        public int? MosaicPanelsY { get; set; }
        public double? MosaicOverlapPercentage { get; set; }
        public bool? UseRotator { get; set; }
        public string? Notes { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    /// <summary>
    /// DTO for imaging goal information
    /// </summary>
    public class ImagingGoalExportDto
    {
        public Guid Id { get; set; }
        public string Filter { get; set; } = string.Empty;
        public int FilterPriority { get; set; }
        public int ExposureTimeSeconds { get; set; }
        /// <summary>
        /// Both times are doubles in minutes, so fractional minutes are allowed; nothing here caps
        /// completed time at the goal.
        /// </summary>
        public double GoalTimeMinutes { get; set; }
        public double CompletedTimeMinutes { get; set; }
        public bool IsEnabled { get; set; }
    }
}
