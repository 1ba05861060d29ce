/*
 * One captured frame: capture settings, pointing, pixel statistics, guiding, focus, weather,
 * grading, storage flags and optional Base64 thumbnails. Nullability is mixed. Altitude,
 * Declination, RightAscension, ExposureTime, HFR, Median, Gain and both grade fields may be null.
 * Azimuth, the per-axis guiding RMS and every weather field are plain numbers that read 0 when
 * unset.
 */
namespace Shared.Model.DTO.Client;

public class ImageHistoryItemDto
{
    public double? Altitude { get; set; }
    public double Azimuth { get; set; }
    public int Binning { get; set; }
    public int BitDepth { get; set; }
    public string? CameraName { get; set; }
    public double? CameraTemp { get; set; }
    public DateTime CapturedAt { get; set; }
    public double? Declination { get; set; }
    public int? DetectedStars { get; set; }
    public double? ExposureTime { get; set; }
    public string? FileName { get; set; }
    public string? Filter { get; set; }
    public double FocalLength { get; set; }
    public int FocuserPosition { get; set; }
    public int? Gain { get; set; }
    public string? GradeBand { get; set; }
    public int? GradeScore { get; set; }
    public double GuidingRmsDec { get; set; }
    public double GuidingRmsRA { get; set; }
    public double? GuidingRmsTotal { get; set; }
    public double? HFR { get; set; }
    public Guid Id { get; set; }
    public int ImageHeight { get; set; }
    public int ImageWidth { get; set; }
    public bool IsAccepted { get; set; }
    public bool IsCloudAvailable { get; set; }
    public bool IsInImageLibrary { get; set; }
    public double Max { get; set; }
    public double Mean { get; set; }
    public double? Median { get; set; }
    public string? MicroThumbnailBase64 { get; set; }
    public double Min { get; set; }
    public int Offset { get; set; }
    /// <summary>
    /// PanelNumber stays null when the frame has no panel number.
    /// </summary>
    public int? PanelNumber { get; set; }
    public string? PreviewEligibility { get; set; }
    public double PixelScale { get; set; }
    public double? RightAscension { get; set; }
    /// <summary>
    /// Stats is text, empty by default, set beside the numeric Min, Max, Mean, Median and StdDev.
    /// </summary>
    public string Stats { get; set; } = string.Empty;
    public double StdDev { get; set; }
    public string? TargetName { get; set; }
    public string? TelescopeName { get; set; }
    public string? ThumbnailBase64 { get; set; }
    public double WeatherCloudCover { get; set; }
    public double WeatherDewPoint { get; set; }
    public double WeatherHumidity { get; set; }
    public double WeatherPressure { get; set; }
    public double WeatherSkyQuality { get; set; }
    public double WeatherTemperature { get; set; }
    public double WeatherWindSpeed { get; set; }
}
