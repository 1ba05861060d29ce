/*
 * Requests a preview; the date may be null.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewRequestDto
{
    public DateTime? PreviewDate { get; set; }
}
