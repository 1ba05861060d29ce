using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargets : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Paging is done by the backend, so the page count follows the total it reports; there is
    /// always at least one page.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(_totalResultCount / (double)Math.Max(1, _pageSize)));

    /// <summary>
    /// The loaded result set already is the current page, after grouping.
    /// </summary>
    private IReadOnlyList<CommunityTargetDto> CurrentPageTargets => _visibleTargets;

    /// <summary>
    /// ?mine=true, where MyCommunityTargets forwards, opens the Mine scope.
    /// </summary>
    [SupplyParameterFromQuery(Name = "mine")]
    public bool? MineQuery { get; set; }

    protected override async Task OnInitializedAsync()
    {
        RestoreState();
        _availableCatalogs = SessionData.DSOCatalogs ?? [];
        await LoadSavedFiltersAsync();
    }

    /// <summary>
    /// Searches when the page opens, and again only when the mine query changes.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_hasLoadedFromRoute && MineQuery == _lastAppliedMineQuery)
        {
            return;
        }

        _hasLoadedFromRoute = true;
        _lastAppliedMineQuery = MineQuery;
        await (MineQuery == true ? ShowMyTargetsOnlyAsync() : SearchAsync());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_pendingScrollResultsToTop)
        {
            _pendingScrollResultsToTop = false;
            await JSRuntime.InvokeVoidAsync("eval", "document.getElementById('community-results')?.scrollIntoView()");
        }
    }

    private async Task ShowAllTargetsAsync()
    {
        _communityRequest.OnlyOwnTargets = _communityRequest.ExcludeOwnTargets = _communityRequest.OpenCollaborationOnly = _communityRequest.FollowedCreatorsOnly = false;
        _currentPage = 1;
        await SearchAsync();
    }

    private async Task ToggleSortDirectionAsync()
    {
        _sortAscending = !_sortAscending;
        _currentPage = 1;
        await SearchAsync();
    }

    /// <summary>
    /// Clears every filter input and the scope, keeping the sort, and searches again.
    /// </summary>
    private async Task ResetFiltersAsync()
    {
        _minMagnitudeText = _maxMagnitudeText = _minSizeText = _maxSizeText = _minFocalLengthText = _maxFocalLengthText = _minApertureText = _maxApertureText =
            _minPixelSizeText = _maxPixelSizeText = _minPixelScaleText = _maxPixelScaleText = _minFovWidthText = _maxFovWidthText = _minSkyPAText = _maxSkyPAText = string.Empty;
        ApplyStateFilter(new TargetSearchFilterDto());
        _currentPage = 1;
        await SearchAsync();
    }

    /// <summary>
    /// Sends the current inputs, sort and page to the backend and shows the page it returns.
    /// </summary>
    private async Task SearchAsync()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _isLoading = true;
            _error = null;
            SyncCommunityRequestFromInputs();
            SyncTargetFilterFromInputs();
            _communityRequest.SortField = _sortField.ToString();
            _communityRequest.SortAscending = _sortAscending;
            _communityRequest.PageSize = _pageSize;
            _communityRequest.Skip = (Math.Max(_currentPage, 1) - 1) * _pageSize;

            var response = await CommunityTargetService.SearchPublicCommunityTargetsAsync(_communityRequest);
            ResetCardPreviewState();
            _allTargets.Clear();
            _allTargets.AddRange(response.Items);
            _totalResultCount = response.TotalCount;
            RefreshAvailableFilterOptions(_allTargets);
            await ApplyClientFiltersAndSortingAsync();
            PersistState(hasSearched: true);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Flips a card between its details and its image previews; the previews are fetched the
    /// first time a card is flipped.
    /// </summary>
    private async Task ToggleCardPreviewAsync(CommunityTargetDto target)
    {
        if (_flippedCardTargetIds.Remove(target.Id))
        {
            return;
        }

        _flippedCardTargetIds.Add(target.Id);
        if (_cardPreviewsByTargetId.ContainsKey(target.Id) || !_loadingCardPreviewTargetIds.Add(target.Id))
        {
            return;
        }

        try
        {
            _cardPreviewErrors.Remove(target.Id);
            var previews = await CommunityTargetService.GetCommunityTargetCardPreviewsAsync(target.Id);
            _cardPreviewsByTargetId[target.Id] = previews.ToList();
            _cardPreviewIndexByTargetId[target.Id] = 0;
        }
        catch (Exception ex)
        {
            _cardPreviewErrors[target.Id] = ex.Message;
        }
        finally
        {
            _loadingCardPreviewTargetIds.Remove(target.Id);
            StateHasChanged();
        }
    }
}
