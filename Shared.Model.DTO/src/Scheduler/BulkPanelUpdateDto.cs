/*
 * Batched panel changes keyed by id: base goal completion, custom goals and property updates. Each
 * map starts empty.
 */
namespace Shared.Model.DTO.Scheduler;

public class BulkPanelUpdateDto
{
    public Dictionary<Guid, List<PanelImagingGoalDto>> BaseGoalCompletion { get; set; } = new();
    public Dictionary<Guid, List<PanelImagingGoalDto>> CustomGoals { get; set; } = new();
    public Dictionary<Guid, UpdatePanelPropertiesDto> PanelProperties { get; set; } = new();
}
