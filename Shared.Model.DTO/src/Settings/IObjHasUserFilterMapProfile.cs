/*
 * Implemented by types that map each standard filter to a moon avoidance profile.
 */
namespace Shared.Model.DTO.Settings;

public interface IObjHasUserFilterMapProfile
{
    Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetUserFilterMap();
}
