/*
 * An empty type with no members, so it carries no data.
 */
namespace Shared.Model.DTO.TelescopeSync;

public class SessionLogEntryDto
{

}
