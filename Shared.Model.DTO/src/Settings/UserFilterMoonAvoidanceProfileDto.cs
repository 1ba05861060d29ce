/*
 * Pairs an optional standard filter with its optional moon avoidance profile.
 */
namespace Shared.Model.DTO.Settings;

public class UserFilterMoonAvoidanceProfileDto
{
    public ECameraFilter? StandardFilter { get; set; }
    public MoonAvoidanceProfileDto? MoonAvoidanceProfile { get; set; }
}
