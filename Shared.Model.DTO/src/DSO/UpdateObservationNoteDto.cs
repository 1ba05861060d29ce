/*
 * Edits an existing observation note by id, setting its title, content and filters; the text
 * fields and list start empty.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.DSO;

public class UpdateObservationNoteDto
{
    public string Content { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public List<ECameraFilter> InterestedFilters { get; set; } = new();
    public string Title { get; set; } = string.Empty;
}
