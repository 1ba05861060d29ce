/*
 * Carries one thumbnail image as a Base64 string, empty by default.
 */
namespace Shared.Model.DTO.Client;

public class AutoStretchRequestDto
{
    public string ThumbnailBase64 { get; set; } = string.Empty;
}
