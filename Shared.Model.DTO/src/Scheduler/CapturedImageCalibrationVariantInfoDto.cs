/*
 * Reports whether one captured image prefers its calibrated variant and where its original variant
 * lives, either as a local file or as a cloud backup. It also includes the calibration summary and
 * the time the calibration was applied.
 */
using System;

namespace Shared.Model.DTO.Scheduler
{
    public class CapturedImageCalibrationVariantInfoDto
    {
        public Guid CapturedImageId { get; set; }
        public bool IsCalibratedVariantPreferred { get; set; }
        public bool HasOriginalVariant { get; set; }
        public bool OriginalVariantIsLocalFile { get; set; }
        public bool OriginalVariantIsCloudBackup { get; set; }
        public string OriginalFilePath { get; set; }
        public string OriginalFileName { get; set; }
        public string CalibrationSummaryJson { get; set; }
        public DateTime? CalibrationAppliedAtUtc { get; set; }
    }
}
