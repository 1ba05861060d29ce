namespace Shared.Model.DTO.AImage;

public class ImageValidationResult
{

}
