/*
 * A stored observation note: its id, title, optional content, the filters it concerns and its last
 * update time. The filter list starts empty.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.DSO;

public class ObservationNoteDto
{
    public string? Content { get; set; }
    public Guid Id { get; set; }
    public List<ECameraFilter> InterestedFilters { get; set; } = new();
    public string Title { get; set; } = string.Empty;
    public DateTime? UpdatedAt { get; set; }
}
