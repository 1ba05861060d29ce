/*
 * Requests a command of CommandType for one licence, with Parameters as text and an expiry in
 * minutes.
 */
namespace Shared.Model.DTO.Client;

public class CreateRemoteCommandDto
{
    public Guid ClientLicenseId { get; set; }
    public RemoteCommandType CommandType { get; set; }
    public int ExpiresInMinutes { get; set; }
    public string? Note { get; set; }
    public string Parameters { get; set; } = string.Empty;
}
