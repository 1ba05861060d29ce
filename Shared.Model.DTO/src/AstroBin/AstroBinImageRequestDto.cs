/*
 * Carries one AstroBin image id as a string in a request.
 */
namespace Shared.Model.DTO.AstroBin;

public class AstroBinImageRequestDto
{
    public string ImageId { get; set; } = string.Empty;
}
