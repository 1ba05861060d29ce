/*
 * Filters, sorts and pages a local copy of the Targets parameter, and runs the per-card actions:
 * upvote, follow, visibility, collaboration search, preview flip, copy link and navigation. The
 * filtered list, the current page and the page counts are computed properties. They are
 * re-evaluated on every access from _targets, SearchText, the two filter flags, _currentPage and
 * _pageSize, so handlers that change sorting, page size or the source list reset _currentPage to
 * 1. Server actions pass the returned target to ReplaceTarget and report failures as five-second
 * error toasts instead of rethrowing.
 */
using System.Threading.Tasks;
using System.Web;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetResultList : ApplicationComponentBase, IDisposable
{
    [Parameter] public IReadOnlyList<CommunityTargetDto>? Targets { get; set; }
    [Parameter] public string? SearchText { get; set; }
    [Parameter] public bool OpenCollaborationOnly { get; set; }
    [Parameter] public bool FollowedTargetsOnly { get; set; }
    [Parameter] public string? ReturnUrl { get; set; }
    [Parameter] public string? ReturnLabel { get; set; }
    [Parameter] public string? EmptyMessage { get; set; }
    [Parameter] public string? ResultLabel { get; set; }
    [Parameter] public string? ResultsElementId { get; set; }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the followed filter keeps only targets the user
    /// follows but does not own. Each access re-runs the filter and SortTargets, and every paging
    /// property below reads this property again.
    /// </summary>
    private List<CommunityTargetDto> FilteredTargets => SortTargets(
        _targets.Where(target => MatchesSearch(target, SearchText) &&
                                 (!FollowedTargetsOnly || target.IsFollowedByCurrentUser && !target.IsOwnedByCurrentUser) &&
                                 (!OpenCollaborationOnly || ShouldShowLookingForPartners(target))).ToList());

    /// <summary>
    /// With _currentPage 3 and _pageSize 10, this skips 20 items and takes the next 10, which are
    /// items 21 to 30 of the filtered list.
    /// </summary>
    private List<CommunityTargetDto> CurrentPageTargets => FilteredTargets
        .Skip((_currentPage - 1) * _pageSize)
        .Take(_pageSize)
        .ToList();

    /// <summary>
    /// 25 matches at page size 10 gives Ceiling(2.5) = 3 pages. Math.Max keeps an empty result at
    /// one page, so the clamps that use this value never set _currentPage to 0.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(FilteredTargets.Count / (double)_pageSize));
    /// <summary>
    /// With 25 matches on page 3 at size 10, the start index is 21 and the end index below is
    /// Min(30, 25) = 25. With no matches, both indexes come out as 0.
    /// </summary>
    private int VisibleStartIndex => FilteredTargets.Count == 0 ? 0 : ((_currentPage - 1) * _pageSize) + 1;
    private int VisibleEndIndex => Math.Min(_currentPage * _pageSize, FilteredTargets.Count);

    protected override void OnParametersSet()
    {
        // The comparison is by reference. A parent that mutates the same list instance is not
        // recopied, while a new instance replaces the local copy and returns to page 1. A null
        // Targets is stored as an empty array.
        if (!ReferenceEquals(Targets, _sourceTargets))
        {
            _sourceTargets = Targets ?? Array.Empty<CommunityTargetDto>();
            _targets.Clear();
            _targets.AddRange(_sourceTargets);
            _currentPage = 1;
        }

        // The trimmed text is compared ordinally. Adding trailing spaces keeps the current page,
        // but a change in letter case counts as a new search and resets to page 1.
        var normalizedSearchText = SearchText?.Trim();
        if (!string.Equals(_lastSearchText, normalizedSearchText, StringComparison.Ordinal))
        {
            _lastSearchText = normalizedSearchText;
            _currentPage = 1;
        }

        // This clamps after both checks, so a list that shrank or a stale page number still lands
        // within 1..TotalPages.
        _currentPage = Math.Min(Math.Max(_currentPage, 1), TotalPages);
    }

    public void Dispose()
    {
        _isDisposed = true;

        // Dispose is synchronous, so the chrome-restoring task is discarded rather than awaited.
        // It runs only when the component is torn down while a preview is fullscreen.
        if (_showCardPreviewFullscreen)
        {
            _ = SetCardPreviewFullscreenChromeAsync(false);
        }
    }

    private async Task ToggleUpvoteAsync(Guid communityTargetId)
    {
        try
        {
            var updatedTarget = await CommunityTargetService.ToggleUpvoteAsync(communityTargetId);
            ReplaceTarget(updatedTarget);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Upvote", 5000);
        }
    }

    private async Task ToggleFollowAsync(CommunityTargetDto target)
    {
        try
        {
            // Following turns on both notification flags along with IsFollowing, and unfollowing
            // turns all three off.
            var enableFollow = !target.IsFollowedByCurrentUser;
            var updatedSettings = await CommunityTargetService.UpsertMyFollowSettingsAsync(
                target.Id,
                new CommunityTargetFollowSettingsDto
                {
                    CommunityTargetId = target.Id,
                    IsFollowing = enableFollow,
                    NotifyOnNewComments = enableFollow,
                    NotifyOnNewAstroBinLinks = enableFollow
                });

            // Only IsFollowing is copied from the returned settings. The same DTO instance is
            // mutated and then handed to ReplaceTarget.
            target.IsFollowedByCurrentUser = updatedSettings.IsFollowing;

            ReplaceTarget(target);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Follow", 5000);
        }
    }

    private IEnumerable<AmDropdownItem> GetOwnerTargetActionMenuItems(CommunityTargetDto target)
    {
        // The menu always starts with a disabled item showing the current visibility, followed by
        // a separator. A privacy-locked target ends with a disabled "Visibility locked" item
        // instead of the toggle.
        yield return new AmDropdownItem
        {
            Id = "visibility-state",
            Text = target.VisibilityState == CommunityTargetVisibilityState.Private ? "Private" : "Public",
            Disabled = true
        };
        yield return new AmDropdownItem { IsSeparator = true };
        if (target.IsPrivacyLocked)
        {
            yield return new AmDropdownItem { Id = "toggle-visibility-locked", Text = "Visibility locked", Disabled = true };
            yield break;
        }
        yield return new AmDropdownItem
        {
            Id = "toggle-visibility",
            Text = target.VisibilityState == CommunityTargetVisibilityState.Private ? "Make public" : "Make private"
        };
    }

    private async Task HandleOwnerTargetActionSelected(CommunityTargetDto target, string itemId)
    {
        // Only "toggle-visibility" triggers work. The other ids, which belong to the disabled
        // items, are ignored.
        if (itemId == "toggle-visibility")
        {
            await ToggleVisibilityAsync(target);
        }
    }

    private async Task ToggleCardPreviewAsync(CommunityTargetDto target)
    {
        // Flipping back only removes the id from the set. Previews already loaded stay cached for
        // the next flip.
        if (_flippedCardTargetIds.Contains(target.Id))
        {
            _flippedCardTargetIds.Remove(target.Id);
            return;
        }

        _flippedCardTargetIds.Add(target.Id);

        // A load starts only for previewable targets with nothing cached and no load already in
        // flight. A target whose earlier load failed has no cache entry, so flipping it again
        // retries.
        if (!target.HasPreviewableImageLink ||
            _cardPreviewsByTargetId.ContainsKey(target.Id) ||
            _loadingCardPreviewTargetIds.Contains(target.Id))
        {
            return;
        }

        _loadingCardPreviewTargetIds.Add(target.Id);
        // The previous error is cleared before retrying, so a stale message is not shown while the
        // new load runs.
        _cardPreviewErrors.Remove(target.Id);

        try
        {
            var previews = await CommunityTargetService.GetCommunityTargetCardPreviewsAsync(target.Id);
            // An empty result stores a message instead of an empty list. Nothing is cached, so a
            // later flip tries again.
            if (previews.Count > 0)
            {
                _cardPreviewsByTargetId[target.Id] = previews.ToList();
                // A fresh load always starts the preview carousel at the first image.
                _cardPreviewIndexByTargetId[target.Id] = 0;
            }
            else
            {
                _cardPreviewErrors[target.Id] = "The linked image preview is not available right now.";
            }
        }
        catch (Exception ex)
        {
            _cardPreviewErrors[target.Id] = ex.Message;
        }
        finally
        {
            // Clearing the in-flight marker in finally lets the target be retried after either an
            // error or an empty result.
            _loadingCardPreviewTargetIds.Remove(target.Id);
        }
    }

    private async Task ToggleVisibilityAsync(CommunityTargetDto target)
    {
        try
        {
            // Private becomes Public, and any other state becomes Private. Collaboration mode and
            // the description override are sent back unchanged.
            var nextVisibilityState = target.VisibilityState == CommunityTargetVisibilityState.Private
                ? CommunityTargetVisibilityState.Public
                : CommunityTargetVisibilityState.Private;
            var request = new CommunityTargetUpsertDto
            {
                VisibilityState = nextVisibilityState,
                CollaborationMode = target.CollaborationMode,
                PublicDescriptionOverride = target.PublicDescriptionOverride
            };

            // A target without a scheduled target id throws here, and the catch below turns that
            // into an error toast.
            if (!target.ScheduledTargetId.HasValue)
            {
                throw new InvalidOperationException("This community target is not linked to a scheduler target yet.");
            }

            var updatedTarget = await CommunityTargetService.UpsertCommunityTargetByScheduledTargetAsync(target.ScheduledTargetId.Value, request);
            ReplaceTarget(updatedTarget);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Target", 5000);
        }
    }

    private async Task ToggleCollaborationSearchAsync(CommunityTargetDto target)
    {
        try
        {
            // Collaboration mode Off starts the search, and any other mode stops it.
            var updatedTarget = target.CollaborationMode == CommunityTargetCollaborationMode.Off
                ? await StartCollaborationSearchAsync(target)
                : await StopCollaborationSearchAsync(target);
            ReplaceTarget(updatedTarget);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Collaboration", 5000);
        }
    }

    private async Task<CommunityTargetDto> StartCollaborationSearchAsync(CommunityTargetDto target)
    {
        // A null reply from the service becomes an exception, which the caller reports as a toast.
        return await CommunityTargetService.SetCollaborationSearchStatusAsync(target.Id, true) ?? throw new InvalidOperationException("Community target could not be reloaded after opening collaboration.");
    }

    private async Task<CommunityTargetDto> StopCollaborationSearchAsync(CommunityTargetDto target)
    {
        return await CommunityTargetService.SetCollaborationSearchStatusAsync(target.Id, false) ?? throw new InvalidOperationException("Community target could not be reloaded after closing collaboration.");
    }

    private async Task CopyCommunityTargetLinkAsync(CommunityTargetDto target)
    {
        try
        {
            var targetUrl = AstroManagerLinkService.ToAppPreferredWebUrl($"/targets/community/{target.Id}");
            await ClipboardService.SetTextAsync(targetUrl);
            NotificationService.ShowToast(EToastType.Success, "Community target link copied to clipboard.", "Copy Link", 5000);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Copy Link", 5000);
        }
    }

    private Task ToggleSortDirection()
    {
        // Reversing the order puts other items on each page, so the view returns to page 1. There
        // is no async work.
        _sortAscending = !_sortAscending;
        _currentPage = 1;
        return Task.CompletedTask;
    }

    private void OpenDetail(Guid communityTargetId)
    {
        // Only non-blank return values are added, each URI-escaped. With neither present, the URL
        // has no query string at all.
        var returnParameters = new List<string>();
        if (!string.IsNullOrWhiteSpace(ReturnUrl))
        {
            returnParameters.Add($"returnUrl={Uri.EscapeDataString(ReturnUrl)}");
        }

        if (!string.IsNullOrWhiteSpace(ReturnLabel))
        {
            returnParameters.Add($"returnLabel={Uri.EscapeDataString(ReturnLabel)}");
        }

        var query = returnParameters.Count == 0
            ? string.Empty
            : "?" + string.Join("&", returnParameters);

        NavigationManager.NavigateTo($"/targets/community/{communityTargetId}{query}");
    }

    private void OpenOwnerProfile(string ownerUserName)
    {
        // Without a supplied ReturnUrl, the current path, query and fragment are used so the
        // profile page can link back here.
        var returnUrl = ReturnUrl;
        if (string.IsNullOrWhiteSpace(returnUrl))
        {
            var currentLocation = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
            returnUrl = currentLocation.PathAndQuery + currentLocation.Fragment;
        }

        var returnLabel = string.IsNullOrWhiteSpace(ReturnLabel)
            ? "Back to Community Profile"
            : ReturnLabel;

        NavigationManager.NavigateTo(
            $"/targets/community/users/{Uri.EscapeDataString(ownerUserName)}?returnUrl={Uri.EscapeDataString(returnUrl)}&returnLabel={Uri.EscapeDataString(returnLabel)}");
    }

    private void OpenCollaborationMembersDialog(CommunityTargetDto target)
    {
        // The dialog's state lives only in this field: a non-null target opens it for that target,
        // and null closes it.
        _collaborationMembersDialogTarget = target;
    }

    private void CloseCollaborationMembersDialog()
    {
        _collaborationMembersDialogTarget = null;
    }

    private Task OnSortFieldChanged(ChangeEventArgs<CommunityTargetResultSortField, CommunityTargetResultSortField> args)
    {
        _sortField = args.Value;
        _currentPage = 1;
        return Task.CompletedTask;
    }

    private Task OnPageSizeDropdownChanged(ChangeEventArgs<int, int> args)
    {
        // A new page size changes every page boundary, so the view returns to page 1 and scrolls
        // to the top of the results.
        _pageSize = args.Value;
        _currentPage = 1;
        return ScrollResultsToTopAsync();
    }

    private async Task GoToPage(int pageNumber)
    {
        // Requests outside the valid range are clamped. Page 7 of 3 becomes 3, and 0 becomes 1.
        _currentPage = Math.Min(Math.Max(pageNumber, 1), TotalPages);
        await ScrollResultsToTopAsync();
    }

    private Task ScrollResultsToTopAsync()
    {
        // The scroll function is called by name in JavaScript with ResultsElementId, an empty
        // string and 12.
        return JSRuntime.InvokeVoidAsync("scrollToElementWithStickyOffset", ResultsElementId, string.Empty, 12).AsTask();
    }
}
