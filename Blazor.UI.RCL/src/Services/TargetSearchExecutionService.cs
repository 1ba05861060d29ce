/*
 * Moves target filtering and sorted projection off the calling thread by wrapping the static
 * methods of TargetSearchProjectionService in Task.Run, with one pass-through method per
 * operation.
 */
using System.Threading;
using Blazor.UI.RCL.Services.Interfaces;
using Blazor.Model.ViewModel;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Application service for target-search work that can run off the UI thread.
/// </summary>
public sealed class TargetSearchExecutionService : ITargetSearchExecutionService
{
    /// <inheritdoc />
    public Task<List<TargetListItemDto>> FilterAsync(
        List<TargetListItemDto> targets,
        TargetSearchFilterDto searchFilter,
        CancellationToken cancellationToken = default)
    {
        // The token only prevents the work from starting if it is already cancelled. It is not
        // passed into the static filter, so a filter that has begun runs to completion.
        return Task.Run(() => TargetSearchProjectionService.FilterTargetsStatic(targets, searchFilter), cancellationToken);
    }

    /// <inheritdoc />
    public Task<List<TargetSearchResult>> ProjectAsync(
        List<TargetListItemDto> targets,
        TargetSortField sortField,
        bool sortAscending,
        CancellationToken cancellationToken = default)
    {
        return Task.Run(
            () => TargetSearchProjectionService.ProjectTargetsStatic(targets, sortField, sortAscending),
            cancellationToken);
    }
}
