using Blazor.UI.RCL.Services;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

/// <summary>
/// List page for Community Targets with card/table display, search, pagination, and sorting.
/// </summary>
public partial class CommunityTargetResultList : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Source data from parent - independent of _targets list.
    /// </summary>
    private IReadOnlyList<CommunityTargetDto> _sourceTargets = [];
    
    /// <summary>
    /// Display list - filtered from _sourceTargets without affecting parent data.
    /// </summary>
    private readonly List<CommunityTargetDto> _targets = [];
    private readonly List<int> _pageSizeOptions = [12, 24, 48];
    private readonly List<CommunityTargetResultSortField> _sortOptions =
    [
        CommunityTargetResultSortField.AddedDate,
        CommunityTargetResultSortField.Name,
        CommunityTargetResultSortField.Total,
        CommunityTargetResultSortField.Imaging,
        CommunityTargetResultSortField.Autofocus,
        CommunityTargetResultSortField.Plate,
        CommunityTargetResultSortField.Observations,
        CommunityTargetResultSortField.Changed
    ];
    /// <summary>
    /// Preview images are cached per target id, so flipping a card again reuses them instead of
    /// loading again; the index and error maps use the same key.
    /// </summary>
    private readonly Dictionary<Guid, List<CommunityTargetCardPreviewDto>> _cardPreviewsByTargetId = [];
    private readonly Dictionary<Guid, int> _cardPreviewIndexByTargetId = [];
    private readonly Dictionary<Guid, string> _cardPreviewErrors = [];
    /// <summary>
    /// Ids whose previews are being fetched, kept apart from the cache so a load still in progress
    /// and one that has finished are not confused.
    /// </summary>
    private readonly HashSet<Guid> _loadingCardPreviewTargetIds = [];
    private readonly HashSet<Guid> _flippedCardTargetIds = [];
    private readonly HashSet<Guid> _expandedMobileCardSectionIds = [];

    /// <summary>
    /// Zero-based page index into the filtered _targets list, with _pageSize entries per page.
    /// </summary>
    private int _currentPage;
    private int _pageSize = 12;
    private CommunityTargetResultSortField _sortField = CommunityTargetResultSortField.AddedDate;
    private bool _sortAscending;
    /// <summary>
    /// Last search text applied to the list.
    /// </summary>
    private string? _lastSearchText;
    /// <summary>
    /// Set when the component is disposed, so work that finishes afterwards can tell it should not
    /// touch state.
    /// </summary>
    private bool _isDisposed;
    private bool _showCardPreviewFullscreen;
    private string? _cardPreviewFullscreenImageUrl;
    private string? _cardPreviewFullscreenTitle;
    private string? _cardPreviewFullscreenAltText;

    /// <summary>
    /// Target whose collaboration members are shown in the dialog.
    /// </summary>
    private CommunityTargetDto? _collaborationMembersDialogTarget;
}
