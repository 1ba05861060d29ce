using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Services.Interfaces;

/// <summary>
/// Defines a service contract for searching and filtering target images based on user criteria
/// </summary>
public interface ITargetSearchService
{
    /// <summary>
    /// Searches and filters a collection of targets based on the provided search criteria
    /// </summary>
    /// <param name="allTargets">The complete collection of targets to search through</param>
    /// <param name="searchFilter">The search filter containing criteria and options to apply</param>
    /// <returns>A filtered and scored collection of targets matching the search criteria</returns>
    Task<IEnumerable<TargetListItemDto>> SearchAndFilterTargetsAsync(
        IEnumerable<TargetListItemDto> allTargets,
        TargetSearchFilterDto searchFilter);

    /// <summary>
    /// Applies astronomical observability filtering to a collection of targets
    /// based on location, visibility, and timing criteria
    /// </summary>
    /// <param name="targets">The targets to filter for observability</param>
    /// <param name="filter">The search filter containing observability criteria</param>
    /// <returns>A filtered collection of targets that meet observability requirements</returns>
    Task<IEnumerable<TargetListItemDto>> ApplyObservabilityFilteringAsync(
        IEnumerable<TargetListItemDto> targets,
        TargetSearchFilterDto filter);

    /// <summary>
    /// Determines whether a search filter contains any observability-related criteria
    /// </summary>
    /// <param name="filter">The search filter to examine</param>
    /// <returns>True if the filter contains observability criteria, false otherwise</returns>
    bool HasObservabilityFilters(TargetSearchFilterDto filter);
}
