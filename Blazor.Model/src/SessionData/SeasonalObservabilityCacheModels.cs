/*
 * Plain data holders for session state: a progress and coverage snapshot of building the seasonal
 * observability cache for one observatory, and a saved set of Sky Atlas gap-search inputs. Neither
 * type has behaviour, so callers set and read the flags themselves.
 */
namespace Blazor.Model.SessionData;

public class SeasonalObservabilityCacheStatus
{
    public bool IsBuilding { get; set; }
    public bool IsReady { get; set; }
    public bool WasCancelled { get; set; }
    /// <summary>
    /// A plain integer; nothing here keeps it within 0 to 100.
    /// </summary>
    public int ProgressPercent { get; set; }
    public string Message { get; set; } = string.Empty;
    public DateTime? BuildStartedAtUtc { get; set; }
    public DateTime? EstimatedCompletionUtc { get; set; }
    public Guid? ObservatoryId { get; set; }
    public string ObservatorySignature { get; set; } = string.Empty;
    public string ObservatoryName { get; set; } = string.Empty;
    public DateTime? CoverageStartDate { get; set; }
    public DateTime? CoverageEndDate { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
    public string? ErrorMessage { get; set; }
    public bool UsesCustomHorizon { get; set; }
    public bool UsesPreciseSteppedEvaluation { get; set; }
    public bool IncludesMoonPhase { get; set; }
    public bool IncludesMoonDistance { get; set; }
}

public class SkyAtlasGapSearchPreset
{
    public Guid? ClientLicenseId { get; set; }
    public string? ClientName { get; set; }
    public Guid ObservatoryId { get; set; }
    public Guid? EquipmentId { get; set; }
    /// <summary>
    /// Local times, unlike the Utc-suffixed fields above; no offset or time zone is stored with
    /// them.
    /// </summary>
    public DateTime FocusDateTimeLocal { get; set; }
    public DateTime ObservationStartLocal { get; set; }
    public DateTime ObservationEndLocal { get; set; }
    /// <summary>
    /// Whole minutes; no range is enforced here.
    /// </summary>
    public int MinObservabilityMinutes { get; set; }
    public string? ObservabilityFilter { get; set; }
    public string? Reason { get; set; }
}
