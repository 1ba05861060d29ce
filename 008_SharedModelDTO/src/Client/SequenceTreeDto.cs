namespace Shared.Model.DTO.Client;

public class SequenceTreeDto
{
    public int? CompletedItems { get; set; }
    public bool IsRunning { get; set; }
    public bool RootNodes { get; set; }
    public string? SequenceName { get; set; }
    public string? SequenceTree { get; set; }
    public int? TotalItems { get; set; }
}
