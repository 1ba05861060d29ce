/*
 * Handles the editing and media side of a community target page: editing AstroBin or generic image
 * weblinks, picking and publishing succeeded cloud integration previews, showing a link's image
 * fullscreen, opening user profiles with a way back, and filtering the collaboration project's
 * shared captures. All methods work on the component's private fields, which the markup reads when
 * it renders, and async handlers request a render through InvokeAsync(StateHasChanged) when the
 * display must change partway through. Cloud previews move from
 * ReloadCloudIntegrationPreviewsAsync into a cached full list, then through
 * ApplyCloudIntegrationPreviewGoalFilterAsync into the visible list and a selected id. Changing
 * actions clear _error and _success, call the service, reload the page with LoadAsync and set a
 * success message, or put the exception message into _error. The shared capture option lists and
 * the visible capture list are rebuilt from _detail on every call rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.CloudStorage;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
    {
        private void StartEditAstroBinLink(CommunityTargetAstroBinLinkDto link)
        {
            _error = null;
            _success = null;
            _editingAstroBinLinkId = link.Id;

            // The edited id is recorded first, but for a cloud preview ResetAstroBinLinkEditor
            // clears it again, so such a link never stays in edit mode and the user only sees the
            // message set afterwards.
            if (IsCloudIntegrationPreviewLink(link))
            {
                ResetAstroBinLinkEditor();
                _error = "Cloud preview images can be removed or re-added, but not edited directly.";
                return;
            }

            // AstroBin links fill only the AstroBin URL field. Any other link is loaded as a
            // generic weblink, with its AstroBinUrl copied into the reference field and its
            // ImageUrl into the preview field.
            if (IsAstroBinLink(link))
            {
                _imageWeblinkInputMode = ImageWeblinkInputMode.AstroBin;
                _astroBinImageUrl = link.AstroBinUrl;
                _imageReferenceUrl = null;
                _imagePreviewUrl = null;
            }
            else
            {
                _imageWeblinkInputMode = ImageWeblinkInputMode.Generic;
                _astroBinImageUrl = null;
                _imageReferenceUrl = link.AstroBinUrl;
                _imagePreviewUrl = link.ImageUrl;
            }
        }

        /// <summary>
        /// Cancel also clears the messages. ResetAstroBinLinkEditor leaves them alone because
        /// callers such as StartEditAstroBinLink set their own message after resetting.
        /// </summary>
        private void CancelAstroBinLinkEdit()
        {
            ResetAstroBinLinkEditor();
            _error = null;
            _success = null;
        }

        /// <summary>
        /// Returns the editor to its default AstroBin mode. The cloud preview list already fetched
        /// is kept, so EnsureCloudIntegrationPreviewsLoadedAsync will not fetch again.
        /// </summary>
        private void ResetAstroBinLinkEditor()
        {
            _editingAstroBinLinkId = null;
            _astroBinImageUrl = null;
            _imageReferenceUrl = null;
            _imagePreviewUrl = null;
            ResetCloudIntegrationPreviewEditor(preserveLoadedPreviews: true);
            _imageWeblinkInputMode = ImageWeblinkInputMode.AstroBin;
        }

        /// <summary>
        /// With preserveLoadedPreviews true, only the current selection and its publish options are
        /// cleared, and publish-as-preferred goes back to true. With false, the goal filter, cached
        /// list and loaded flag are dropped as well, so the next Ensure call fetches again.
        /// </summary>
        private void ResetCloudIntegrationPreviewEditor(bool preserveLoadedPreviews = true)
        {
            ReleaseSelectedCloudIntegrationPreviewImageUrlAsync();
            _selectedCloudIntegrationPreviewId = null;
            _selectedCloudIntegrationPreviewImageUrl = null;
            _selectedCloudIntegrationPreviewImageRequestId = null;
            _cloudIntegrationPreviewTitleOverride = null;
            _publishCloudIntegrationPreviewAsPreferred = true;
            _isLoadingSelectedCloudIntegrationPreviewImage = false;

            if (!preserveLoadedPreviews)
            {
                _selectedCloudIntegrationGoalId = null;
                _hasLoadedCloudIntegrationPreviews = false;
                // The cached list is cleared in place, the same instance that
                // ReloadCloudIntegrationPreviewsAsync refills. The filtered list is swapped for a
                // new empty one.
                _allCloudIntegrationPreviews.Clear();
                _availableCloudIntegrationPreviews = new List<IntegrationPreviewDto>();
            }
        }

        /// <summary>
        /// Lazy entry point that only fetches while the loaded flag is false.
        /// ReloadCloudIntegrationPreviewsAsync fetches every time it is called.
        /// </summary>
        private async Task EnsureCloudIntegrationPreviewsLoadedAsync()
        {
            if (_hasLoadedCloudIntegrationPreviews)
            {
                return;
            }

            await ReloadCloudIntegrationPreviewsAsync();
        }

        private async Task ReloadCloudIntegrationPreviewsAsync()
        {
            // Returns silently unless the user may publish and the target has a scheduled target.
            // The pattern match both null-checks _detail and binds the Guid.
            if (!CanCurrentUserPublishCloudPreview() || _detail?.Target.ScheduledTargetId is not Guid scheduledTargetId)
            {
                return;
            }

            try
            {
                // The loading flag and a render go out before the network call. The selected image
                // URL is dropped so an old image is not shown while the list is being fetched.
                _isLoadingCloudIntegrationPreviews = true;
                _selectedCloudIntegrationPreviewImageUrl = null;
                _selectedCloudIntegrationPreviewImageRequestId = null;
                await InvokeAsync(StateHasChanged);

                // Asks for up to 100 previews and keeps only those whose status equals
                // "Succeeded", ignoring case. They are ordered newest first by completion time, or
                // by request time when not completed. Example: one completed at 10:00 and one
                // requested at 11:00 with no completion time gives the 11:00 preview first.
                var previews = await CloudStorageService.GetIntegrationPreviewsAsync(scheduledTargetId, null, 100);
                _allCloudIntegrationPreviews.Clear();
                _allCloudIntegrationPreviews.AddRange(previews
                    .Where(p => string.Equals(p.Status, "Succeeded", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.CompletedUtc ?? p.RequestedUtc));

                // Both flags are set before the goal filter runs, so the render it triggers shows
                // the list rather than the loading state. The finally block clears the loading
                // flag again if the fetch threw.
                _hasLoadedCloudIntegrationPreviews = true;
                _isLoadingCloudIntegrationPreviews = false;
                await ApplyCloudIntegrationPreviewGoalFilterAsync();
            }
            catch (Exception ex)
            {
                // A failed fetch never reaches the line that sets
                // _hasLoadedCloudIntegrationPreviews, so the next
                // EnsureCloudIntegrationPreviewsLoadedAsync call tries again.
                _error = ex.Message;
            }
            finally
            {
                _isLoadingCloudIntegrationPreviews = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The selection is dropped before filtering, so
        /// ApplyCloudIntegrationPreviewGoalFilterAsync falls through to the first preview of the
        /// new goal, or to none. Null args give a null goal, which shows all cached previews.
        /// </summary>
        private async Task OnCloudIntegrationGoalChangedAsync(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, CloudIntegrationPreviewGoalOption> args)
        {
            _selectedCloudIntegrationGoalId = args?.Value;
            _selectedCloudIntegrationPreviewId = null;
            _selectedCloudIntegrationPreviewImageUrl = null;
            _selectedCloudIntegrationPreviewImageRequestId = null;
            _isLoadingSelectedCloudIntegrationPreviewImage = false;
            await ApplyCloudIntegrationPreviewGoalFilterAsync();
        }

        /// <summary>
        /// A null args or cleared dropdown gives a null id, and that null is still passed to
        /// QueueSelectedCloudIntegrationPreviewImageLoad.
        /// </summary>
        private async Task OnSelectedCloudIntegrationPreviewChangedAsync(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, IntegrationPreviewDto> args)
        {
            _selectedCloudIntegrationPreviewId = args?.Value;
            QueueSelectedCloudIntegrationPreviewImageLoad(_selectedCloudIntegrationPreviewId);
            await InvokeAsync(StateHasChanged);
        }

        private async Task PublishSelectedCloudIntegrationPreviewAsync()
        {
            // Needs both permission and a selected preview. TitleOverride is sent exactly as
            // entered, including null.
            if (!CanCurrentUserPublishCloudPreview() || !_selectedCloudIntegrationPreviewId.HasValue)
            {
                return;
            }

            try
            {
                _isPublishingCloudIntegrationPreview = true;
                _error = null;
                _success = null;

                await CommunityTargetService.PublishIntegrationPreviewAsync(CommunityTargetId, new PublishIntegrationPreviewToCommunityTargetDto
                {
                    IntegrationPreviewId = _selectedCloudIntegrationPreviewId.Value,
                    SetAsPreferredPreview = _publishCloudIntegrationPreviewAsPreferred,
                    TitleOverride = _cloudIntegrationPreviewTitleOverride,
                });

                // The editor is reset before LoadAsync, so the reloaded page does not show the
                // published preview still selected, while the cached list is kept. _success is set
                // only after LoadAsync completes, so an exception from the reload lands in _error
                // instead.
                ResetCloudIntegrationPreviewEditor(preserveLoadedPreviews: true);
                await LoadAsync();
                _success = "Cloud integration preview added.";
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
            finally
            {
                _isPublishingCloudIntegrationPreview = false;
            }
        }

        /// <summary>
        /// Rebuilds the visible list from the cached list, keeping its newest-first order. If the
        /// selection is still visible it is kept and its image is queued again. Otherwise the first
        /// visible preview becomes selected. Example: goal A holds p1 and p2 while p3 of goal B was
        /// selected, so the selection becomes p1.
        /// </summary>
        private async Task ApplyCloudIntegrationPreviewGoalFilterAsync()
        {
            IEnumerable<IntegrationPreviewDto> filtered = _allCloudIntegrationPreviews;

            if (_selectedCloudIntegrationGoalId.HasValue)
            {
                filtered = filtered.Where(p => p.ImagingGoalId == _selectedCloudIntegrationGoalId.Value);
            }

            _availableCloudIntegrationPreviews = filtered.ToList();

            if (_selectedCloudIntegrationPreviewId.HasValue && _availableCloudIntegrationPreviews.Any(p => p.Id == _selectedCloudIntegrationPreviewId.Value))
            {
                QueueSelectedCloudIntegrationPreviewImageLoad(_selectedCloudIntegrationPreviewId.Value);
                await InvokeAsync(StateHasChanged);
                return;
            }

            _selectedCloudIntegrationPreviewId = _availableCloudIntegrationPreviews.FirstOrDefault()?.Id;
            if (_selectedCloudIntegrationPreviewId.HasValue)
            {
                QueueSelectedCloudIntegrationPreviewImageLoad(_selectedCloudIntegrationPreviewId.Value);
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                // With nothing to select, the image state is cleared directly and this branch
                // requests no render. ReloadCloudIntegrationPreviewsAsync renders in its finally
                // block.
                _selectedCloudIntegrationPreviewImageUrl = null;
                _selectedCloudIntegrationPreviewImageRequestId = null;
                _isLoadingSelectedCloudIntegrationPreviewImage = false;
            }
        }

        private async Task RemoveAstroBinLinkAsync(Guid astroBinLinkId)
        {
            try
            {
                _error = null;
                _success = null;

                // If the link being removed is open in the editor, the editor is reset before the
                // service call. That reset stands even if the removal then fails.
                if (_editingAstroBinLinkId == astroBinLinkId)
                {
                    ResetAstroBinLinkEditor();
                }

                await CommunityTargetService.RemoveAstroBinLinkAsync(astroBinLinkId);
                await LoadAsync();
                _success = "Image link removed.";
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// The service records which link serves as the card preview image, and the page shows the
        /// change only after LoadAsync reloads the detail.
        /// </summary>
        private async Task SetPreferredAstroBinLinkAsync(Guid astroBinLinkId)
        {
            try
            {
                _error = null;
                _success = null;

                await CommunityTargetService.SetPreferredAstroBinLinkAsync(astroBinLinkId);
                await LoadAsync();
                _success = "Card preview image updated.";
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        private async Task OnAstroBinPreviewClickedAsync(CommunityTargetAstroBinLinkDto link)
        {
            // A link with a fullscreen or thumbnail URL opens in the in-page viewer. Without
            // either, the AstroBin URL is opened externally.
            if (!string.IsNullOrWhiteSpace(link.FullscreenImageUrl) || !string.IsNullOrWhiteSpace(link.ThumbnailUrl))
            {
                await OpenAstroBinPreviewFullscreenAsync(link);
                return;
            }

            await OpenExternalUrlAsync(link.AstroBinUrl);
        }

        private async Task OpenAstroBinPreviewFullscreenAsync(CommunityTargetAstroBinLinkDto link)
        {
            // The fullscreen URL is preferred and the thumbnail is used when it is null. If the
            // result is blank the viewer stays closed, and the same title serves as the alt text.
            var url = link.FullscreenImageUrl ?? link.ThumbnailUrl;
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            _astroBinPreviewFullscreenImageUrl = url;
            _astroBinPreviewFullscreenTitle = GetImageWeblinkTitle(link);
            _astroBinPreviewFullscreenAltText = GetImageWeblinkTitle(link);
            _showAstroBinPreviewFullscreen = true;
            // The viewer state is set before the script runs, so the page scroll lock is applied
            // while the viewer is shown.
            await SetAstroBinPreviewFullscreenChromeAsync(true);
        }

        private async Task CloseAstroBinPreviewFullscreenAsync()
        {
            // Closing an already closed viewer sends no script.
            if (!_showAstroBinPreviewFullscreen)
            {
                return;
            }

            CloseAstroBinPreviewFullscreenState();
            await SetAstroBinPreviewFullscreenChromeAsync(false);
        }

        private async Task OnAstroBinPreviewFullscreenClosedAsync()
        {
            // Unlike CloseAstroBinPreviewFullscreenAsync, this runs unconditionally, so the class
            // and overflow reset is sent even when the state was already cleared.
            CloseAstroBinPreviewFullscreenState();
            await SetAstroBinPreviewFullscreenChromeAsync(false);
        }

        private void CloseAstroBinPreviewFullscreenState()
        {
            _showAstroBinPreviewFullscreen = false;
            _astroBinPreviewFullscreenImageUrl = null;
            _astroBinPreviewFullscreenTitle = null;
            _astroBinPreviewFullscreenAltText = null;
        }

        private Task SetAstroBinPreviewFullscreenChromeAsync(bool active)
        {
            // No JS interop is attempted once _isDisposed is set.
            if (_isDisposed)
            {
                return Task.CompletedTask;
            }

            // Activating adds am-card-fullscreen-active to both html and body and sets overflow
            // hidden, which stops the page behind the viewer from scrolling. Deactivating removes
            // the class and sets overflow to an empty string, which drops the inline value.
            var script = active
                ? "document.documentElement.classList.add('am-card-fullscreen-active');document.body.classList.add('am-card-fullscreen-active');document.documentElement.style.overflow='hidden';document.body.style.overflow='hidden';"
                : "document.documentElement.classList.remove('am-card-fullscreen-active');document.body.classList.remove('am-card-fullscreen-active');document.documentElement.style.overflow='';document.body.style.overflow='';";

            return JSRuntime.InvokeVoidAsync("eval", script).AsTask();
        }

        /// <summary>
        /// Blank URLs are ignored. A failed launch is reported through _error with a prefix instead
        /// of being thrown.
        /// </summary>
        private async Task OpenExternalUrlAsync(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            try
            {
                _error = null;
                await UrlLauncherService.OpenUrlAsync(url);
            }
            catch (Exception ex)
            {
                _error = $"Unable to open external link: {ex.Message}";
            }
        }

        private void ToggleSharedCaptureFilters()
        {
            _showSharedCaptureFilters = !_showSharedCaptureFilters;
        }

        /// <summary>
        /// Filters count as active when any of them differs from the defaults set by
        /// ResetSharedCaptureFilters. The status default is the exact lowercase "all", compared
        /// ordinally.
        /// </summary>
        private bool HasActiveSharedCaptureFilters()
            => !string.IsNullOrWhiteSpace(_sharedCaptureSearchText)
               || _sharedCaptureContributorUserId.HasValue
               || !string.Equals(_sharedCaptureStatusFilter, "all", StringComparison.Ordinal)
               || !string.IsNullOrWhiteSpace(_sharedCaptureFilterName)
               || _sharedCapturePanelFilter.HasValue
               || !string.IsNullOrWhiteSpace(_sharedCaptureGradeBandFilter);

        private void ResetSharedCaptureFilters()
        {
            _sharedCaptureSearchText = null;
            _sharedCaptureContributorUserId = null;
            _sharedCaptureStatusFilter = "all";
            _sharedCaptureFilterName = null;
            _sharedCapturePanelFilter = null;
            _sharedCaptureGradeBandFilter = null;
        }

        /// <summary>
        /// Narrows the capture list to one contributor's goal by setting contributor, filter name
        /// and panel, and resets grade and status to their defaults. Search text is left as it is.
        /// The filter name prefers the canonical name, then the raw name, then null for no filter.
        /// Example: canonical "" with FilterName "Ha" gives "Ha". A null PanelNumber clears the
        /// panel filter.
        /// </summary>
        private void ApplySharedCaptureGoalFilter(
            CommunityTargetCollaborationContributionDto contributor,
            CommunityTargetCollaborationContributorGoalDto goal)
        {
            _sharedCaptureContributorUserId = contributor.UserId;
            _sharedCaptureFilterName = string.IsNullOrWhiteSpace(goal.CanonicalFilterName)
                ? string.IsNullOrWhiteSpace(goal.FilterName) ? null : goal.FilterName
                : goal.CanonicalFilterName;
            _sharedCapturePanelFilter = goal.PanelNumber;
            _sharedCaptureGradeBandFilter = null;
            _sharedCaptureStatusFilter = "all";
            _showSharedCaptureFilters = true;
        }

        /// <summary>
        /// Each part of the profile URL is escaped. The query carries the current location and a
        /// label for going back.
        /// </summary>
        private void OpenOwnerProfile(string? ownerUserName)
        {
            if (string.IsNullOrWhiteSpace(ownerUserName))
            {
                return;
            }

            var returnUri = GetCurrentRelativeUri();
            var returnLabel = GetCommunityProfileBackLabel();
            NavigationManager.NavigateTo($"/targets/community/users/{Uri.EscapeDataString(ownerUserName)}?returnUrl={Uri.EscapeDataString(returnUri)}&returnLabel={Uri.EscapeDataString(returnLabel)}");
        }

        private void OpenCommentUserProfile(string? ownerUserName)
        {
            if (string.IsNullOrWhiteSpace(ownerUserName))
            {
                return;
            }

            // Comment profile links return to the comments section, and the label names the target
            // once _detail is loaded.
            var returnUri = GetCurrentRelativeUriWithSection(CommentsSectionId);
            var returnLabel = _detail is null
                ? "Back to target"
                : $"Back to target: {_detail.Target.Name}";
            NavigationManager.NavigateTo($"/targets/community/users/{Uri.EscapeDataString(ownerUserName)}?returnUrl={Uri.EscapeDataString(returnUri)}&returnLabel={Uri.EscapeDataString(returnLabel)}");
        }

        private void OpenContributionUserProfile(string? userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return;
            }

            var returnUri = GetCurrentRelativeUri();
            var returnLabel = _detail is null
                ? "Back to target"
                : $"Back to target: {_detail.Target.Name}";
            NavigationManager.NavigateTo($"/targets/community/users/{Uri.EscapeDataString(userName)}?returnUrl={Uri.EscapeDataString(returnUri)}&returnLabel={Uri.EscapeDataString(returnLabel)}");
        }

        /// <summary>
        /// Builds one option per contributor id, labelled from the first capture in that group:
        /// display name, then user name, then "Unknown user". Options are sorted by label using the
        /// current culture, ignoring case.
        /// </summary>
        private List<SharedCaptureContributorOption> GetSharedCaptureContributorOptions()
        {
            if (_detail?.CollaborationProject?.SharedCaptures is null)
            {
                return new List<SharedCaptureContributorOption>();
            }

            return _detail.CollaborationProject.SharedCaptures
                .GroupBy(c => c.ContributorUserId)
                .Select(g =>
                {
                    var sample = g.First();
                    var label = sample.ContributorDisplayName ?? sample.ContributorUserName ?? "Unknown user";
                    return new SharedCaptureContributorOption(g.Key, label);
                })
                .OrderBy(option => option.Label, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Uses the same canonical-else-raw name that GetVisibleSharedCaptures compares against, so
        /// every option matches some captures. Names that differ only in case collapse to the first
        /// one seen.
        /// </summary>
        private List<string> GetSharedCaptureFilterOptions()
        {
            if (_detail?.CollaborationProject?.SharedCaptures is null)
            {
                return new List<string>();
            }

            return _detail.CollaborationProject.SharedCaptures
                .Select(c => string.IsNullOrWhiteSpace(c.CanonicalFilterName) ? c.FilterName : c.CanonicalFilterName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Select(name => name!)
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private List<int> GetSharedCapturePanelOptions()
        {
            if (_detail?.CollaborationProject?.SharedCaptures is null)
            {
                return new List<int>();
            }

            return _detail.CollaborationProject.SharedCaptures
                .Where(c => c.PanelNumber.HasValue)
                .Select(c => c.PanelNumber!.Value)
                .Distinct()
                .OrderBy(panel => panel)
                .ToList();
        }

        /// <summary>
        /// Grades are normalized before blanks and duplicates are dropped, so option values equal
        /// what GetVisibleSharedCaptures compares. They are ordered by GetGradeSortRank rather than
        /// alphabetically.
        /// </summary>
        private List<string> GetSharedCaptureGradeOptions()
        {
            if (_detail?.CollaborationProject?.SharedCaptures is null)
            {
                return new List<string>();
            }

            return _detail.CollaborationProject.SharedCaptures
                .Select(c => NormalizeGradeBand(c.GradeBand))
                .Where(g => !string.IsNullOrWhiteSpace(g))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(grade => GetGradeSortRank(grade))
                .ToList();
        }

        /// <summary>
        /// Combines every active filter with AND, then orders captures newest first by CapturedAt.
        /// With no project or captures the result is an empty list.
        /// </summary>
        private List<CommunityTargetCollaborationCaptureDto> GetVisibleSharedCaptures()
        {
            IEnumerable<CommunityTargetCollaborationCaptureDto> captures = _detail?.CollaborationProject?.SharedCaptures
                ?? new List<CommunityTargetCollaborationCaptureDto>();

            if (!string.IsNullOrWhiteSpace(_sharedCaptureSearchText))
            {
                // Search text is trimmed and then checked against seven text fields through
                // ContainsIgnoreCase. A capture matches if any one field matches.
                var search = _sharedCaptureSearchText.Trim();
                captures = captures.Where(c =>
                    ContainsIgnoreCase(c.FileName, search) ||
                    ContainsIgnoreCase(c.FilterName, search) ||
                    ContainsIgnoreCase(c.CanonicalFilterName, search) ||
                    ContainsIgnoreCase(c.CameraName, search) ||
                    ContainsIgnoreCase(c.TelescopeName, search) ||
                    ContainsIgnoreCase(c.ContributorDisplayName, search) ||
                    ContainsIgnoreCase(c.ContributorUserName, search));
            }

            if (_sharedCaptureContributorUserId.HasValue)
            {
                captures = captures.Where(c => c.ContributorUserId == _sharedCaptureContributorUserId.Value);
            }

            // Only the exact values "accepted" and "rejected" narrow by status. "all" or any other
            // value keeps both kinds.
            if (string.Equals(_sharedCaptureStatusFilter, "accepted", StringComparison.Ordinal))
            {
                captures = captures.Where(c => c.IsAccepted);
            }
            else if (string.Equals(_sharedCaptureStatusFilter, "rejected", StringComparison.Ordinal))
            {
                captures = captures.Where(c => !c.IsAccepted);
            }

            if (!string.IsNullOrWhiteSpace(_sharedCaptureFilterName))
            {
                captures = captures.Where(c =>
                    string.Equals(
                        string.IsNullOrWhiteSpace(c.CanonicalFilterName) ? c.FilterName : c.CanonicalFilterName,
                        _sharedCaptureFilterName,
                        StringComparison.CurrentCultureIgnoreCase));
            }

            if (_sharedCapturePanelFilter.HasValue)
            {
                captures = captures.Where(c => c.PanelNumber == _sharedCapturePanelFilter.Value);
            }

            if (!string.IsNullOrWhiteSpace(_sharedCaptureGradeBandFilter))
            {
                captures = captures.Where(c =>
                    string.Equals(NormalizeGradeBand(c.GradeBand), _sharedCaptureGradeBandFilter, StringComparison.OrdinalIgnoreCase));
            }

            captures = captures.OrderByDescending(c => c.CapturedAt);
            return captures.ToList();
        }
    }
}
