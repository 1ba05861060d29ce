/*
 * Code-behind for the community target detail page. It turns shared collaboration captures into
 * image-history rows and opens their previews, and it turns grade scores into letter bands. It
 * also handles back navigation and its label, panel toggles and scrolling to a section, and builds
 * the dropdown menus and routes their choices. The rest calls the service for follow settings,
 * visibility, owner settings and the collaboration project, and drives the bookmark, create-target
 * and link-existing-target dialogs. All of these read and write the shared `_detail` snapshot and
 * the page's flag fields. `_pendingCollaborationAssignmentAfterTargetCreate` carries intent across
 * calls: it is set when the create dialog opens, read when a target is created, and cleared when
 * the dialog closes.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Blazor.Model.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Grids;
using System.Net.Http.Json;
using System.Text.Json;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
#region Metadata helpers

    /// <summary>
    /// Maps captures in their input order. Stats carries the capture Id as text so the click
    /// handler can parse it back. HFR uses HfdPixels and falls back to FwhmArcsec only when
    /// HfdPixels is null. TargetName holds the contributor label, not the target name.
    /// </summary>
    private List<ImageHistoryItemDto> BuildSharedCaptureImageHistory(IEnumerable<CommunityTargetCollaborationCaptureDto> captures)
        => captures
            .Select(capture => new ImageHistoryItemDto
            {
                Stats = capture.Id.ToString(),
                ThumbnailBase64 = capture.ThumbnailBase64,
                MicroThumbnailBase64 = capture.MicroThumbnailBase64,
                FileName = capture.FileName,
                CapturedAt = capture.CapturedAt,
                Filter = capture.FilterName,
                ExposureTime = capture.ExposureTimeSeconds,
                HFR = capture.HfdPixels ?? capture.FwhmArcsec,
                DetectedStars = capture.StarCount,
                GradeScore = capture.GradeScore,
                GradeBand = capture.GradeBand,
                Gain = capture.Gain,
                CameraTemp = capture.CameraTemperature,
                Median = capture.MedianAdu,
                GuidingRmsTotal = capture.GuidingRmsArcsec,
                TargetName = GetContributorPrimaryLabel(capture),
                PanelNumber = capture.PanelNumber,
                CameraName = capture.CameraName,
                TelescopeName = capture.TelescopeName,
                IsAccepted = capture.IsAccepted
            })
            .ToList();

    /// <summary>
    /// Finds the clicked capture again from the Id stored in Stats and opens its preview. It does
    /// nothing when Stats is not a Guid or when no capture in the current `_detail` has that Id.
    /// </summary>
    private Task HandleSharedCaptureHistoryClick(ImageHistoryItemDto image)
    {
        // Rows not built by BuildSharedCaptureImageHistory may carry other Stats text, and those
        // clicks are ignored here.
        if (!Guid.TryParse(image.Stats, out var captureId))
        {
            return Task.CompletedTask;
        }

        // The lookup runs against the current `_detail`, so a capture that is no longer in
        // SharedCaptures after a reload will not open.
        var capture = _detail?.CollaborationProject?.SharedCaptures.FirstOrDefault(c => c.Id == captureId);
        if (capture is not null)
        {
            OpenSharedCapturePreview(capture);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Both fields are set together. Closing resets only the visibility flag, so
    /// `_selectedSharedCapture` keeps the last capture until another one is opened.
    /// </summary>
    private void OpenSharedCapturePreview(CommunityTargetCollaborationCaptureDto capture)
    {
        _selectedSharedCapture = capture;
        _showSharedCapturePreview = true;
    }

    private Task OnSharedCapturePreviewClosedAsync()
    {
        _showSharedCapturePreview = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Prefers the full thumbnail and falls back to the micro one. The `??` operator skips only
    /// null, not an empty string, and the result is null when no capture is selected.
    /// </summary>
    private string? GetSelectedSharedCapturePreviewBase64()
        => _selectedSharedCapture?.ThumbnailBase64 ?? _selectedSharedCapture?.MicroThumbnailBase64;

    /// <summary>
    /// True when either thumbnail has non-whitespace text, which lets callers skip captures that
    /// have nothing to show.
    /// </summary>
    private static bool HasSharedCapturePreview(CommunityTargetCollaborationCaptureDto capture)
        => !string.IsNullOrWhiteSpace(capture.ThumbnailBase64) || !string.IsNullOrWhiteSpace(capture.MicroThumbnailBase64);

    /// <summary>
    /// The MIME type is always JPEG. An empty ThumbnailBase64 is used as it is, and two null
    /// thumbnails give a data URI with an empty payload.
    /// </summary>
    private static string GetSharedCaptureThumbnailSrc(CommunityTargetCollaborationCaptureDto capture)
        => $"data:image/jpeg;base64,{capture.ThumbnailBase64 ?? capture.MicroThumbnailBase64}";

    /// <summary>
    /// Performs the contains ignore case operation.
    /// </summary>
    private static bool ContainsIgnoreCase(string? value, string search)
        => !string.IsNullOrWhiteSpace(value) && value.Contains(search, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Performs the normalize grade band operation.
    /// </summary>
    private static string? NormalizeGradeBand(string? gradeBand)
        => string.IsNullOrWhiteSpace(gradeBand) ? null : gradeBand.Trim().ToUpperInvariant();

    /// <summary>
    /// Performs the format average grade operation.
    /// </summary>
    private static string FormatAverageGrade(IReadOnlyCollection<int> gradeScores)
    {
        // An empty collection returns a dash, because Enumerable.Average throws on an empty
        // sequence.
        if (gradeScores.Count == 0)
        {
            return "-";
        }

        var averageScore = gradeScores.Average();
        // Example: scores 92, 85 and 78 average 85.0, which is at least 80 but below 90, so the
        // band is B. Band lower bounds are inclusive.
        var averageBand = GetGradeBandFromAverageScore(averageScore);
        // Produces for example "B 85.0". F1 uses the current culture, so the decimal separator can
        // vary.
        return $"{averageBand} {averageScore:F1}";
    }

    /// <summary>
    /// Gets the grade band from average score.
    /// </summary>
    private static string GetGradeBandFromAverageScore(double averageScore)
        => averageScore switch
        {
            >= 90 => "A",
            >= 80 => "B",
            >= 70 => "C",
            >= 60 => "D",
            _ => "E"
        };

    /// <summary>
    /// Gets the grade sort rank.
    /// </summary>
    private static int GetGradeSortRank(string? gradeBand)
        => NormalizeGradeBand(gradeBand) switch
        {
            "A" => 0,
            "B" => 1,
            "C" => 2,
            "D" => 3,
            "E" => 4,
            _ => 99
        };

    /// <summary>
    /// Gets the current relative URI.
    /// </summary>
    private string GetCurrentRelativeUri()
    {
        // Keeps the path, query and fragment and drops the scheme and host, so the result can be
        // passed on as a local return address.
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        return uri.PathAndQuery + uri.Fragment;
    }

    /// <summary>
    /// Performs the navigate back operation.
    /// </summary>
    private void NavigateBack()
    {
        // ReturnUrl arrives escaped and is decoded once. It is followed only when
        // AstroManagerLinkParser.IsLocalPath accepts the decoded value; otherwise control falls
        // through to the default route.
        if (!string.IsNullOrWhiteSpace(ReturnUrl))
        {
            var decodedReturnUrl = Uri.UnescapeDataString(ReturnUrl);
            if (AstroManagerLinkParser.IsLocalPath(decodedReturnUrl))
            {
                NavigationManager.NavigateTo(decodedReturnUrl, forceLoad: false, replace: false);
                return;
            }
        }

        // Without a local ReturnUrl, back always goes to community search.
        NavigationManager.NavigateTo("/targets/community", forceLoad: false, replace: false);
    }

    /// <summary>
    /// Picks the label in priority order: an explicit ReturnLabel (decoded), then a label inferred
    /// from the ReturnUrl prefix, then "Community Search".
    /// </summary>
    private string GetBackDestinationLabel()
    {
        if (!string.IsNullOrWhiteSpace(ReturnLabel))
        {
            return Uri.UnescapeDataString(ReturnLabel);
        }

        var decodedReturnUrl = string.IsNullOrWhiteSpace(ReturnUrl) ? null : Uri.UnescapeDataString(ReturnUrl);
        // The prefix match ignores case, and return paths under "/messages" are also labelled as
        // the hub.
        if (!string.IsNullOrWhiteSpace(decodedReturnUrl) &&
            (decodedReturnUrl.StartsWith("/targets/community/collaboration", StringComparison.OrdinalIgnoreCase) ||
             decodedReturnUrl.StartsWith("/messages", StringComparison.OrdinalIgnoreCase)))
        {
            return "Collaboration Hub";
        }

        return "Community Search";
    }

    /// <summary>
    /// Gets the current relative URI with section.
    /// </summary>
    private string GetCurrentRelativeUriWithSection(string sectionId)
    {
        // Unlike GetCurrentRelativeUri, this replaces any existing fragment. For example,
        // "/x?y=1#old" with "comments" becomes "/x?y=1#comments".
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        return uri.PathAndQuery + "#" + sectionId;
    }

    /// <summary>
    /// Falls back to a plain "Back" until the detail has loaded.
    /// </summary>
    private string GetCommunityProfileBackLabel()
        => _detail is null
            ? "Back"
            : $"Back to {_detail.Target.Name}";

    private void ToggleCommentsExpanded()
    {
        _commentsExpanded = !_commentsExpanded;
    }

    private void ToggleImagingPlanExpanded()
    {
        _imagingPlanExpanded = !_imagingPlanExpanded;
        // Only expanding can start the collaboration warm-up. Its task is discarded, so the toggle
        // returns without waiting for it.
        if (_imagingPlanExpanded && ShouldWarmCollaborationProject())
        {
            _ = WarmCollaborationAfterInitialRenderAsync();
        }
    }

    /// <summary>
    /// Both states keep the desktop-visible class, so only the mobile view collapses.
    /// </summary>
    private string GetImagingPlanPanelBodyClass()
        => _imagingPlanExpanded
            ? "community-target-detail-panel__body community-target-detail-panel__body--expanded community-target-detail-panel__body--desktop-visible"
            : "community-target-detail-panel__body community-target-detail-panel__body--collapsed-mobile community-target-detail-panel__body--desktop-visible";

    private void ToggleFramingRigExpanded()
    {
        _framingRigExpanded = !_framingRigExpanded;
    }

    private string GetFramingRigPanelBodyClass()
        => _framingRigExpanded
            ? "community-target-detail-panel__body community-target-detail-panel__body--expanded community-target-detail-panel__body--desktop-visible"
            : "community-target-detail-panel__body community-target-detail-panel__body--collapsed-mobile community-target-detail-panel__body--desktop-visible";

    private async Task ScrollToSectionAsync(string sectionId)
    {
        // The comments and weblinks sections live in the Discuss tab. If that tab is inactive, the
        // id is kept in `_pendingSectionScrollId`, the tab is switched and the page re-renders;
        // the scroll itself does not happen in this call.
        if (RequiresDiscussWorkspace(sectionId) && !IsDiscussWorkspaceActive)
        {
            _pendingSectionScrollId = sectionId;
            await SetWorkspaceTabAsync(CommunityTargetDetailWorkspaceTab.Discuss);
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Calls the JavaScript function "scrollToElement" with the element id.
        await JSRuntime.InvokeVoidAsync("scrollToElement", sectionId);
    }

    /// <summary>
    /// Exact, case-sensitive match against the two section ids.
    /// </summary>
    private static bool RequiresDiscussWorkspace(string sectionId)
        => string.Equals(sectionId, CommentsSectionId, StringComparison.Ordinal)
           || string.Equals(sectionId, WeblinksSectionId, StringComparison.Ordinal);

    /// <summary>
    /// Synchronizes the comment navigation state.
    /// </summary>
    private void SyncCommentNavigationState()
    {
        // Clears all pending scroll state first so values from an earlier navigation do not carry
        // over. In modal mode nothing is queued at all.
        _pendingCommentScrollId = null;
        _pendingCommentsSectionScroll = false;
        _pendingSectionScrollId = null;
        if (IsModalMode)
        {
            return;
        }

        // A comment id in the query takes precedence over the URL fragment. It expands comments
        // and queues a scroll to both that comment and the section.
        if (CommentIdQuery.HasValue)
        {
            _commentsExpanded = true;
            _pendingCommentScrollId = CommentIdQuery.Value;
            _pendingCommentsSectionScroll = true;
            return;
        }

        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        // The fragment must equal "#" plus CommentsSectionId exactly. A fragment that differs only
        // in case does not expand the comments.
        if (uri.Fragment.Equals($"#{CommentsSectionId}", StringComparison.Ordinal))
        {
            _commentsExpanded = true;
            _pendingCommentsSectionScroll = true;
        }
    }

    /// <summary>
    /// These ids must match the strings checked in OnAddTargetActionSelected and
    /// OnFramingCompareAddActionSelected.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetAddTargetMenuItems()
    {
        yield return new AmDropdownItem
        {
            Id = "add-to-bookmarks",
            Text = "Add to Bookmarks",
            IconCss = "e-icons e-bookmark"
        };

        yield return new AmDropdownItem
        {
            Id = "add-to-targets",
            Text = "Add to Targets",
            IconCss = "e-icons e-plus"
        };
    }

    /// <summary>
    /// The two alert toggles are always listed, and their labels reflect the current settings. The
    /// owner block is added only when the current user owns the target.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetDetailActionMenuItems()
    {
        yield return new AmDropdownItem
        {
            Id = "toggle-notify-comments",
            Text = GetCommentsNotificationMenuLabel()
        };

        yield return new AmDropdownItem
        {
            Id = "toggle-notify-weblinks",
            Text = GetWeblinksNotificationMenuLabel()
        };

        // The owner block is a separator, a disabled status row, then either a disabled "locked"
        // row or the active visibility toggle.
        if (_detail?.Target.IsOwnedByCurrentUser == true)
        {
            yield return new AmDropdownItem { IsSeparator = true };
            yield return new AmDropdownItem
            {
                Id = "visibility-state",
                Text = GetOwnerVisibilityStatusLabel(),
                Disabled = true
            };

            // When privacy is locked the toggle is replaced by a disabled row, and
            // ToggleDetailVisibilityAsync also refuses to act.
            if (_detail.Target.IsPrivacyLocked)
            {
                yield return new AmDropdownItem
                {
                    Id = "toggle-visibility-locked",
                    Text = "Visibility locked",
                    Disabled = true
                };
            }
            else
            {
                yield return new AmDropdownItem
                {
                    Id = "toggle-visibility",
                    Text = GetOwnerVisibilityToggleLabel()
                };
            }
        }
    }

    /// <summary>
    /// Routes menu ids to actions, and unknown ids are ignored. Each alert toggle flips one flag
    /// and sends the other unchanged.
    /// </summary>
    private async Task HandleDetailActionSelected(string itemId)
    {
        switch (itemId)
        {
            case "jump-comments":
                await ScrollToSectionAsync(CommentsSectionId);
                break;
            case "jump-weblinks":
                await ScrollToSectionAsync(WeblinksSectionId);
                break;
            case "toggle-notify-comments":
                // Example: comments on and links off sends comments off and links still off.
                await SetFollowSettingAsync(
                    notifyComments: !_detail!.MyFollowSettings.NotifyOnNewComments,
                    notifyAstroBin: _detail.MyFollowSettings.NotifyOnNewAstroBinLinks);
                break;
            case "toggle-notify-weblinks":
                await SetFollowSettingAsync(
                    notifyComments: _detail!.MyFollowSettings.NotifyOnNewComments,
                    notifyAstroBin: !_detail.MyFollowSettings.NotifyOnNewAstroBinLinks);
                break;
            case "toggle-visibility":
                await ToggleDetailVisibilityAsync();
                break;
        }
    }

    /// <summary>
    /// Shows "off" when the detail has not loaded.
    /// </summary>
    private string GetCommentsNotificationMenuLabel()
        => _detail?.MyFollowSettings.NotifyOnNewComments == true ? "Comment alerts: on" : "Comment alerts: off";

    private string GetWeblinksNotificationMenuLabel()
        => _detail?.MyFollowSettings.NotifyOnNewAstroBinLinks == true ? "Image link alerts: on" : "Image link alerts: off";

    /// <summary>
    /// Shows the Public label when there is no detail.
    /// </summary>
    private string GetOwnerVisibilityStatusLabel()
        => $"Status: {GetVisibilityLabel(_detail?.Target.VisibilityState ?? CommunityTargetVisibilityState.Public)}";

    /// <summary>
    /// Any state other than Public offers "Make public".
    /// </summary>
    private string GetOwnerVisibilityToggleLabel()
        => _detail?.Target.VisibilityState == CommunityTargetVisibilityState.Public ? "Make private" : "Make public";

    /// <summary>
    /// The local settings are changed before the service call. If the call throws, the changed
    /// values stay in `_detail.MyFollowSettings` and the message goes to `_error`.
    /// </summary>
    private async Task SetFollowSettingAsync(bool notifyComments, bool notifyAstroBin)
    {
        if (_detail is null)
        {
            return;
        }

        try
        {
            _detail.MyFollowSettings.NotifyOnNewComments = notifyComments;
            _detail.MyFollowSettings.NotifyOnNewAstroBinLinks = notifyAstroBin;
            // The service response replaces the settings object, and the target's follow flag is
            // then synced from the returned IsFollowing.
            _detail.MyFollowSettings = await CommunityTargetService.UpsertMyFollowSettingsAsync(CommunityTargetId, _detail.MyFollowSettings);
            _detail.Target.IsFollowedByCurrentUser = _detail.MyFollowSettings.IsFollowing;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task ToggleDetailVisibilityAsync()
    {
        // Only an owner of an unlocked target can change visibility.
        if (_detail?.Target is null || !_detail.Target.IsOwnedByCurrentUser || _detail.Target.IsPrivacyLocked)
        {
            return;
        }

        try
        {
            // A two-way flip: Public becomes Private, and any other state becomes Public.
            var nextVisibilityState = _detail.Target.VisibilityState == CommunityTargetVisibilityState.Public
                ? CommunityTargetVisibilityState.Private
                : CommunityTargetVisibilityState.Public;
            // Without a scheduler link the thrown exception is caught below and shown through
            // `_error`.
            if (_detail.Target.ScheduledTargetId is null)
            {
                throw new InvalidOperationException("This community target is not linked to a scheduler target yet.");
            }
            // The current collaboration mode and description are sent unchanged, so only
            // visibility changes. The returned target replaces `_detail.Target`.
            _detail.Target = await CommunityTargetService.UpsertCommunityTargetByScheduledTargetAsync(_detail.Target.ScheduledTargetId.Value, new CommunityTargetUpsertDto
            {
                VisibilityState = nextVisibilityState,
                CollaborationMode = _detail.Target.CollaborationMode,
                PublicDescriptionOverride = _detail.Target.PublicDescriptionOverride
            });
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Ignored until the detail loads; unknown ids do nothing.
    /// </summary>
    private async Task OnAddTargetActionSelected(string itemId)
    {
        if (_detail is null)
        {
            return;
        }

        if (itemId == "add-to-bookmarks")
        {
            await ShowAddBookmarkDialogAsync();
        }
        else if (itemId == "add-to-targets")
        {
            await ShowAddScheduledTargetDialogAsync();
        }
    }

    private async Task ShowAddBookmarkDialogAsync()
    {
        if (_detail is null || _addBookmarkDialog is null)
        {
            return;
        }

        // The object type falls back to "Community Target" when the search result has none. The
        // visibility flag is set only after the dialog's show call completes.
        var searchResult = BuildTargetSearchResult(_detail.Target);
        await _addBookmarkDialog.ShowForNewCoordinatesAsync(
            searchResult.Name,
            searchResult.RightAscension,
            searchResult.Declination,
            searchResult.ObjectType ?? "Community Target",
            null,
            searchResult);
        _isAddBookmarkDialogVisible = true;
    }

    private async Task ShowAddScheduledTargetDialogAsync()
    {
        if (_detail is null || _createScheduledTargetDialog is null)
        {
            return;
        }

        // Records before the dialog opens whether a created target should be linked to the
        // collaboration. HandleCreatedScheduledTargetAsync reads this flag and
        // HandleCreateScheduledTargetDialogClosedAsync clears it.
        _pendingCollaborationAssignmentAfterTargetCreate = ShouldShowCollaborationSetupAssignment();
        await _createScheduledTargetDialog.ShowAsync(BuildTargetSearchResult(_detail.Target), null, null, null, true, false);
    }

    private async Task ShowLinkExistingCollaborationTargetDialogAsync()
    {
        if (_detail?.CollaborationProject is null)
        {
            return;
        }

        // Resets the dialog state and shows the dialog before loading, so the loading state is
        // visible while the three lookups run one after another.
        _linkExistingCollaborationTargetDialogVisible = true;
        _isLoadingLinkableScheduledTargets = true;
        _isLinkingExistingCollaborationTarget = false;
        _selectedLinkableScheduledTargetId = null;
        _linkExistingCollaborationTargetErrorMessage = null;
        _linkableScheduledTargetOptions.Clear();

        try
        {
            var scheduledTargets = await ScheduledTargetService.GetScheduledTargetsAsync(false);
            var observatoryLookup = await GetLinkableTargetObservatoryLookupAsync();
            var equipmentLookup = await GetLinkableTargetEquipmentLookupAsync();
            var ownerSourceTargetId = _detail.Target.ScheduledTargetId;

            // Leaves out the owner's own source scheduled target, and missing names fall back to
            // placeholders. Example: RA 5.5 and Dec -5.391 give "RA 5.50h • Dec -5.39°"; positive
            // declinations get an explicit "+". Options are sorted by name, then observatory, then
            // equipment.
            _linkableScheduledTargetOptions.AddRange(
                scheduledTargets
                    .Where(target => !ownerSourceTargetId.HasValue || target.Id != ownerSourceTargetId.Value)
                    .Select(target => new CollaborationLinkableTargetOption
                    {
                        ScheduledTargetId = target.Id,
                        ObservatoryId = target.ObservatoryId,
                        EquipmentId = target.EquipmentId,
                        DisplayName = string.IsNullOrWhiteSpace(target.Name) ? "Unnamed target" : target.Name,
                        ObservatoryName = observatoryLookup.GetValueOrDefault(target.ObservatoryId, "Unknown Observatory"),
                        EquipmentName = equipmentLookup.GetValueOrDefault(target.EquipmentId, "Unknown Equipment"),
                        CoordinateSummary = $"RA {target.RightAscension:0.00}h • Dec {target.Declination:+0.00;-0.00;0.00}°",
                        StatusLabel = target.Status.ToString()
                    })
                    .OrderBy(option => option.DisplayName)
                    .ThenBy(option => option.ObservatoryName)
                    .ThenBy(option => option.EquipmentName));

            // Preselects the only option when there is exactly one.
            if (_linkableScheduledTargetOptions.Count == 1)
            {
                _selectedLinkableScheduledTargetId = _linkableScheduledTargetOptions[0].ScheduledTargetId;
            }
        }
        catch (Exception ex)
        {
            // A load failure is shown inside the dialog, not in the page error.
            _linkExistingCollaborationTargetErrorMessage = $"Unable to load scheduled targets: {ex.Message}";
        }
        finally
        {
            _isLoadingLinkableScheduledTargets = false;
        }
    }

    private void CloseLinkExistingCollaborationTargetDialog()
    {
        // Closing is ignored while a link request is in flight, so the dialog state cannot be
        // reset mid-request.
        if (_isLinkingExistingCollaborationTarget)
        {
            return;
        }

        _linkExistingCollaborationTargetDialogVisible = false;
        _selectedLinkableScheduledTargetId = null;
        _linkExistingCollaborationTargetErrorMessage = null;
    }

    private async Task LinkExistingCollaborationTargetAsync()
    {
        if (_detail?.CollaborationProject is null || !_selectedLinkableScheduledTargetId.HasValue)
        {
            return;
        }

        // A selected id that no longer matches a loaded option gives a prompt instead of a
        // request.
        var selectedOption = SelectedLinkableScheduledTargetOption;
        if (selectedOption is null)
        {
            _linkExistingCollaborationTargetErrorMessage = "Select a scheduled target to continue.";
            return;
        }

        // Clears page messages before the request. The in-flight flag blocks
        // CloseLinkExistingCollaborationTargetDialog until the finally block resets it.
        _error = null;
        _success = null;
        _isLinkingExistingCollaborationTarget = true;
        _linkExistingCollaborationTargetErrorMessage = null;

        try
        {
            var updatedProject = await CommunityTargetService.AssignMyCollaborationSchedulerTargetAsync(
                CommunityTargetId,
                new CommunityTargetCollaborationSetupAssignmentDto
                {
                    ScheduledTargetId = selectedOption.ScheduledTargetId,
                    ObservatoryId = selectedOption.ObservatoryId,
                    EquipmentId = selectedOption.EquipmentId
                });

            // The dialog closes only after the project is applied. On failure it stays open and
            // shows the message.
            await ApplyCollaborationProjectAsync(updatedProject);
            _linkExistingCollaborationTargetDialogVisible = false;
            _success = "Existing target linked to the collaboration project.";
        }
        catch (Exception ex)
        {
            _linkExistingCollaborationTargetErrorMessage = ex.Message;
        }
        finally
        {
            _isLinkingExistingCollaborationTarget = false;
        }
    }

    /// <summary>
    /// Uses the same menu ids as the add-target menu, but builds the target from the selected
    /// framing equipment.
    /// </summary>
    private async Task OnFramingCompareAddActionSelected(string itemId)
    {
        if (SelectedFramingCompareEquipment is null)
        {
            return;
        }

        if (itemId == "add-to-bookmarks")
        {
            await ShowAddFramingCompareBookmarkDialogAsync();
        }
        else if (itemId == "add-to-targets")
        {
            await ShowAddFramingCompareScheduledTargetDialogAsync();
        }
    }

    private async Task ShowAddFramingCompareBookmarkDialogAsync()
    {
        if (_detail is null || _addBookmarkDialog is null || SelectedFramingCompareEquipment is null)
        {
            return;
        }

        // The object type falls back to "Community Framing" here.
        var searchResult = await BuildFramingCompareTargetSearchResultAsync(SelectedFramingCompareEquipment);
        await _addBookmarkDialog.ShowForNewCoordinatesAsync(
            searchResult.Name,
            searchResult.RightAscension,
            searchResult.Declination,
            searchResult.ObjectType ?? "Community Framing",
            null,
            searchResult);
        _isAddBookmarkDialogVisible = true;
    }

    private async Task ShowAddFramingCompareScheduledTargetDialogAsync()
    {
        if (_detail is null || _createScheduledTargetDialog is null || SelectedFramingCompareEquipment is null)
        {
            return;
        }

        // An observatory is suggested only when one is the single assigned observatory. Equipment
        // is passed only when an observatory is suggested; for example, equipment assigned to two
        // observatories passes null for both. This path does not set the pending-assignment flag.
        var suggestedObservatoryId = GetSingleAssignedObservatoryId(SelectedFramingCompareEquipment.Id);
        var searchResult = await BuildFramingCompareTargetSearchResultAsync(SelectedFramingCompareEquipment);
        await _createScheduledTargetDialog.ShowAsync(
            searchResult,
            suggestedObservatoryId,
            suggestedObservatoryId.HasValue ? SelectedFramingCompareEquipment.Id : null,
            null,
            false,
            false);
    }

    private void HandleAddBookmarkDialogCancel()
    {
        _isAddBookmarkDialogVisible = false;
    }

    /// <summary>
    /// Links the new target to the project only when the pending flag was set, a project exists,
    /// the user is not the owner and is an accepted partner. Otherwise it reports a plain creation.
    /// </summary>
    private async Task HandleCreatedScheduledTargetAsync(ScheduledTargetDto createdTarget)
    {
        try
        {
            _error = null;
            _success = null;

            if (_pendingCollaborationAssignmentAfterTargetCreate &&
                _detail?.CollaborationProject is not null &&
                !_detail.Target.IsOwnedByCurrentUser &&
                _detail.CollaborationProject.IsAcceptedPartner)
            {
                var updatedProject = await CommunityTargetService.AssignMyCollaborationSchedulerTargetAsync(
                    CommunityTargetId,
                    new CommunityTargetCollaborationSetupAssignmentDto
                    {
                        ScheduledTargetId = createdTarget.Id,
                        ObservatoryId = createdTarget.ObservatoryId,
                        EquipmentId = createdTarget.EquipmentId
                    });

                await ApplyCollaborationProjectAsync(updatedProject);
                _success = "Target created and linked to the collaboration project.";
            }
            else
            {
                _success = "Target created.";
            }
        }
        catch (Exception ex)
        {
            // The target already exists at this point, so any failure is reported as a failed
            // link, not a failed creation.
            _error = $"The target was created, but linking it to this collaboration project failed: {ex.Message}";
        }
    }

    private Task HandleCreateScheduledTargetDialogClosedAsync()
    {
        // Clears the flag so a later creation does not link by mistake.
        _pendingCollaborationAssignmentAfterTargetCreate = false;
        return Task.CompletedTask;
    }

    private async Task SaveOwnerSettingsAsync()
    {
        if (_detail is null)
        {
            return;
        }

        try
        {
            // Sends the owner editor's values, replaces `_detail.Target` with the response, then
            // reloads the whole page state with LoadAsync.
            var updated = new CommunityTargetUpsertDto
            {
                VisibilityState = _ownerVisibilityState,
                CollaborationMode = _ownerCollaborationMode,
                PublicDescriptionOverride = _ownerDescription
            };

            if (_detail.Target.ScheduledTargetId is null)
            {
                throw new InvalidOperationException("This community target is not linked to a scheduler target yet.");
            }
            _detail.Target = await CommunityTargetService.UpsertCommunityTargetByScheduledTargetAsync(_detail.Target.ScheduledTargetId.Value, updated);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task SaveCollaborationProjectAsync()
    {
        if (_detail is null)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            _projectEditorDialogError = null;

            // Visibility is fixed to Community and the three Prefer flags to false, whatever the
            // editor holds. Circle ids are sent only in SelectedCircles mode and invited names
            // only in InvitedOnly mode; otherwise both lists are empty.
            var request = new CommunityTargetCollaborationProjectUpsertDto
            {
                Title = _collaborationProjectEditor.Title,
                Status = _collaborationProjectEditor.Status,
                Visibility = CommunityTargetCollaborationProjectVisibility.Community,
                TargetingMode = _collaborationProjectEditor.TargetingMode,
                Summary = _collaborationProjectEditor.Summary,
                PartnerPreferences = _collaborationProjectEditor.PartnerPreferences,
                PreferSameSetup = false,
                PreferSimilarFieldOfView = false,
                PreferSameFilters = false,
                DesiredPartnerCount = _collaborationProjectEditor.DesiredPartnerCount,
                AllowedCircleIds = _collaborationProjectEditor.TargetingMode == CommunityTargetCollaborationTargetingMode.SelectedCircles
                    ? _selectedAllowedCircleIds.ToList()
                    : [],
                InvitedUserNames = _collaborationProjectEditor.TargetingMode == CommunityTargetCollaborationTargetingMode.InvitedOnly
                    ? ParseInvitedUserNames()
                    : []
            };

            // When validation fails no request is sent, and the dialog shows `_errorMessage` or a
            // generic prompt when that is null.
            if (!ValidateProjectEditorRequest(request))
            {
                _projectEditorDialogError = _errorMessage ?? "Please review the collaboration project settings.";
                return;
            }

            var updatedProject = await CommunityTargetService.UpsertCollaborationProjectAsync(CommunityTargetId, request);
            await ApplyCollaborationProjectAsync(updatedProject);
            _projectEditorDialogError = null;
            _success = "Collaboration project saved.";
        }
        catch (Exception ex)
        {
            // A failure is shown both in the editor dialog and on the page.
            _projectEditorDialogError = ex.Message;
            _error = ex.Message;
        }
    }
    #endregion
}
