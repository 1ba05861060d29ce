/*
 * Declares target search work: FilterAsync narrows a target list by a search filter, and
 * ProjectAsync turns a list into results ordered by a sort field and direction.
 */
using Blazor.Model.ViewModel;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Services.Interfaces;

public interface ITargetSearchExecutionService
{
    Task<List<TargetListItemDto>> FilterAsync(
        List<TargetListItemDto> targets,
        TargetSearchFilterDto searchFilter,
        CancellationToken cancellationToken = default);

    Task<List<TargetSearchResult>> ProjectAsync(
        List<TargetListItemDto> targets,
        TargetSortField sortField,
        bool sortAscending,
        CancellationToken cancellationToken = default);
}
