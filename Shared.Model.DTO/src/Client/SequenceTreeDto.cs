/*
 * Snapshot of a sequence: its name, tree text, root nodes, completed and total item counts, and
 * whether it runs. RootNodes starts as an empty list.
 */
namespace Shared.Model.DTO.Client;

public class SequenceTreeDto
{
    public int CompletedItems { get; set; }
    public bool IsRunning { get; set; }
    public List<SequenceTreeNodeDto> RootNodes { get; set; } = new();
    public string? SequenceName { get; set; }
    public string? SequenceTree { get; set; }
    public int TotalItems { get; set; }
}
