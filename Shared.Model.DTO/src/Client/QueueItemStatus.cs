/*
 * States of a queue item; Active is listed first, so it is 0 and the default.
 */
namespace Shared.Model.DTO.Client;

public enum QueueItemStatus
{
    Active,
    Completed,
    Failed,
    Pending,
    Skipped
}
