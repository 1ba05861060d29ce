/*
 * Carries a captured image's current file location, new thumbnails and calibration summary. When
 * KeepOriginalVariant is set, it also carries the original file's path and name.
 */
namespace Shared.Model.DTO.Scheduler
{
    public class ApplyLocalCapturedImageCalibrationRequestDto
    {
        public string CurrentFilePath { get; set; } = string.Empty;
        public string CurrentFileName { get; set; }
        public string ThumbnailBase64 { get; set; }
        public string MicroThumbnailBase64 { get; set; }
        public bool KeepOriginalVariant { get; set; }
        public string OriginalFilePath { get; set; }
        public string OriginalFileName { get; set; }
        public string CalibrationSummaryJson { get; set; }
    }
}
