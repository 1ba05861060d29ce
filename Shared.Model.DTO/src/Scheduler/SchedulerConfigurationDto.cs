/*
 * A user's scheduler settings: the date range, target selection strategies and weighted criteria,
 * filter order and batching, per-target time limits, safety checks with their limits, and
 * reactions to errors, finished goals and nights without targets.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.Scheduler;

public class SchedulerConfigurationDto
{
    /// <summary>
    /// Several switches and limits in this class, including this one, MaxGuidingRmsArcSec,
    /// MaxRainRate, ReduceCoolingOnHighCoolerPower and ViolationAction, are held as strings rather
    /// than as numbers, booleans or enums.
    /// </summary>
    public string? AlwaysStopWhenNoTargetsForNight { get; set; }
    public double CoolerWarmupDeltaDegrees { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string? Description { get; set; }
    public bool EnableCloudCoverCheck { get; set; }
    public bool EnableCoolerPowerCheck { get; set; }
    public bool EnableGuidingRmsCheck { get; set; }
    public bool EnableMountAltitudeCheck { get; set; }
    public bool EnableRainRateCheck { get; set; }
    public bool EnableSafetyMonitorCheck { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// An unset value is MarkInactive, the first member of the enum.
    /// </summary>
    public ErrorBehavior ErrorBehavior { get; set; }
    public int ErrorSkipDurationMinutes { get; set; }
    public int ErrorWaitMinutes { get; set; }
    public int FilterBatchSize { get; set; }
    /// <summary>
    /// Filters are named here as strings, not as ECameraFilter values.
    /// </summary>
    public List<string> FilterPriority { get; set; } = new();
    public string? FilterShootingPattern { get; set; }
    /// <summary>
    /// Held as text, not as the GoalCompletionBehavior enum.
    /// </summary>
    public string? GoalCompletionBehavior { get; set; }
    public Guid Id { get; set; }
    public double ImagingEfficiencyPercent { get; set; }
    public bool IsDefault { get; set; }
    public int LowerPriorityTo { get; set; }
    public double MaxCloudCoverPercent { get; set; }
    public double MaxCoolerPowerPercent { get; set; }
    public int MaxErrorRetries { get; set; }
    public string? MaxGuidingRmsArcSec { get; set; }
    public double MaxHoursPerTargetPerNight { get; set; }
    public string? MaxRainRate { get; set; }
    public double MaxSequenceTimeMinutes { get; set; }
    public double MaxTotalHoursPerTarget { get; set; }
    public double? MinAltitudeDegrees { get; set; }
    public double MinMountAltitudeDegrees { get; set; }
    public double MinSessionDurationMinutes { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// An unset value is ContinueCompletedTargets.
    /// </summary>
    public NoTargetBehavior NoTargetBehavior { get; set; }
    public double NoTargetWaitMinutes { get; set; }
    public List<string> ObjectTypeFilter { get; set; } = new();
    /// <summary>
    /// The primary strategy always holds a value, while the secondary and tertiary strategies may
    /// be null.
    /// </summary>
    public TargetSelectionStrategy PrimaryStrategy { get; set; }
    public PrioritizationMode? PrioritizationMode { get; set; }
    public string? ReduceCoolingOnHighCoolerPower { get; set; }
    public TargetSelectionStrategy? SecondaryStrategy { get; set; }
    public DateTime StartDate { get; set; }
    public TargetSelectionStrategy? TertiaryStrategy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public bool UseMoonAvoidance { get; set; }
    public Guid UserId { get; set; }
    public string? ViolationAction { get; set; }
    public double ViolationRetryMinutes { get; set; }
    /// <summary>
    /// Null until set, unlike the other lists here, which start empty.
    /// </summary>
    public List<SchedulerWeightedCriterionDto>? WeightedCriteria { get; set; }
}
