/*
 * Assigns a moon avoidance profile to one of a user's filters, named by standard filter, filter
 * definition or name. It holds the profile's id, optionally the profile itself, and creation and
 * change timestamps.
 */
namespace Shared.Model.DTO.Settings;

public class UserFilterMoonAvoidanceAssignmentDto
{
    public DateTime? CreatedAt { get; set; }
    public FilterDefinitionDto? FilterDefinition { get; set; }
    public Guid? FilterDefinitionId { get; set; }
    public string? FilterName { get; set; }
    public Guid Id { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public MoonAvoidanceProfileDto? MoonAvoidanceProfile { get; set; }
    public Guid MoonAvoidanceProfileId { get; set; }
    public ECameraFilter? StandardFilter { get; set; }
    public Guid UserId { get; set; }
}
