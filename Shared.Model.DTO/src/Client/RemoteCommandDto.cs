/*
 * A remote command for one client license: its type, status, creation and nullable completion
 * times, note and result message.
 */
namespace Shared.Model.DTO.Client;

public class RemoteCommandDto
{
    public Guid ClientLicenseId { get; set; }
    public RemoteCommandType CommandType { get; set; }
    public DateTime? CompletedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid Id { get; set; }
    public string? Note { get; set; }
    public string? ResultMessage { get; set; }
    public RemoteCommandStatus Status { get; set; }
}
