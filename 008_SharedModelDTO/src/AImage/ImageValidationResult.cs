namespace Shared.Model.DTO.AImage;

public class ImageValidationResult
{
    public List<string> Warnings { get; set; } = new();
}
