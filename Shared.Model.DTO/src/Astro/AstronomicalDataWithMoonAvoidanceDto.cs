/*
 * Bundles one day's AstronomicalData with the user's filter moon-avoidance assignments and the
 * profiles available; all three are created on construction.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Astro;

public class AstronomicalDataWithMoonAvoidanceDto
{
    public AstronomicalData AstronomicalData { get; set; } = new();
    public List<UserFilterMoonAvoidanceAssignmentDto> FilterAssignments { get; set; } = new();
    public List<MoonAvoidanceProfileDto> AvailableProfiles { get; set; } = new();
}
