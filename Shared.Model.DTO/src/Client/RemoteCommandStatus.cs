/*
 * States of a remote command; Acknowledged is listed first, so it is 0 and the default.
 */
namespace Shared.Model.DTO.Client;

public enum RemoteCommandStatus
{
    Acknowledged,
    Cancelled,
    Completed,
    Failed,
    InProgress,
    Pending,
    Rejected,
    Running,
    Sent,
    Success,
    Timeout
}
