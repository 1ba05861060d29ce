namespace Shared.Model.DTO.Common;

/// <summary>
/// What a captured image shows in an image list: thumbnails, capture settings and quality metrics.
/// </summary>
public interface IImageDisplayData
{
    string? ThumbnailBase64 { get; }
    string? MicroThumbnailBase64 { get; }
    string? FileName { get; }
    DateTime CapturedAt { get; }
    int? GradeScore { get; }
    string? GradeBand { get; }
    string? Filter { get; }
    double ExposureTimeSeconds { get; }
    int Gain { get; }
    int Binning { get; }
    double? HFR { get; }
    int? StarCount { get; }
    double? GuidingRmsTotal { get; }
    double? CameraTemperature { get; }
    double? MedianADU { get; }
    double? MeanADU { get; }
    double? SNR { get; }
    int? FocuserPosition { get; }
    double? RightAscension { get; }
    double? Declination { get; }
    double? Altitude { get; }
}
