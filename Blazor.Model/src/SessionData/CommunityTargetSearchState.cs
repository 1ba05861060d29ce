using Shared.Model.DTO.ATarget;

namespace Blazor.Model.SessionData;

/// <summary>
/// Session-scoped state for the Community Target Search page.
/// Persists filters, results, and UI state across navigation within the same browser session.
/// </summary>
public class CommunityTargetSearchState
{
    // Filter
    public TargetSearchFilterDto Filter { get; set; } = new();
    /// <summary>
    /// The request is kept next to Filter so a search can be sent again as it was without
    /// rebuilding it.
    /// </summary>
    public CommunityTargetSearchRequestDto Request { get; set; } = new();

    // Text field buffers
    public string? OwnerUserNameText { get; set; }
    /// <summary>
    /// These hold raw text exactly as typed so partly entered or invalid input survives navigation;
    /// they are parsed somewhere else.
    /// </summary>
    public string? MinUpvotesText { get; set; }
    public string? MinCommentsText { get; set; }
    public string? MinAstroBinLinksText { get; set; }
    public string? MinMagnitudeText { get; set; }
    public string? MaxMagnitudeText { get; set; }
    public string? MinSizeText { get; set; }
    public string? MaxSizeText { get; set; }
    public string? RaMinText { get; set; }
    public string? RaMaxText { get; set; }
    public string? DecMinText { get; set; }
    public string? DecMaxText { get; set; }
    public string? CustomFilterText { get; set; }

    // Sorting
    public string SortField { get; set; } = "Activity";
    /// <summary>
    /// False by default, so the default "Activity" sort runs descending.
    /// </summary>
    public bool SortAscending { get; set; }

    // Pagination
    public int CurrentPage { get; set; } = 1;
    /// <summary>
    /// Returning with a different PageSize can leave CurrentPage past the last page.
    /// </summary>
    public int PageSize { get; set; } = 12;

    // Search state
    public bool HasSearched { get; set; }

    // Scroll position (for restoration)
    public double? ScrollPosition { get; set; }

    // Metadata
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
