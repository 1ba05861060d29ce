/*
 * Prepares framing-compare targets, tracks cloud integration preview images, supplies display
 * helpers for comments and image links, and undoes page changes on disposal. A community target is
 * mapped into a search result with a nested deep-sky object. For framing compare, a per-equipment
 * copy of it takes its centre from the first usable source: the atlas overlay, the atlas centre,
 * the equipment's locked position, then the target itself. Preview images are fetched as bytes and
 * turned into blob object URLs in JavaScript, and each URL is revoked when the image changes,
 * fails or the page is disposed. A shared request id lets a newer selection win over slower, older
 * loads.
 */
using Blazor.Model.ViewModel;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using System.Text.Json;
using System.Text.Json.Serialization;
using Syncfusion.Blazor.DataForm;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    private async Task CopyCommunityTargetLinkAsync()
    {
        try
        {
            // The relative route is turned into a full shareable URL by the link service before it
            // is copied.
            var communityTargetPath = $"/targets/community/{CommunityTargetId}";
            var shareUrl = AstroManagerLinkService.ToAppPreferredWebUrl(communityTargetPath);
            await ClipboardService.SetTextAsync(shareUrl);
            NotificationService.ShowToast(EToastType.Success, "Community target link copied to clipboard.", "Copy Link", 5000);
        }
        catch (Exception ex)
        {
            // A failure to build or copy the link is reported as an error toast with the exception
            // message instead of being thrown.
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Copy Link", 5000);
        }
    }

    /// <summary>
    /// Maps a community target into the search-result shape used for framing. Id is Guid.Empty,
    /// priority is fixed at 50, and a missing position angle becomes 0. Right ascension is copied
    /// unscaled here, while the nested deep-sky object receives it multiplied by 15.
    /// RelevantFilters is copied with ToList, so the result has its own list.
    /// </summary>
    private TargetSearchResult BuildTargetSearchResult(CommunityTargetDto target)
    {
        return new TargetSearchResult
        {
            Id = Guid.Empty,
            Name = target.Name,
            Description = target.Description,
            ObjectType = target.ObjectType,
            Priority = 50,
            MagnitudeV = target.MagnitudeV,
            RightAscension = target.RightAscension,
            Declination = target.Declination,
            SizeMinArcmin = target.SizeMinArcmin,
            SizeMaxArcmin = target.SizeMaxArcmin,
            PA = target.PA ?? 0,
            IsMosaic = target.IsMosaic,
            MosaicPanelsX = target.MosaicPanelsX,
            MosaicPanelsY = target.MosaicPanelsY,
            MosaicUseRotator = target.MosaicUseRotator,
            MosaicOverlapPercent = target.MosaicOverlapPercent,
            RelevantFilters = target.RelevantFilters?.ToList(),
            DeepSkyObject = BuildCommunityDeepSkyObject(target),
            Distance = target.Distance
        };
    }

    /// <summary>
    /// Builds a per-equipment variant of the current target and requires _detail to be loaded. The
    /// name gets the equipment name appended, and the position angle comes from the overlay
    /// rotation. Mosaic values are used only when mosaic is enabled. Otherwise the result is 1x1
    /// with no rotator and 10% overlap. Panel counts are clamped to at least 1, so 0 becomes 1.
    /// </summary>
    private async Task<TargetSearchResult> BuildFramingCompareTargetSearchResultAsync(EquipmentDto equipment)
    {
        var baseTarget = BuildTargetSearchResult(_detail!.Target);
        // Coordinates are resolved separately because the equipment overlay may sit away from the
        // target centre.
        var coordinates = await ResolveFramingCompareCoordinatesAsync(equipment);
        return new TargetSearchResult
        {
            Id = Guid.Empty,
            Name = $"{_detail!.Target.Name} ({equipment.NameOfEquipment})",
            Description = baseTarget.Description,
            ObjectType = baseTarget.ObjectType,
            Priority = baseTarget.Priority,
            MagnitudeV = baseTarget.MagnitudeV,
            RightAscension = coordinates.RightAscension,
            Declination = coordinates.Declination,
            SizeMinArcmin = baseTarget.SizeMinArcmin,
            SizeMaxArcmin = baseTarget.SizeMaxArcmin,
            PA = equipment.OverlayRotationDegrees,
            IsMosaic = equipment.EnableMosaic,
            MosaicPanelsX = equipment.EnableMosaic ? Math.Max(1, equipment.MosaicPanelsX) : 1,
            MosaicPanelsY = equipment.EnableMosaic ? Math.Max(1, equipment.MosaicPanelsY) : 1,
            MosaicUseRotator = equipment.EnableMosaic && equipment.MosaicUseRotator,
            MosaicOverlapPercent = equipment.EnableMosaic ? equipment.MosaicOverlapPercent : 10,
            RelevantFilters = baseTarget.RelevantFilters?.ToList(),
            ObservatoryIds = _planningObservatoryId.HasValue ? [_planningObservatoryId.Value] : [],
            EquipmentIds = [equipment.Id],
            SelectedEquipmentId = equipment.Id,
            DeepSkyObject = baseTarget.DeepSkyObject,
            Distance = baseTarget.Distance
        };
    }

    /// <summary>
    /// Tries sources in a fixed order, and a position of exactly (0, 0) counts as "no value" at
    /// each atlas step. With no atlas present, only the locked position and the target coordinates
    /// are considered.
    /// </summary>
    private async Task<(double RightAscension, double Declination)> ResolveFramingCompareCoordinatesAsync(EquipmentDto equipment)
    {
        if (_framingSkyAtlas != null)
        {
            var overlayCoordinates = await _framingSkyAtlas.GetEquipmentOverlayCoordinatesAsync(equipment.Id);
            // An overlay reported at RA 0 and Dec 0 falls through to the atlas centre.
            if (overlayCoordinates.HasValue && (overlayCoordinates.Value.RightAscension != 0 || overlayCoordinates.Value.Declination != 0))
                return (overlayCoordinates.Value.RightAscension, overlayCoordinates.Value.Declination);

            var currentCenter = await _framingSkyAtlas.GetCurrentCenterCoordinatesAsync();
            if (currentCenter != (0, 0))
                return (currentCenter.RightAscension, currentCenter.Declination);
        }

        // A locked RA of 0 is treated as unlocked. A locked RA is divided by 15 to match the
        // target's unit, so 82.5 becomes 5.5.
        if (equipment.IsPositionLocked && equipment.LockedRA != 0)
            return (equipment.LockedRA / 15.0, equipment.LockedDec);

        return (_detail!.Target.RightAscension, _detail.Target.Declination);
    }

    /// <summary>
    /// Keeps _framingCompareOverlayCoordinates in step with the selected equipment. The value is
    /// cleared when there is no detail or no selection, so nothing stale is drawn.
    /// </summary>
    private async Task RefreshFramingCompareOverlayCoordinatesAsync()
    {
        if (_detail == null || SelectedFramingCompareEquipment == null)
        {
            _framingCompareOverlayCoordinates = null;
            return;
        }

        var coordinates = await ResolveFramingCompareCoordinatesAsync(SelectedFramingCompareEquipment);
        _framingCompareOverlayCoordinates = coordinates;
    }

    /// <summary>
    /// Follows atlas panning only while a selection exists and its position is unlocked, so a
    /// locked overlay keeps its stored position. After disposal the update is dropped. InvokeAsync
    /// runs the re-render on the renderer's synchronization context.
    /// </summary>
    private Task HandleFramingAtlasCenterChangedAsync((double RightAscension, double Declination) coordinates)
    {
        if (_isDisposed || SelectedFramingCompareEquipment == null || SelectedFramingCompareEquipment.IsPositionLocked)
            return Task.CompletedTask;

        _framingCompareOverlayCoordinates = coordinates;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns null only when RA and Dec are both zero and the name is blank. Otherwise it builds
    /// an object whose identifier falls back to the name and whose Id falls back to Guid.Empty. RA
    /// is multiplied by 15, so 5.5 becomes 82.5.
    /// </summary>
    private static DeepSkyObjectDto? BuildCommunityDeepSkyObject(CommunityTargetDto target)
    {
        if (target.RightAscension == 0 && target.Declination == 0 && string.IsNullOrWhiteSpace(target.Name))
            return null;

        return new DeepSkyObjectDto
        {
            Id = target.DeepSkyObjectId ?? Guid.Empty,
            Identifier = target.DeepSkyObjectIdentifier ?? target.Name,
            RightAscension = target.RightAscension * 15,
            Declination = target.Declination,
            MagnitudeV = target.MagnitudeV,
            Distance = target.Distance,
            SizeMinArcmin = target.SizeMinArcmin,
            SizeMaxArcmin = target.SizeMaxArcmin,
            Constellation = target.Constellation
        };
    }

    /// <summary>
    /// Copies the twelve overlay and mosaic fields of the equipment so they can be restored later.
    /// </summary>
    private static EquipmentOverlaySnapshot CreateEquipmentOverlaySnapshot(EquipmentDto equipment)
    {
        return new EquipmentOverlaySnapshot
        {
            ShowAsOverlay = equipment.ShowAsOverlay,
            IsOverlayVisible = equipment.IsOverlayVisible,
            OverlayColor = equipment.OverlayColor,
            OverlayRotationDegrees = equipment.OverlayRotationDegrees,
            IsPositionLocked = equipment.IsPositionLocked,
            LockedRA = equipment.LockedRA,
            LockedDec = equipment.LockedDec,
            EnableMosaic = equipment.EnableMosaic,
            MosaicPanelsX = equipment.MosaicPanelsX,
            MosaicPanelsY = equipment.MosaicPanelsY,
            MosaicOverlapPercent = equipment.MosaicOverlapPercent,
            MosaicUseRotator = equipment.MosaicUseRotator
        };
    }

    /// <summary>
    /// Writes back exactly the fields captured by CreateEquipmentOverlaySnapshot. A field added to
    /// one method must be added to the other, or its change will survive a restore.
    /// </summary>
    private static void ApplyEquipmentOverlaySnapshot(EquipmentDto equipment, EquipmentOverlaySnapshot snapshot)
    {
        equipment.ShowAsOverlay = snapshot.ShowAsOverlay;
        equipment.IsOverlayVisible = snapshot.IsOverlayVisible;
        equipment.OverlayColor = snapshot.OverlayColor;
        equipment.OverlayRotationDegrees = snapshot.OverlayRotationDegrees;
        equipment.IsPositionLocked = snapshot.IsPositionLocked;
        equipment.LockedRA = snapshot.LockedRA;
        equipment.LockedDec = snapshot.LockedDec;
        equipment.EnableMosaic = snapshot.EnableMosaic;
        equipment.MosaicPanelsX = snapshot.MosaicPanelsX;
        equipment.MosaicPanelsY = snapshot.MosaicPanelsY;
        equipment.MosaicOverlapPercent = snapshot.MosaicOverlapPercent;
        equipment.MosaicUseRotator = snapshot.MosaicUseRotator;
    }

    /// <summary>
    /// Sets the disposed flag first, so in-flight image loads and atlas callbacks that check it
    /// stop updating state. Async cleanups are started without awaiting them, while overlay
    /// restores run synchronously.
    /// </summary>
    public void Dispose()
    {
        _isDisposed = true;
        _ = ReleaseSelectedCloudIntegrationPreviewImageUrlAsync();
        if (_showAstroBinPreviewFullscreen)
            _ = SetAstroBinPreviewFullscreenChromeAsync(false);
        _ = RemoveFramingAstroBinOverlayAsync();
        RestoreFramingOverlayState();
        RestoreApplicationFramingOverlayState();
        RestoreApplicationReviewFramingOverlayState();
        RestoreCollaborationFovOverlayState();
        // Puts back the observatory that was selected before planning replaced it.
        if (_planningPreviousSelectedObservatory != null)
            SessionData.SetSelectedObservatory(_planningPreviousSelectedObservatory);
    }

    /// <summary>
    /// Lists enabled imaging goals with their preview counts. Goals without a panel number sort
    /// last because null maps to int.MaxValue, and ties are ordered by filter name. The list is
    /// empty when no detail is loaded.
    /// </summary>
    private IReadOnlyList<CloudIntegrationPreviewGoalOption> CloudIntegrationPreviewGoalOptions =>
        _detail?.ImagingGoals
            .Where(goal => goal.IsEnabled)
            .OrderBy(goal => goal.PanelNumber ?? int.MaxValue)
            .ThenBy(goal => goal.FilterName)
            .Select(goal => new CloudIntegrationPreviewGoalOption
            {
                Id = goal.Id,
                DisplayText = GetCloudIntegrationGoalDisplayText(goal),
                PreviewCount = GetCloudIntegrationPreviewCountForGoal(goal.Id)
            })
            .ToList()
        ?? new List<CloudIntegrationPreviewGoalOption>();
    /// <summary>
    /// Null when nothing is selected or when the selected id is not among the available previews.
    /// </summary>
    private IntegrationPreviewDto? _selectedCloudIntegrationPreview =>
        _selectedCloudIntegrationPreviewId.HasValue
            ? _availableCloudIntegrationPreviews.FirstOrDefault(p => p.Id == _selectedCloudIntegrationPreviewId.Value)
            : null;
    /// <summary>
    /// Goal selection is offered only after a finished load that produced at least one goal option.
    /// </summary>
    private bool CanSelectCloudIntegrationPreviewGoals =>
        _hasLoadedCloudIntegrationPreviews &&
        !_isLoadingCloudIntegrationPreviews &&
        CloudIntegrationPreviewGoalOptions.Count > 0;
    private bool CanSelectCloudIntegrationPreviews =>
        _hasLoadedCloudIntegrationPreviews &&
        !_isLoadingCloudIntegrationPreviews &&
        _availableCloudIntegrationPreviews.Count > 0;
    /// <summary>
    /// Formats the grade as band "A" with score 92 → "A (92)", band only → "A", score only → "92",
    /// neither → "-".
    /// </summary>
    private static string FormatGrade(CommunityTargetCollaborationCaptureDto capture)
    {
        if (!string.IsNullOrWhiteSpace(capture.GradeBand) && capture.GradeScore.HasValue)
            return $"{capture.GradeBand} ({capture.GradeScore.Value})";
        if (!string.IsNullOrWhiteSpace(capture.GradeBand))
            return capture.GradeBand!;
        return capture.GradeScore?.ToString() ?? "-";
    }

    private CommunityTargetCollaborationReviewTargetDto? SelectedReviewTarget =>
        _detail?.CollaborationProject?.ReviewableUsers.FirstOrDefault(u => u.UserId == _selectedReviewUserId);
    /// <summary>
    /// Only a review written by the current user about the selected person counts as existing.
    /// </summary>
    private CommunityTargetCollaborationReviewDto? ExistingReviewForSelectedTarget =>
        _detail?.CollaborationProject?.Reviews.FirstOrDefault(r => r.IsOwnedByCurrentUser && r.ReviewedUserId == _selectedReviewUserId);
    /// <summary>
    /// An owned comment is styled as owned even if it is also reported, because ownership is
    /// checked first.
    /// </summary>
    private static string GetCommentContainerClass(CommunityTargetCommentDto comment)
    {
        if (comment.IsOwnedByCurrentUser)
            return "am-primary-soft-surface rounded-xl border p-4";
        if (comment.IsReportedByCurrentUser)
            return "rounded-xl border border-amber-200 bg-amber-50/60 p-4 dark:border-amber-900 dark:bg-amber-950/10";
        return "rounded-xl border border-gray-200 p-4 dark:border-gray-700";
    }
    /// <summary>
    /// Uses the same priority as top-level comments, with a lighter amber tint and a gray
    /// background for other users' replies.
    /// </summary>
    private static string GetReplyContainerClass(CommunityTargetCommentDto comment)
    {
        if (comment.IsOwnedByCurrentUser)
            return "am-primary-soft-surface rounded-xl border p-4";
        if (comment.IsReportedByCurrentUser)
            return "rounded-xl border border-amber-200 bg-amber-50/40 p-4 dark:border-amber-900 dark:bg-amber-950/10";
        return "rounded-xl border border-gray-200 bg-gray-50/60 p-4 dark:border-gray-700 dark:bg-gray-800/20";
    }
    /// <summary>
    /// Top-level comments are shown newest first, while GetReplies lists a thread oldest first.
    /// </summary>
    private IReadOnlyList<CommunityTargetCommentDto> TopLevelComments =>
        _detail?.Comments
            .Where(c => c.ParentCommentId == null)
            .OrderByDescending(c => c.CreatedAt)
            .ToList()
        ?? new List<CommunityTargetCommentDto>();
    private IReadOnlyList<CommunityTargetCommentDto> GetReplies(Guid parentCommentId) =>
        _detail?.Comments
            .Where(c => c.ParentCommentId == parentCommentId)
            .OrderBy(c => c.CreatedAt)
            .ToList()
        ?? new List<CommunityTargetCommentDto>();
    /// <summary>
    /// Replying to a reply targets that reply's parent, so the answer joins the same top-level
    /// thread.
    /// </summary>
    private static Guid GetReplyTargetCommentId(CommunityTargetCommentDto comment) =>
        comment.ParentCommentId ?? comment.Id;
    /// <summary>
    /// The "D" format gives the hyphenated 36-character GUID, so the element id is stable for a
    /// given comment.
    /// </summary>
    private static string GetCommentElementId(Guid commentId) =>
        $"community-comment-{commentId:D}";
    /// <summary>
    /// Fallback order is the title, then "AstroBin image &lt;id&gt;", then the URL host, then a
    /// generic label.
    /// </summary>
    private static string GetImageWeblinkTitle(CommunityTargetAstroBinLinkDto link)
    {
        if (IsCloudIntegrationPreviewLink(link) && !string.IsNullOrWhiteSpace(link.Title))
            return link.Title!;

        if (!string.IsNullOrWhiteSpace(link.Title))
            return link.Title!;

        if (!string.IsNullOrWhiteSpace(link.AstroBinImageId))
            return $"AstroBin image {link.AstroBinImageId}";

        if (Uri.TryCreate(link.AstroBinUrl, UriKind.Absolute, out var uri))
            return uri.Host;

        return "Open image link";
    }
    private static string GetImageWeblinkSourceLabel(CommunityTargetAstroBinLinkDto link)
    {
        if (IsCloudIntegrationPreviewLink(link))
            return "Cloud Preview";

        if (IsAstroBinLink(link))
            return "AstroBin";

        if (Uri.TryCreate(link.AstroBinUrl, UriKind.Absolute, out var uri))
            return uri.Host.Replace("www.", string.Empty, StringComparison.OrdinalIgnoreCase);

        return "Web link";
    }
    /// <summary>
    /// Generic links say "Open", while AstroBin links and host-labelled links reuse their source
    /// label as the button text.
    /// </summary>
    private static string GetImageWeblinkOpenLabel(CommunityTargetAstroBinLinkDto link)
    {
        if (IsCloudIntegrationPreviewLink(link))
            return "View";

        var sourceLabel = GetImageWeblinkSourceLabel(link);
        return string.Equals(sourceLabel, "Web link", StringComparison.OrdinalIgnoreCase) ? "Open" : sourceLabel;
    }
    /// <summary>
    /// Adds only the values that are present, in a fixed order: origin, likes, comments, views,
    /// then publish date.
    /// </summary>
    private static IReadOnlyList<string> GetImageWeblinkMetaItems(CommunityTargetAstroBinLinkDto link)
    {
        var items = new List<string>();
        if (IsCloudIntegrationPreviewLink(link))
            items.Add("Published from cloud preview");

        if (link.Likes.HasValue)
            items.Add($"{link.Likes.Value} likes");

        if (link.CommentCount.HasValue)
            items.Add($"{link.CommentCount.Value} comments");

        if (link.Views.HasValue)
            items.Add($"{link.Views.Value} views");

        if (link.PublishedAt.HasValue)
            items.Add($"Published {FormatUserDate(link.PublishedAt.Value)}");

        return items;
    }
    /// <summary>
    /// Counts across all previews rather than only the currently available ones, so each goal shows
    /// its full total.
    /// </summary>
    private int GetCloudIntegrationPreviewCountForGoal(Guid imagingGoalId) =>
        _allCloudIntegrationPreviews.Count(preview => preview.ImagingGoalId == imagingGoalId);
    /// <summary>
    /// The request id is stored before the load starts. Any older load still running will then find
    /// a mismatch after its await and discard its result.
    /// </summary>
    private void QueueSelectedCloudIntegrationPreviewImageLoad(Guid? integrationPreviewId)
    {
        _selectedCloudIntegrationPreviewImageRequestId = integrationPreviewId;
        _ = LoadSelectedCloudIntegrationPreviewImageAsync(integrationPreviewId);
    }
    private async Task LoadSelectedCloudIntegrationPreviewImageAsync(Guid? integrationPreviewId)
    {
        // The previous blob URL is revoked before any new one is created, so each selection holds
        // at most one URL.
        await ReleaseSelectedCloudIntegrationPreviewImageUrlAsync();

        if (!integrationPreviewId.HasValue)
        {
            _selectedCloudIntegrationPreviewImageUrl = null;
            _isLoadingSelectedCloudIntegrationPreviewImage = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        var requestId = integrationPreviewId.Value;
        _selectedCloudIntegrationPreviewImageUrl = null;
        _isLoadingSelectedCloudIntegrationPreviewImage = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            var image = await CloudStorageService.GetIntegrationPreviewImageAsync(requestId);
            // Drops the response if the page was disposed or the user picked another preview while
            // the fetch was running.
            if (_isDisposed || _selectedCloudIntegrationPreviewImageRequestId != requestId)
                return;

            // A missing or empty image ends loading with no URL, which leaves the empty state in
            // view.
            if (image == null || image.Content.Length == 0)
            {
                _isLoadingSelectedCloudIntegrationPreviewImage = false;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // The bytes are wrapped into a browser object URL. It stays alive until
            // ReleaseSelectedCloudIntegrationPreviewImageUrlAsync revokes it.
            var objectUrl = await JSRuntime.InvokeAsync<string>("astroManager.createObjectUrlFromBytes", image.Content, image.ContentType);
            _selectedCloudIntegrationPreviewImageUrl = objectUrl;
            _isLoadingSelectedCloudIntegrationPreviewImage = false;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Errors are shown only for the current request, so a failed stale load cannot
            // overwrite a newer preview.
            if (_selectedCloudIntegrationPreviewImageRequestId == requestId)
            {
                _selectedCloudIntegrationPreviewImageUrl = null;
                _isLoadingSelectedCloudIntegrationPreviewImage = false;
                _error = ex.Message;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
    /// <summary>
    /// Clears the field before revoking, so the UI stops using the URL at once. Only "blob:" URLs
    /// are passed to the revoke call. A failure to revoke is ignored, so callers always continue.
    /// </summary>
    private async Task ReleaseSelectedCloudIntegrationPreviewImageUrlAsync()
    {
        var currentUrl = _selectedCloudIntegrationPreviewImageUrl;
        _selectedCloudIntegrationPreviewImageUrl = null;

        if (string.IsNullOrWhiteSpace(currentUrl) || !currentUrl.StartsWith("blob:", StringComparison.OrdinalIgnoreCase))
            return;

        try
        {
            await JSRuntime.InvokeVoidAsync("astroManager.revokeObjectUrl", currentUrl);
        }
        catch
        {
        }
    }
    /// <summary>
    /// Clears the loading flag once the image reports that it has loaded.
    /// </summary>
    private Task OnCloudIntegrationPreviewImageLoaded()
    {
        _isLoadingSelectedCloudIntegrationPreviewImage = false;
        return InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// On a failed image, the blob URL is revoked and the field cleared, so the broken image is no
    /// longer referenced.
    /// </summary>
    private async Task OnCloudIntegrationPreviewImageFailed()
    {
        await ReleaseSelectedCloudIntegrationPreviewImageUrlAsync();
        _isLoadingSelectedCloudIntegrationPreviewImage = false;
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// The message depends on whether an imaging goal filter is applied.
    /// </summary>
    private string GetCloudIntegrationPreviewEmptyStateText()
    {
        if (!_selectedCloudIntegrationGoalId.HasValue)
            return "No completed integration previews are available for this target yet.";

        return "No completed integration previews are available for the selected imaging goal yet.";
    }
    /// <summary>
    /// Goals with no previews are dimmed, and a null option is dimmed too because the null
    /// comparison is false.
    /// </summary>
    private static string GetCloudIntegrationGoalOptionClass(CloudIntegrationPreviewGoalOption option)
    {
        const string baseClass = "flex items-center justify-between gap-3 py-1 text-sm";
        return option?.PreviewCount > 0
            ? $"{baseClass} text-slate-900 dark:text-slate-100"
            : $"{baseClass} text-slate-400 dark:text-slate-500";
    }
    /// <summary>
    /// Pluralises the count, for example "Ha · 1 preview" or "Ha · 3 previews".
    /// </summary>
    private static string GetCloudIntegrationGoalSelectedText(CloudIntegrationPreviewGoalOption option) =>
        $"{option.DisplayText} · {option.PreviewCount} preview{(option.PreviewCount == 1 ? string.Empty : "s")}";
}
