/*
 * A success flag and error text, which is empty by default.
 */
namespace Shared.Model.DTO.Scheduler;

public class SchedulerRunResponseDto
{
    public string ErrorMessage { get; set; } = string.Empty;
    public bool Success { get; set; }
}
