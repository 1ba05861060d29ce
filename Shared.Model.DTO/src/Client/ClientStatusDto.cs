/*
 * A snapshot of one imaging client. It covers identity and licence, device connection states, and
 * readings for camera, focuser, mount, guider, flat panel, rotator and weather. It also holds the
 * running sequence, scheduler compatibility, and the autofocus, plate-solve and image histories.
 * Most readings are nullable, which keeps a missing value apart from a real zero or false. A few,
 * such as GuidingRmsTotal and WeatherSkyTemperature, are plain numbers and read 0 when unset.
 */
namespace Shared.Model.DTO.Client;

public class ClientStatusDto
{
    /// <summary>
    /// The three history lists and FilterWheelFilters start empty, so a fresh instance has no null
    /// list among them. AvailableSequenceFiles, by contrast, is nullable and has no default.
    /// </summary>
    public List<AutofocusReportDto> AutofocusHistory { get; set; } = new();
    public List<SequenceFileEntryDto>? AvailableSequenceFiles { get; set; }
    public int? CameraBinning { get; set; }
    public double? CameraTargetTemperature { get; set; }
    public double? CameraTemperature { get; set; }
    public Guid ClientLicenseId { get; set; }
    public string? ClientName { get; set; }
    public string? ClientVersion { get; set; }
    public double? CoolerPower { get; set; }
    public string? CurrentFilter { get; set; }
    public string? CurrentOperation { get; set; }
    public string? CurrentTarget { get; set; }
    public Guid? CurrentTargetId { get; set; }
    /// <summary>
    /// Unlike the nullable field of the same name in ClientConfigurationDto, this id is a plain
    /// Guid, so an unset value is Guid.Empty.
    /// </summary>
    public Guid DefaultSchedulerConfigurationId { get; set; }
    public string? DefaultSchedulerConfigurationName { get; set; }
    public Guid? EquipmentId { get; set; }
    public string? EquipmentName { get; set; }
    public string? ErrorMessage { get; set; }
    public double? ExposureDurationSeconds { get; set; }
    public double? ExposureElapsedSeconds { get; set; }
    public double? ExposureProgress { get; set; }
    public int? ExposuresCompleted { get; set; }
    public int? ExposuresPlanned { get; set; }
    public List<string> FilterWheelFilters { get; set; } = new();
    public int? FlatPanelBrightness { get; set; }
    public string? FlatPanelCoverState { get; set; }
    public bool? FlatPanelLightOn { get; set; }
    public bool FlatPanelSupportsOpenClose { get; set; }
    public int? FocuserPosition { get; set; }
    public double? FocuserTemperature { get; set; }
    public double? GuidingDecRms { get; set; }
    public double? GuidingRaRms { get; set; }
    public double? GuidingRmsArcsec { get; set; }
    /// <summary>
    /// GuidingRmsTotal is a plain double, unlike GuidingRaRms, GuidingDecRms and GuidingRmsArcsec,
    /// so it reads 0 rather than null when unset.
    /// </summary>
    public double GuidingRmsTotal { get; set; }
    public bool HasSchedulerCompatibilityContext { get; set; }
    public List<ImageHistoryItemDto> ImageHistory { get; set; } = new();
    public bool IsCalibrating { get; set; }
    /// <summary>
    /// Each Is...Connected flag has three states: true, false, or null when no value was given.
    /// </summary>
    public bool? IsCameraConnected { get; set; }
    public bool? IsCoolerOn { get; set; }
    public bool? IsExposing { get; set; }
    public bool? IsFilterWheelConnected { get; set; }
    public bool? IsFlatPanelConnected { get; set; }
    public bool? IsFocuserConnected { get; set; }
    public bool? IsFocuserMoving { get; set; }
    public bool? IsGuiderConnected { get; set; }
    public bool? IsGuiding { get; set; }
    public bool? IsMeridianFlipping { get; set; }
    /// <summary>
    /// IsOnline is a plain bool, so a fresh instance reads false.
    /// </summary>
    public bool IsOnline { get; set; }
    public bool? IsParked { get; set; }
    public bool? IsRotatorConnected { get; set; }
    public bool? IsSafe { get; set; }
    public bool? IsSafetyMonitorConnected { get; set; }
    public bool IsSchedulerCompatibilityVersionUnknown { get; set; }
    public bool? IsSequenceRunning { get; set; }
    public bool? IsSlewing { get; set; }
    public bool? IsTelescopeConnected { get; set; }
    public bool? IsTracking { get; set; }
    public bool? IsWeatherConnected { get; set; }
    public AutofocusReportDto? LastAutofocusReport { get; set; }
    public DateTime? LastHeartbeat { get; set; }
    public string? LastImageThumbnail { get; set; }
    public DateTime? LastImageTime { get; set; }
    public PlateSolveReportDto? LastPlateSolveReport { get; set; }
    public string? MachineName { get; set; }
    public double? MountAltitude { get; set; }
    public double? MountAzimuth { get; set; }
    public double? MountDeclination { get; set; }
    public double? MountRightAscension { get; set; }
    /// <summary>
    /// Defaults to an empty string rather than null, unlike the other mount text field,
    /// MountTrackingRate.
    /// </summary>
    public string MountSideOfPier { get; set; } = string.Empty;
    public string? MountTrackingRate { get; set; }
    public Guid? ObservatoryId { get; set; }
    public string? ObservatoryName { get; set; }
    public int PendingCommands { get; set; }
    public List<PlateSolveReportDto> PlateSolveHistory { get; set; } = new();
    public double? RotatorAngle { get; set; }
    public bool RotatorCanReverse { get; set; }
    public bool RotatorReverse { get; set; }
    public string? SchedulerCompatibilityDetails { get; set; }
    public string? SchedulerCompatibilityMinimumPluginVersion { get; set; }
    public string? SchedulerCompatibilitySummary { get; set; }
    /// <summary>
    /// When unset, SchedulerMode and State each hold their enum's zero value.
    /// </summary>
    public SchedulerMode SchedulerMode { get; set; }
    public string? SelectedFilter { get; set; }
    public string? SequenceFilesFolder { get; set; }
    public string? SequenceName { get; set; }
    public SequenceTreeDto? SequenceTree { get; set; }
    public ClientState State { get; set; }
    public double? WeatherCloudCover { get; set; }
    public double? WeatherDewPoint { get; set; }
    public double? WeatherHumidity { get; set; }
    public double? WeatherPressure { get; set; }
    public double? WeatherRainRate { get; set; }
    public double? WeatherSkyQuality { get; set; }
    public double WeatherSkyTemperature { get; set; }
    public double? WeatherStarFWHM { get; set; }
    public double? WeatherTemperature { get; set; }
    public double? WeatherWindDirection { get; set; }
    public double? WeatherWindSpeed { get; set; }
}
