namespace Shared.Model.DTO.Scheduler;

public class BulkPanelUpdateDto
{
    public List<string> BaseGoalCompletion { get; set; } = new();
    public List<string> CustomGoals { get; set; } = new();
    public List<string> PanelProperties { get; set; } = new();
}
