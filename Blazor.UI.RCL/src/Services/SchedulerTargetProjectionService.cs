using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Filters, sorts and pages the scheduled targets of the targets section. The work is a pure
/// function of the request, so it can run off the UI thread.
/// </summary>
public class SchedulerTargetProjectionService
{
    /// <summary>
    /// Search text matches name, description or object type, ignoring case. A status filter of "All",
    /// or one that is not a <see cref="ScheduledTargetStatus"/> name, keeps every status. The sort
    /// field is a name (Priority, Name, Status, CreatedDate); any other sorts by priority. The page is
    /// clamped to the page count, never below 1.
    /// </summary>
    public static SchedulerTargetProjectionResult BuildProjectionStatic(SchedulerTargetProjectionRequest request)
    {
        var filtered = request.Targets.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(request.SearchText))
        {
            var searchLower = request.SearchText.ToLower();
            filtered = filtered.Where(t =>
                t.Name.ToLower().Contains(searchLower) ||
                (t.Description?.ToLower().Contains(searchLower) ?? false) ||
                (t.ObjectType?.ToLower().Contains(searchLower) ?? false));
        }

        if (request.StatusFilter != "All" && Enum.TryParse<ScheduledTargetStatus>(request.StatusFilter, out var statusFilter))
        {
            filtered = filtered.Where(t => t.Status == statusFilter);
        }

        bool ascending = request.SortAscending;
        filtered = request.SortField switch
        {
            "Name" => ascending
                ? filtered.OrderBy(t => t.Name)
                : filtered.OrderByDescending(t => t.Name),
            "Status" => ascending
                ? filtered.OrderBy(t => t.Status).ThenBy(t => t.Priority)
                : filtered.OrderByDescending(t => t.Status).ThenByDescending(t => t.Priority),
            "CreatedDate" => ascending
                ? filtered.OrderBy(t => t.CreatedAt)
                : filtered.OrderByDescending(t => t.CreatedAt),
            _ => ascending
                ? filtered.OrderBy(t => t.Priority)
                : filtered.OrderByDescending(t => t.Priority)
        };

        var displayed = filtered.ToList();
        int totalPages = (int)Math.Ceiling(displayed.Count / (double)request.PageSize);
        int currentPage = Math.Min(request.CurrentPage, Math.Max(1, totalPages));
        var paged = displayed
            .Skip((currentPage - 1) * request.PageSize)
            .Take(request.PageSize)
            .ToList();

        return new SchedulerTargetProjectionResult(displayed, paged, totalPages, currentPage);
    }
}

/// <summary>
/// A snapshot of the targets and the filter, sort and page state to project them with.
/// </summary>
public sealed record SchedulerTargetProjectionRequest(
    List<ScheduledTargetDto> Targets,
    string SearchText,
    string StatusFilter,
    string SortField,
    bool SortAscending,
    int CurrentPage,
    int PageSize);

/// <summary>
/// Every matching target in order, the targets of the current page, the page count, and the page
/// shown (after clamping).
/// </summary>
public sealed record SchedulerTargetProjectionResult(
    List<ScheduledTargetDto> DisplayedTargets,
    List<ScheduledTargetDto> PagedTargets,
    int TotalPages,
    int CurrentPage);
