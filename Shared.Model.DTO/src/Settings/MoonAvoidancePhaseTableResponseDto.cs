/*
 * An empty type with no members, so it carries no data.
 */
namespace Shared.Model.DTO.Settings;

public class MoonAvoidancePhaseTableResponseDto
{

}
