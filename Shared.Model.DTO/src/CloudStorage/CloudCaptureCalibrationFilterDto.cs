/*
 * Filter choice for captures: all, only calibrated, or only uncalibrated.
 */
namespace Shared.Model.DTO.CloudStorage;

public enum CloudCaptureCalibrationFilterDto
{
    All,
    CalibratedOnly,
    UncalibratedOnly,
}
