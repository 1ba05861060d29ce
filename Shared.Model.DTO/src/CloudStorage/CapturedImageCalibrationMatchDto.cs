namespace Shared.Model.DTO.CloudStorage;

/// <summary>
/// The calibration masters matched to one captured light frame; a null asset id means no master
/// of that kind matched.
/// </summary>
public class CapturedImageCalibrationMatchDto
{
    public Guid CapturedImageId { get; set; }
    public Guid? ScheduledTargetId { get; set; }
    public string? TargetName { get; set; }
    public string? FileName { get; set; }
    public string? FilterName { get; set; }
    public double ExposureTimeSeconds { get; set; }
    public DateTime CapturedAt { get; set; }
    public Guid? DarkAssetId { get; set; }
    public string? DarkAssetName { get; set; }
    public Guid? FlatAssetId { get; set; }
    public string? FlatAssetName { get; set; }
    /// <summary>
    /// True when the masters were chosen by hand (an override) rather than matched.
    /// </summary>
    public bool IsManualOverride { get; set; }
}
