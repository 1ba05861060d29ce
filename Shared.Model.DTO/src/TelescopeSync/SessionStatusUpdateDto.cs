/*
 * Status update for a session, carrying only the session's id.
 */
namespace Shared.Model.DTO.TelescopeSync;

public class SessionStatusUpdateDto
{
    public Guid SessionId { get; set; }
}
