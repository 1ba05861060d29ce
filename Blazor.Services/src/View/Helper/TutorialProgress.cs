/*
 * Holds one tutorial's progress: completed or skipped flags, the current step, start and finish
 * times, and free-form custom values.
 */
namespace Blazor.Services.View.Helper;

public class TutorialProgress
{
    public string TutorialId { get; set; } = string.Empty;
    public bool IsCompleted { get; set; }
    public bool IsSkipped { get; set; }
    public int CurrentStep { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public Dictionary<string, object> CustomData { get; set; } = new();
}
