/*
 * Capture frame kinds with fixed numbers; Unknown is 0, so an unset value reads as Unknown.
 */
namespace Shared.Model.DTO.CloudStorage;

public enum CloudCaptureFrameTypeDto
{
    Unknown = 0,
    Light = 1,
    Bias = 2,
    Dark = 3,
    Flat = 4,
    DarkFlat = 5,
    MasterBias = 6,
    MasterDark = 7,
    MasterFlat = 8,
    MasterDarkFlat = 9,
}
