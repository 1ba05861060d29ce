/*
 * Two base64 thumbnail strings used to update a captured image.
 */
namespace Shared.Model.DTO.Scheduler
{
    public class CapturedImageThumbnailUpdateDto
    {
        public string ThumbnailBase64 { get; set; }
        public string MicroThumbnailBase64 { get; set; }
    }
}
