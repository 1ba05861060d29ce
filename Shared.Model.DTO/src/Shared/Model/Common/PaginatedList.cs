namespace Shared.Model.Common;

/// <summary>
/// One page of items with the paging figures of the whole result.
/// </summary>
public class PaginatedList<T>
{
    public List<T> Items { get; set; } = new();
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
}
