/*
 * Sort choices for target lists; each By-prefixed member aliases an earlier member's numeric
 * value.
 */
namespace Blazor.Model.Enums;

public enum TargetSortByOption
{
    Priority = 0,
    Name = 1,
    Status = 2,
    Completion = 3,
    CreatedDate = 4,
    None = 5,
    DefaultOrder = 6,
    OrderByOldest = 7,
    ByName = Name,
    ByStatus = Status,
    ByCompletion = Completion,
    ByCreated = CreatedDate
}
