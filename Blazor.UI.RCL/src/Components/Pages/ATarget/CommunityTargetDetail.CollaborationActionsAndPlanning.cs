/*
 * Drives the collaboration, follow-settings and planning parts of a community target's detail
 * page. Every handler works on the shared `_detail` snapshot and reports its outcome through
 * `_error` and `_success`. Server changes are refreshed in one of two ways: a full `LoadAsync`
 * reload, or re-fetching only the collaboration project and passing it to
 * `ApplyCollaborationProjectAsync`. Each dialog uses a pair of flags: a show flag and an open
 * flag, and the JS `closeDialog` call runs only while the open flag is set. Planning first
 * resolves the user's observatories once, then calculates imaging possibilities for the chosen
 * observatory over a one-year window.
 */
using System.Text.Json;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO;
using Shared.Model.DTO.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Returns without showing anything when the detail has not been loaded yet.
    /// </summary>
    private void OpenProjectEditorDialog()
    {
        if (_detail is null)
        {
            return;
        }

        if (_detail.Target.IsOwnedByCurrentUser)
        {
            // Started without awaiting, so the dialog appears at once while the owner's circles
            // load in the background, and any exception from that task is not caught here.
            _ = EnsureOwnedCollaborationCirclesLoadedAsync();
        }

        _showProjectEditorDialog = true;
        // Opening sets only the show flag and clears the open flag, so a close before the open
        // flag is set again skips the JS `closeDialog` call.
        _isProjectEditorDialogOpen = false;
        _projectEditorDialogError = null;
        _projectInviteSuggestions.Clear();
        _projectInviteUserName = null;
        _error = null;
    }

    private void OpenProjectInviteDialog()
    {
        // An invite is sent against the project Id, so the dialog is refused until a project
        // exists on the detail.
        if (_detail?.CollaborationProject is null)
        {
            _error = "Save the collaboration project before inviting users.";
            return;
        }

        _showProjectInviteDialog = true;
        _isProjectInviteDialogOpen = false;
        _projectInviteSuggestions.Clear();
        _projectInviteUserName = null;
        _error = null;
    }

    private async Task CloseProjectEditorDialogAsync()
    {
        // The JS `closeDialog` call is skipped unless the open flag says the dialog is open; the
        // component flags are reset in either case.
        if (_isProjectEditorDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("closeDialog", _projectEditorDialogRef);
        }

        _showProjectEditorDialog = false;
        _isProjectEditorDialogOpen = false;
        _projectEditorDialogError = null;
        _projectInviteSuggestions.Clear();
        _projectInviteUserName = null;
    }

    private async Task CloseProjectInviteDialogAsync()
    {
        if (_isProjectInviteDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("closeDialog", _projectInviteDialogRef);
        }

        _showProjectInviteDialog = false;
        _isProjectInviteDialogOpen = false;
        // Also clears the share guard, so a close during a copy lets the next share attempt go
        // ahead.
        _isSharingProjectInviteLink = false;
        _projectInviteSuggestions.Clear();
        _projectInviteUserName = null;
    }

    private async Task SaveCollaborationProjectFromDialogAsync()
    {
        // `SaveCollaborationProjectAsync` reports failure through `_projectEditorDialogError`, so
        // the dialog stays open to show that error and closes only when the error is empty.
        await SaveCollaborationProjectAsync();

        if (string.IsNullOrWhiteSpace(_projectEditorDialogError))
        {
            await CloseProjectEditorDialogAsync();
        }
    }

    /// <summary>
    /// Type-ahead for invite recipients: the raw input is kept as typed, only normalized queries of
    /// at least two characters are searched, and at most 8 suggestions are requested.
    /// </summary>
    private async Task OnProjectInviteInputAsync(ChangeEventArgs args)
    {
        _projectInviteUserName = args.Value?.ToString();
        var normalizedQuery = NormalizeRecipientSearchQuery(_projectInviteUserName);

        // A query that normalizes to empty or to a single character clears the suggestions without
        // calling the service.
        if (string.IsNullOrWhiteSpace(normalizedQuery) || normalizedQuery.Length < 2)
        {
            _projectInviteSuggestions.Clear();
            return;
        }

        var expectedQuery = normalizedQuery;
        var suggestions = await CommunityTargetService.SearchPublicCommunityUsersAsync(expectedQuery, 8);

        // The user may keep typing while the search runs, so the response is dropped unless the
        // current input still normalizes to the same query it was requested for; this stops an
        // older, slower result from replacing newer suggestions.
        if (!string.Equals(expectedQuery, NormalizeRecipientSearchQuery(_projectInviteUserName), StringComparison.Ordinal))
        {
            return;
        }

        _projectInviteSuggestions = suggestions.ToList();
    }

    private void ApplyProjectInviteSuggestion(CommunityPublicUserLookupDto suggestion)
    {
        // Stored with a leading "@"; `InviteUserToProjectAsync` normalizes the name again before
        // sending it.
        _projectInviteUserName = $"@{suggestion.UserName}";
        _projectInviteSuggestions.Clear();
    }

    private async Task InviteUserToProjectAsync()
    {
        if (_detail?.CollaborationProject is null)
        {
            _error = "Save the collaboration project before inviting users.";
            return;
        }

        // Whitespace-only or unnormalizable input is rejected before any service call.
        var userName = NormalizeRecipientUserName(_projectInviteUserName);

        if (string.IsNullOrWhiteSpace(userName))
        {
            _error = "Public username is required.";
            return;
        }

        try
        {
            _error = null;
            _success = null;

            var updatedProject = await CommunityTargetService.InviteUserToCollaborationProjectAsync(
                _detail.CollaborationProject.Id,
                new CommunityTargetCollaborationProjectInviteDto
                {
                    UserName = userName
                });

            // A null result is turned into an exception so that it goes through the same catch
            // path that sets `_error`.
            if (updatedProject is null)
            {
                throw new InvalidOperationException("Collaboration project invite failed.");
            }

            _detail.CollaborationProject = updatedProject;
            // Keeps the editor state in line with the project copy the server just returned.
            SyncCollaborationEditors();
            _projectInviteUserName = null;
            _projectInviteSuggestions.Clear();
            await CloseProjectInviteDialogAsync();
            // Set after the dialog closes and uses the normalized name, so the message shows
            // exactly what was sent.
            _success = $"Invite sent to @{userName}.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Escapes twice: the trimmed code is escaped into the invite route, then the whole route is
    /// escaped as the `route` query value. For example, code "ab c" gives route
    /// "/targets/community/project/invite/ab%20c", which becomes
    /// "/open?route=%2Ftargets%2Fcommunity%2Fproject%2Finvite%2Fab%2520c".
    /// </summary>
    private string GetProjectInviteLink()
    {
        var inviteCode = _detail?.CollaborationProject?.InviteCode;
        if (string.IsNullOrWhiteSpace(inviteCode))
        {
            // An empty string means "no link"; `ShareProjectInviteLinkAsync` checks for it.
            return string.Empty;
        }

        var inviteRoute = $"/targets/community/project/invite/{Uri.EscapeDataString(inviteCode.Trim())}";
        return AstroManagerLinkService.ToPublicShareUrl($"/open?route={Uri.EscapeDataString(inviteRoute)}");
    }

    private async Task ShareProjectInviteLinkAsync()
    {
        // Re-entry guard, so repeated clicks while a copy is running do not start a second
        // clipboard call.
        if (_isSharingProjectInviteLink)
        {
            return;
        }

        var inviteLink = GetProjectInviteLink();

        if (string.IsNullOrWhiteSpace(inviteLink) || _detail?.CollaborationProject is null)
        {
            _error = "Project invite link is not available yet.";
            return;
        }

        try
        {
            _isSharingProjectInviteLink = true;

            // The JS helper returns an object with optional `success`, `method` and `error`
            // properties; a missing `success` property counts as not copied.
            var copyResult = await JSRuntime.InvokeAsync<JsonElement>("copyTextToClipboard", inviteLink);
            var copied = copyResult.TryGetProperty("success", out var copiedElement) && copiedElement.GetBoolean();
            var method = copyResult.TryGetProperty("method", out var methodElement)
                ? methodElement.GetString()
                : null;
            var copyError = copyResult.TryGetProperty("error", out var errorElement)
                ? errorElement.GetString()
                : null;

            if (!copied)
            {
                // Uses the script's own error text when it has one, otherwise a generic message.
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(copyError)
                    ? "Unable to copy invite link."
                    : copyError);
            }

            await CloseProjectInviteDialogAsync();
            _error = null;
            // Only the "clipboard" and "execCommand" methods (any case) are reported as copied;
            // any other or missing method gets the neutral "ready" message.
            _success = string.Equals(method, "clipboard", StringComparison.OrdinalIgnoreCase)
                || string.Equals(method, "execCommand", StringComparison.OrdinalIgnoreCase)
                ? "Project invite link copied to clipboard."
                : "Project invite link ready.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            // Reset in finally so the guard cannot stay stuck after a failed copy.
            _isSharingProjectInviteLink = false;
        }
    }

    private async Task ApplyToCollaborationAsync()
    {
        if (_detail?.CollaborationProject is null)
        {
            return;
        }

        if (!CanSubmitCollaborationApplication())
        {
            // The error text assumes a missing message first; with a message present, the failure
            // is attributed to client selection.
            _error = string.IsNullOrWhiteSpace(_collaborationApplicationEditor.Message)
                ? "Add a short application message first."
                : "Select one of your configured clients before applying.";
            return;
        }

        try
        {
            if (_detail is not null)
            {
                // Fills the coordinates from the target only where the editor has none, so values
                // the user set are kept.
                _collaborationApplicationEditor.RightAscension ??= _detail.Target.RightAscension;
                _collaborationApplicationEditor.Declination ??= _detail.Target.Declination;
            }

            await CommunityTargetService.ApplyToCollaborationProjectAsync(CommunityTargetId, _collaborationApplicationEditor);
            // Resets the editor and the framing-preview UI state after a successful submit, then
            // reloads the whole page.
            _collaborationApplicationEditor = new CommunityTargetCollaborationApplicationUpsertDto();
            _applicationFramingOverlayFollowsPan = false;
            _applicationPreviewRigExpanded = false;
            _applicationFramingPaSliderValue = 0;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task RespondToProjectInviteAsync(bool accept)
    {
        if (_detail?.CollaborationProject is null)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            var project = await CommunityTargetService.RespondToCollaborationProjectInviteAsync(
                _detail.CollaborationProject.Id,
                new CommunityTargetCollaborationProjectInviteDecisionDto
                {
                    Accept = accept
                });
            // The returned project is applied directly rather than reloading the whole page.
            await ApplyCollaborationProjectAsync(project);
            _success = accept ? "Project invite accepted." : "Project invite declined.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task WithdrawCollaborationApplicationAsync(Guid applicationId)
    {
        try
        {
            await CommunityTargetService.WithdrawMyCollaborationApplicationAsync(applicationId);
            // A full reload, so application lists and counts reflect the withdrawal.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task DecideCollaborationApplicationAsync(Guid applicationId, CommunityTargetCollaborationApplicationStatus status)
    {
        try
        {
            // The chosen status is sent as-is; the server decides which transitions are allowed.
            await CommunityTargetService.DecideCollaborationApplicationAsync(
                applicationId,
                new CommunityTargetCollaborationApplicationDecisionDto { Status = status });
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task AddTrustedCollaboratorAsync(Guid applicationId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.AddTrustedCollaboratorAsync(applicationId);
            // The project is re-fetched by target Id after the change and applied in place instead
            // of reloading the page.
            if (_detail is not null)
            {
                var project = await CommunityTargetService.GetCollaborationProjectByCommunityTargetIdAsync(_detail.Target.Id);
                await ApplyCollaborationProjectAsync(project);
            }

            _success = "Trusted collaborator added.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task RemoveTrustedCollaboratorAsync(Guid collaboratorUserId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.RemoveTrustedCollaboratorAsync(collaboratorUserId);
            if (_detail is not null)
            {
                var project = await CommunityTargetService.GetCollaborationProjectByCommunityTargetIdAsync(_detail.Target.Id);
                await ApplyCollaborationProjectAsync(project);
            }

            _success = "Trusted collaborator removed.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task SaveCollaborationReviewAsync()
    {
        // Does nothing until a project exists and a reviewed user is selected; `Guid.Empty` stands
        // for no selection.
        if (_detail?.CollaborationProject is null || _selectedReviewUserId == Guid.Empty)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            // `WouldCollaborateAgain` and `IsVisible` are always sent as true; only the rating and
            // the note come from the UI.
            await CommunityTargetService.UpsertCollaborationReviewAsync(
                _detail.CollaborationProject.Id,
                new CommunityTargetCollaborationReviewUpsertDto
                {
                    ReviewedUserId = _selectedReviewUserId,
                    CollaborationRating = _collaborationReviewRating,
                    WouldCollaborateAgain = true,
                    ReviewNote = _collaborationReviewNote,
                    IsVisible = true
                });
            _collaborationReviewNote = null;
            // Clears the note and closes the inline partner editor before the project is
            // re-fetched.
            _activePartnerReviewUserId = null;
            _success = "Collaboration review saved.";
            var project = await CommunityTargetService.GetCollaborationProjectByCommunityTargetIdAsync(_detail.Target.Id);
            await ApplyCollaborationProjectAsync(project);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task ReportCollaborationReviewAsync(Guid reviewId)
    {
        try
        {
            _error = null;
            _success = null;
            // Every report is sent with reason `Other`; the UI collects no reason.
            await CommunityTargetService.ReportCollaborationReviewAsync(reviewId, new CommunityTargetCollaborationReviewReportCreateDto
            {
                Reason = CommunityTargetCollaborationReviewReportReason.Other
            });
            if (_detail is not null)
            {
                var project = await CommunityTargetService.GetCollaborationProjectByCommunityTargetIdAsync(_detail.Target.Id);
                await ApplyCollaborationProjectAsync(project);
            }
            _success = "Review reported.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private void ToggleContributionSummaryExpanded()
    {
        _contributionSummaryExpanded = !_contributionSummaryExpanded;
    }

    private void ToggleApplicationsAndPartnersExpanded()
    {
        _applicationsAndPartnersExpanded = !_applicationsAndPartnersExpanded;
    }

    private void SetCollaborationReviewRating(int rating)
    {
        // Keeps the rating within 1–5: 0 becomes 1 and 7 becomes 5.
        _collaborationReviewRating = Math.Clamp(rating, 1, 5);
    }

    private void ToggleSharedCapturesExpanded()
    {
        _sharedCapturesExpanded = !_sharedCapturesExpanded;
    }

    private bool CanReviewCollaborationPartner(CommunityTargetCollaborationApplicationDto application)
    {
        // Requires an Accepted application and the applicant being listed in `ReviewableUsers`;
        // the `== true` comparison turns a missing project into false.
        return application.Status == CommunityTargetCollaborationApplicationStatus.Accepted
            && _detail?.CollaborationProject?.ReviewableUsers.Any(u => u.UserId == application.ApplicantUserId) == true;
    }

    private void TogglePartnerReviewEditor(Guid reviewedUserId)
    {
        // Clicking the same partner again closes the editor. Another partner primes the editor
        // first and then opens it, so only one partner editor is open at a time.
        if (_activePartnerReviewUserId == reviewedUserId)
        {
            _activePartnerReviewUserId = null;
            return;
        }

        PrimeReviewEditor(reviewedUserId);
        _activePartnerReviewUserId = reviewedUserId;
    }

    private bool IsPartnerReviewEditorOpen(Guid reviewedUserId)
    {
        return _activePartnerReviewUserId == reviewedUserId;
    }

    private CommunityTargetCollaborationReviewDto? ExistingReviewForUser(Guid reviewedUserId)
    {
        // Only a review written by the current user counts, so other people's reviews of the same
        // partner are ignored.
        return _detail?.CollaborationProject?.Reviews
            .FirstOrDefault(r => r.IsOwnedByCurrentUser && r.ReviewedUserId == reviewedUserId);
    }

    private async Task AssignCollaborationSetupAsync()
    {
        await ShowAddScheduledTargetDialogAsync();
    }

    private async Task OnNotifyCommentsChanged(ChangeEventArgs args)
    {
        if (_detail is null)
        {
            return;
        }

        // The flag is changed on the local settings object before saving, and the whole object is
        // then upserted.
        _detail.MyFollowSettings.NotifyOnNewComments = ParseBool(args.Value);
        await SaveFollowSettingsAsync();
    }

    private async Task OnNotifyAstroBinChanged(ChangeEventArgs args)
    {
        if (_detail is null)
        {
            return;
        }

        _detail.MyFollowSettings.NotifyOnNewAstroBinLinks = ParseBool(args.Value);
        await SaveFollowSettingsAsync();
    }

    private async Task SaveFollowSettingsAsync()
    {
        if (_detail is null)
        {
            return;
        }

        try
        {
            // The settings the server returns replace the local copy, and its `IsFollowing` value
            // is mirrored onto the target before the full reload.
            _detail.MyFollowSettings = await CommunityTargetService.UpsertMyFollowSettingsAsync(
                CommunityTargetId,
                _detail.MyFollowSettings);
            _detail.Target.IsFollowedByCurrentUser = _detail.MyFollowSettings.IsFollowing;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private void ToggleReplyEditor(Guid commentId)
    {
        // Toggling the open comment closes its editor. Mention suggestions are cleared in both
        // branches so they never carry over between comments.
        if (_activeReplyCommentId == commentId)
        {
            _activeReplyCommentId = null;
            ClearMentionSuggestions();
            return;
        }

        _activeReplyCommentId = commentId;
        ClearMentionSuggestions();
        // Any existing draft is kept, so reopening a reply editor restores the text typed earlier.
        if (!_replyDrafts.ContainsKey(commentId))
        {
            _replyDrafts[commentId] = string.Empty;
        }
    }

    private static bool ParseBool(object? value)
        => value is true;

    private void ToggleFollowSettings()
    {
        _followSettingsExpanded = !_followSettingsExpanded;
    }

    private async Task ToggleCollaborationSettingsAsync()
    {
        _collaborationSettingsExpanded = !_collaborationSettingsExpanded;

        // The collaboration section is loaded on first expand, not on collapse.
        if (_collaborationSettingsExpanded)
        {
            await EnsureCollaborationSectionLoadedAsync();
        }
    }

    private async Task EnsureCollaborationSectionLoadedAsync()
    {
        // Skips the load if it was already loaded, if no detail exists yet, or if a load is
        // running, so repeated toggles do not start parallel requests.
        if (_hasLoadedCollaborationSection || _detail is null || _isCollaborationLoading)
        {
            return;
        }

        try
        {
            _isCollaborationLoading = true;
            // Renders the loading state before the request is awaited.
            await InvokeAsync(StateHasChanged);
            var project = await CommunityTargetService.GetCollaborationProjectByCommunityTargetIdAsync(CommunityTargetId);
            await ApplyCollaborationProjectAsync(project);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isCollaborationLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task EnsurePlanningContextAsync(bool loadImagingPossibilities = true)
    {
        // Returns at once after disposal and while a resolve is already running.
        if (_isDisposed || _isPlanningContextLoading)
        {
            return;
        }

        if (_hasResolvedPlanningContext)
        {
            // Once the context is resolved, later calls only fill in missing imaging
            // possibilities; the observatory list is not fetched again.
            if (loadImagingPossibilities &&
                _planningImagingPossibilities is null &&
                _planningObservatoryId.HasValue &&
                PlanningDeepSkyObject is not null)
            {
                await LoadPlanningImagingPossibilitiesAsync();
            }

            return;
        }

        try
        {
            _isPlanningContextLoading = true;
            await InvokeAsync(StateHasChanged);
            // Yields so the loading render can happen before the observatory request starts.
            await Task.Yield();

            // Remembers the session's observatory only the first time, before this method
            // overwrites the session selection.
            _planningPreviousSelectedObservatory ??= SessionData.SelectedObservatory;
            var allObservatories = await ObservatoryService.GetUserObservatoriesAsync();
            if (_isDisposed)
            {
                return;
            }

            // Default observatories come first, then by name, which sets the order in the picker.
            _planningObservatories = allObservatories
                .OrderByDescending(o => o.IsDefault)
                .ThenBy(o => o.Name)
                .ToList();

            // Always default to the user's default observatory if one exists.
            if (_planningObservatories.Count > 0)
            {
                // The user's default observatory is picked if there is one, otherwise the first in
                // the sorted list. For example, [Beta (default), Alpha] selects Beta.
                _planningObservatoryId = _planningObservatories.FirstOrDefault(o => o.IsDefault)?.Id
                    ?? _planningObservatories[0].Id;
            }

            if (SelectedPlanningObservatory is not null)
            {
                // Pushes the planning choice into the shared session selection.
                SessionData.SetSelectedObservatory(SelectedPlanningObservatory);
            }

            if (loadImagingPossibilities && _planningObservatoryId.HasValue && PlanningDeepSkyObject is not null)
            {
                await LoadPlanningImagingPossibilitiesAsync();
            }
        }
        catch (Exception ex)
        {
            _error = $"Unable to load planning observatories: {ex.Message}";
        }
        finally
        {
            _isPlanningContextLoading = false;
            // Marked resolved even after a failure, so this method does not retry loading
            // observatories later.
            _hasResolvedPlanningContext = true;
            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    private async Task OnPlanningObservatoryChanged(ChangeEventArgs args)
    {
        // A value that does not parse as a Guid is ignored and the current selection stays.
        if (Guid.TryParse(args.Value?.ToString(), out var id))
        {
            _planningObservatoryId = id;
            // Old results are cleared before recalculating, so results for the previous
            // observatory are never shown under the new one.
            _planningImagingPossibilities = null;

            if (SelectedPlanningObservatory is not null)
            {
                SessionData.SetSelectedObservatory(SelectedPlanningObservatory);
            }

            await LoadPlanningImagingPossibilitiesAsync();
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task LoadPlanningImagingPossibilitiesAsync()
    {
        if (_isDisposed || _detail is null || PlanningDeepSkyObject is null || SelectedPlanningObservatory is null)
        {
            return;
        }

        try
        {
            _isPlanningImagingLoading = true;
            await InvokeAsync(StateHasChanged);
            await Task.Yield();

            var currentYear = DateTime.Now.Year;
            var currentMonth = DateTime.Now.Month;
            // The window starts on day 1 of the current local month and runs for one year; on any
            // day in month M it spans day 1 of M to day 1 of M one year later.
            var rangeStart = new DateTime(currentYear, currentMonth, 1);
            var rangeEnd = rangeStart.AddYears(1);
            // Records which observatory this calculation is for, so a result can be checked after
            // the await.
            var requestedObservatoryId = _planningObservatoryId;
            var possibilities = await ImagingPossibilitiesExecutionService.CalculateAsync(
                new ImagingPossibilitiesCalculationRequest(
                    PlanningDeepSkyObject,
                    SelectedPlanningObservatory,
                    rangeStart,
                    rangeEnd,
                    GetPlanningFilterAssignments(_detail.Target.RelevantFilters),
                    SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>(),
                    GetPlanningMoonProfilesIncludingUnmapped()),
                CancellationToken.None);
            // If the user picked another observatory during the calculation, this result is
            // dropped; finally still clears the loading flag.
            if (requestedObservatoryId != _planningObservatoryId)
            {
                return;
            }

            _planningImagingPossibilities = possibilities;

            if (_isDisposed)
            {
                return;
            }
        }
        catch (Exception ex)
        {
            _error = $"Unable to calculate imaging possibilities: {ex.Message}";
        }
        finally
        {
            _isPlanningImagingLoading = false;
            if (!_isDisposed)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    private Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto> GetPlanningFilterAssignments(List<ECameraFilter> relevantFilters)
    {
        // A null session mapping is treated as empty. A null set of allowed filters means no
        // restriction, so every assignment is kept.
        var assignments = SessionData.FilterMoonAvoidanceProfiles ?? new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>();
        var allowedFilters = GetPlanningAllowedFilters(relevantFilters);

        // Otherwise only assignments for allowed filters are passed to the calculation.
        return allowedFilters is null
            ? assignments
            : assignments
                .Where(kvp => allowedFilters.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    private HashSet<ECameraFilter>? GetPlanningAllowedFilters(List<ECameraFilter> relevantFilters)
    {
        var contextEquipment = GetPlanningContextEquipment();
        var relevantEquipmentAssignments = Blazor.UI.RCL.Helpers.EquipmentFilterContextHelper.GetRelevantAssignments(contextEquipment, relevantFilters);
        // Filter assignments from equipment take precedence. Entries without a standard filter are
        // dropped, which can leave an empty set that excludes every filter.
        if (relevantEquipmentAssignments.Count > 0)
        {
            return relevantEquipmentAssignments
                .Where(a => a.StandardFilter.HasValue)
                .Select(a => a.StandardFilter!.Value)
                .ToHashSet();
        }

        // Without matching equipment, the target's relevant filters are used; null or an empty
        // list gives null, meaning no restriction.
        return relevantFilters is null || relevantFilters.Count == 0
            ? null
            : relevantFilters.ToHashSet();
    }

    private IReadOnlyList<EquipmentDto> GetPlanningContextEquipment()
    {
        // With no observatory selected there is no equipment context, so only the target's
        // relevant filters can restrict the set.
        return SelectedPlanningObservatory is null
            ? Array.Empty<EquipmentDto>()
            : Blazor.UI.RCL.Helpers.EquipmentFilterContextHelper.ResolveObservatoryContextEquipment(
                SessionData,
                SelectedPlanningObservatory.Id);
    }
}
