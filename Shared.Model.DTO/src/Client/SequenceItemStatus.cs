/*
 * States of a sequence item; Completed is listed first, so it is 0 and the default.
 */
namespace Shared.Model.DTO.Client;

public enum SequenceItemStatus
{
    Completed,
    Error,
    Failed,
    Pending,
    Running,
    Skipped,
    Success
}
