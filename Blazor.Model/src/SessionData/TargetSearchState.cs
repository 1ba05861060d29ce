using Blazor.Model.Enums;
using Blazor.Model.ViewModel;
using Shared.Model.DTO.ATarget;

namespace Blazor.Model.SessionData;

/// <summary>
/// Per-session search UI state. ViewMode is a plain string that nothing checks against the
/// constants below. IsCompactMode is stored separately and is not derived from ViewMode.
/// </summary>
public class TargetSearchState
{
    // View Mode Constants
    public const string ViewModeNormal = "normal";
    public const string ViewModeCompact = "compact";
    public const string ViewModeDetails = "details";
    
    public TargetSearchFilterDto Filter { get; set; } = new();
    public bool HasSearched { get; set; }

    public bool AutoSearchOnQuickFilter { get; set; }
    
    
    // View Mode: "normal", "compact", or "details"
    public string ViewMode { get; set; } = ViewModeNormal;
    
    // Legacy IsCompactMode for backward compatibility
    public bool IsCompactMode { get; set; }
    
    public bool HideImages { get; set; } 

    
    // Sorting
    public TargetSortField CurrentSortField { get; set; } = TargetSortField.Priority;
    public bool SortAscending { get; set; } = true;
    
    // Pagination
    public int CurrentPage { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    
    // NORMAL MODE: Cached filtered results
    public List<TargetSearchResult>? CachedAllFilteredResults { get; set; }
    
    // COMPACT MODE: Cached filtered list items
    public List<TargetListItemDto>? CachedTargetListItems { get; set; }
    
    // Cached target lists
    public List<TargetListDto>? CachedTargetLists { get; set; }
    
    /// <summary>
    /// Set once in UTC at construction. Nothing here refreshes it when the cached lists change.
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
