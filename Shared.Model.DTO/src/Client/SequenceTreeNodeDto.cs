/*
 * One node of a sequence tree that nests through Children, with its container flag, item type,
 * name, progress text, level and status.
 */
namespace Shared.Model.DTO.Client;

public class SequenceTreeNodeDto
{
    public IEnumerable<SequenceTreeNodeDto> Children { get; set; }
    public bool IsContainer { get; set; }
    public string? ItemType { get; set; }
    public int Level { get; set; }
    public string? Name { get; set; }
    public string? Progress { get; set; }
    public SequenceItemStatus Status { get; set; }
}
