namespace Shared.Model.DTO.CloudStorage;

public class CapturedImageCalibrationMatchDto
{

}
