/*
 * Runs the community target detail component's lifecycle, its discussion thread and a few target
 * actions. When parameters arrive, it decides whether to reload the target and which workspace tab
 * to apply. LoadAsync fetches the core detail, resets every piece of per-target state and sets
 * one-shot flags. The next OnAfterRenderAsync consumes those flags, running JavaScript interop and
 * starting deferred background loads. Comment, reply, report, delete, follow, upvote, chat and
 * image-link handlers call CommunityTargetService and usually reload through LoadAsync. Their
 * messages go through the _error and _success setters, which raise toasts.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.SplitButtons;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail
{
    [Parameter] public Guid CommunityTargetId { get; set; }
    [Parameter] public bool IsModalMode { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public string? Workspace { get; set; }
    /// <summary>
    /// These query-string values come from the URL. OpenInAppQuery equal to true triggers a single
    /// app-open attempt in OnAfterRenderAsync.
    /// </summary>
    [SupplyParameterFromQuery(Name = "openInApp")] public bool? OpenInAppQuery { get; set; }
    [SupplyParameterFromQuery(Name = "commentId")] public Guid? CommentIdQuery { get; set; }
    [SupplyParameterFromQuery(Name = "workspace")] public string? WorkspaceQuery { get; set; }
    [SupplyParameterFromQuery(Name = "returnUrl")] public string? ReturnUrl { get; set; }
    [SupplyParameterFromQuery(Name = "returnLabel")] public string? ReturnLabel { get; set; }

    /// <summary>
    /// Both values are recomputed from the session subscription on every read, so no field caches
    /// them.
    /// </summary>
    private bool CanUseCommunityCollaborationFeatures => SubscriptionFeatureAccess.CanUseCommunityCollaboration(SessionData.CurrentUserSubscription);
    private bool CanUsePaidCommunityTargetActions => SubscriptionFeatureAccess.HasPaidAccess(SessionData.CurrentUserSubscription);
    /// <summary>
    /// Assigning a non-blank message stores it and shows an error toast. Assigning null or
    /// whitespace only clears the backing field, which is why handlers assign null before an
    /// operation without raising a toast. Assigning the same text twice toasts twice.
    /// </summary>
    private string? _error
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            if (!string.IsNullOrWhiteSpace(value))
                NotificationService.ShowToast(EToastType.Error, value, "Community Target");
        }
    }
    /// <summary>
    /// Works like _error but raises a success toast, and it is cleared with null in the same way.
    /// </summary>
    private string? _success
    {
        get => _successMessage;
        set
        {
            _successMessage = value;
            if (!string.IsNullOrWhiteSpace(value))
                NotificationService.ShowToast(EToastType.Success, value, "Community Target");
        }
    }

    /// <summary>
    /// Only modal mode gives the root full height and vertical scrolling, so in modal mode the
    /// component's own container scrolls instead of the page.
    /// </summary>
    private string GetRootContainerClass()
        => IsModalMode
            ? "mx-auto flex h-full w-full max-w-[96rem] flex-col gap-4 overflow-y-auto p-3 sm:p-4"
            : "mx-auto flex max-w-[96rem] flex-col gap-4 p-3 sm:p-4";

    private string ApplicationFramingSkyAtlasHeight => "420px";

    /// <summary>
    /// Does nothing when the parent attached no close handler.
    /// </summary>
    private Task CloseModalAsync()
        => OnClose.HasDelegate ? OnClose.InvokeAsync() : Task.CompletedTask;

    /// <summary>
    /// Does nothing outside modal mode. When forceDetailsWorkspace is set and another tab is
    /// active, it switches to Details, re-renders and waits 16 ms. That gives the Details markup
    /// time to exist before the JavaScript resets scroll on the container and its ancestors.
    /// </summary>
    public async Task ResetModalScrollAsync(bool forceDetailsWorkspace = false)
    {
        if (!IsModalMode)
            return;

        if (forceDetailsWorkspace && !IsDetailsWorkspaceActive)
        {
            _activeWorkspaceTab = CommunityTargetDetailWorkspaceTab.Details;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(16);
        }

        await JSRuntime.InvokeVoidAsync("resetElementAndAncestorScrollPositions", _modalScrollContainerId);
    }

    /// <summary>
    /// Clears the one-shot render flags on every parameter set. It reloads only when no detail is
    /// loaded or the id changed. The requested workspace is applied when the target changed or the
    /// requested key differs from the last one, compared case-insensitively. For example, "details"
    /// after "Details" does not reapply the tab.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The flag is reset here so that deferred loads scheduled from this parameter set are not
        // skipped by their disposed check.
        _isDisposed = false;
        _appOpenAttemptedFromWebLink = false;
        _shouldBootstrapPlanningAfterRender = false;
        _shouldHydratePlanningPreviewAfterRender = false;
        _shouldWarmCollaborationAfterRender = false;
        _shouldWarmPlanningImagingAfterRender = false;
        _shouldResetModalScrollPosition = IsModalMode;
        var requestedWorkspaceKey = GetRequestedWorkspaceKey();
        var requestedWorkspaceTab = ResolveInitialWorkspaceTab(requestedWorkspaceKey);
        var targetChanged = _detail is null || _lastLoadedCommunityTargetId != CommunityTargetId;
        var shouldApplyRequestedWorkspace = targetChanged || !string.Equals(requestedWorkspaceKey, _lastRequestedWorkspaceKey, StringComparison.OrdinalIgnoreCase);
        // The id is recorded only after LoadAsync returns. A failed load leaves _detail null, so
        // the next parameter set still counts as a target change and retries the load.
        if (targetChanged)
        {
            ResetSharedCaptureFilters();
            _showSharedCaptureFilters = false;
            _showSharedCapturePreview = false;
            _selectedSharedCapture = null;
            _activeWorkspaceTab = requestedWorkspaceTab;
            // Clearing the detail first means that renders during the await show no content from
            // the previous target.
            _detail = null;
            await LoadAsync();
            _lastLoadedCommunityTargetId = CommunityTargetId;
        }

        _lastRequestedWorkspaceKey = requestedWorkspaceKey;

        // The tab is applied after any reload, so SetWorkspaceTabAsync sees the freshly loaded
        // detail.
        if (shouldApplyRequestedWorkspace)
            await SetWorkspaceTabAsync(requestedWorkspaceTab);
    }

    /// <summary>
    /// Consumes one-shot requests that other methods queued. Each flag is cleared around its
    /// action, so each request runs once even though this method runs after every render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Caret placement must wait for the render that writes the inserted mention into the
        // textarea. Otherwise the caret would be set against the old text.
        if (_pendingMentionCursorElement.HasValue && _pendingMentionCursorPosition.HasValue)
        {
            await JSRuntime.InvokeVoidAsync("setTextareaCursorPosition", _pendingMentionCursorElement.Value, _pendingMentionCursorPosition.Value);
            _pendingMentionCursorElement = null;
            _pendingMentionCursorPosition = null;
        }

        if (IsModalMode && _shouldResetModalScrollPosition)
        {
            _shouldResetModalScrollPosition = false;
            await JSRuntime.InvokeVoidAsync("resetElementAndAncestorScrollPositions", _modalScrollContainerId);
        }
        // When the comment element cannot be found and highlighted, the method falls back to the
        // comments section. Both comment flags are cleared so the section scroll below does not
        // run a second time.
        if (_pendingCommentScrollId.HasValue)
        {
            var elementId = GetCommentElementId(_pendingCommentScrollId.Value);
            var focused = await JSRuntime.InvokeAsync<bool>("scrollToElementAndHighlight", elementId, "community-comment--highlight");
            if (!focused)
                await ScrollToSectionAsync(CommentsSectionId);
            _pendingCommentScrollId = null;
            _pendingCommentsSectionScroll = false;
        }
        else if (_pendingCommentsSectionScroll)
        {
            await ScrollToSectionAsync(CommentsSectionId);
            _pendingCommentsSectionScroll = false;
        }

        if (!string.IsNullOrWhiteSpace(_pendingSectionScrollId))
        {
            var elementId = _pendingSectionScrollId;
            // The id is cleared before the interop await, so a render during that call cannot
            // scroll twice.
            _pendingSectionScrollId = null;
            await JSRuntime.InvokeVoidAsync("scrollToElement", elementId);
        }

        // Runs only in the browser, and at most once per parameter set because
        // OnParametersSetAsync resets the flag. The JavaScript receives the custom-scheme form of
        // the target path and the plain web path as the fallback.
        if (OperatingSystem.IsBrowser() && OpenInAppQuery == true && !_appOpenAttemptedFromWebLink)
        {
            _appOpenAttemptedFromWebLink = true;
            var fallbackUrl = $"/targets/community/{CommunityTargetId}";
            await JSRuntime.InvokeVoidAsync(
                "astroManagerAttemptOpen",
                AstroManagerLinkService.ToCustomSchemeUrl(fallbackUrl),
                fallbackUrl,
                1400);
        }

        // The deferred loads are started without awaiting, so this render pass is not blocked.
        // Each flag is cleared first, so a load starts only once.
        if (_shouldBootstrapPlanningAfterRender && _detail is not null)
        {
            _shouldBootstrapPlanningAfterRender = false;
            _ = BootstrapPlanningAfterInitialRenderAsync();
        }

        if (_shouldHydratePlanningPreviewAfterRender && _detail is not null)
        {
            _shouldHydratePlanningPreviewAfterRender = false;
            _ = HydratePlanningPreviewAfterInitialRenderAsync();
        }

        if (_shouldWarmPlanningImagingAfterRender && _detail is not null)
        {
            _shouldWarmPlanningImagingAfterRender = false;
            _ = WarmPlanningImagingAfterInitialRenderAsync();
        }

        if (_shouldWarmCollaborationAfterRender && _detail is not null)
        {
            _shouldWarmCollaborationAfterRender = false;
            _ = WarmCollaborationAfterInitialRenderAsync();
        }

        // The open flags stop showDialog from being called again on later renders while a dialog
        // stays requested.
        if (_showProjectEditorDialog && !_isProjectEditorDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("showDialog", _projectEditorDialogRef);
            _isProjectEditorDialogOpen = true;
        }

        if (_showProjectInviteDialog && !_isProjectInviteDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("showDialog", _projectInviteDialogRef);
            _isProjectInviteDialogOpen = true;
        }

        // Runs after every render while a detail is loaded. It passes both grid element references
        // to the JavaScript height sync.
        if (_detail is not null)
            await JSRuntime.InvokeVoidAsync("syncCommunityTargetDetailImagingPlanHeight", _topGridLeftRef, _topGridAsideRef);

        // The owner framing atlas refreshes only after its interactive-ready callback has fired
        // and a component reference and detail exist. If the owner framing target cannot be built,
        // the request stays pending for a later render.
        if (!_isDisposed && _pendingFramingAtlasRefresh && _isFramingSkyAtlasInteractiveReady && _framingSkyAtlas is not null && _detail is not null && CanBuildOwnerFramingTarget())
        {
            _pendingFramingAtlasRefresh = false;
            await ApplyFramingAtlasAsync();
        }

        if (!_isDisposed && _pendingApplicationFramingAtlasRefresh && _isApplicationFramingSkyAtlasInteractiveReady && _applicationFramingSkyAtlas is not null)
        {
            _pendingApplicationFramingAtlasRefresh = false;
            // The preserve-view choice is read and reset together with the refresh flag, so it
            // applies only to this refresh.
            var preserveView = _applicationFramingAtlasPreserveViewOnRefresh;
            _applicationFramingAtlasPreserveViewOnRefresh = false;
            await ApplyApplicationFramingAtlasAsync(preserveView);
        }

        if (!_isDisposed && _pendingApplicationReviewFramingAtlasRefresh && _isApplicationReviewFramingSkyAtlasInteractiveReady && _applicationReviewFramingSkyAtlas is not null)
        {
            _pendingApplicationReviewFramingAtlasRefresh = false;
            await ApplyApplicationReviewFramingAtlasAsync();
        }
    }

    /// <summary>
    /// Fetches the core detail and discards state derived from the previous load. That includes
    /// reply drafts, collaboration data, application option caches, framing comparison data and
    /// atlas readiness. Because atlas readiness is reset, refreshes wait again for the
    /// interactive-ready callbacks. Mutation handlers call this method too, so after every
    /// successful comment or link change the panels collapse again, except comments.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            _isLoading = true;
            // Assigning null clears the backing field without a toast.
            _error = null;
            CloseAstroBinPreviewFullscreenState();
            await RemoveFramingAstroBinOverlayAsync();
            RestoreFramingOverlayState();
            RestoreApplicationFramingOverlayState();
            RestoreApplicationReviewFramingOverlayState();
            // If this call throws, the resets below are skipped, _detail keeps its earlier value
            // and the message is shown as an error toast.
            _detail = await CommunityTargetService.GetCommunityTargetCoreDetailByIdAsync(CommunityTargetId);
            _activeReplyCommentId = null;
            _replyDrafts.Clear();
            _collaborationHub = null;
            _ownedCollaborationCircles.Clear();
            _hasLoadedOwnedCollaborationCircles = false;
            _isOwnedCollaborationCirclesLoading = false;
            _projectChat = null;
            _projectChatReplyBody = null;
            _hasLoadedCollaborationSection = false;
            _applicationClientConfigurations.Clear();
            _applicationClientLicenses.Clear();
            _applicationClientOptions.Clear();
            _applicationPreviewEquipmentCache.Clear();
            _applicationPreviewObservatoryCache.Clear();
            _selectedApplicationPreviewEquipment = null;
            _selectedApplicationPreviewObservatory = null;
            _hasLoadedApplicationClientOptions = false;
            _isApplicationClientOptionsLoading = false;
            _isApplicationPreviewContextLoading = false;
            _planningImagingPossibilities = null;
            _framingCompareEquipmentId = null;
            _framingCompareOverlayCoordinates = null;
            _framingAstroBinOverlayImage = null;
            _framingCompareEquipment.Clear();
            _pendingFramingAtlasRefresh = false;
            _pendingApplicationFramingAtlasRefresh = false;
            _pendingApplicationReviewFramingAtlasRefresh = false;
            _applicationFramingAtlasPreserveViewOnRefresh = false;
            _isFramingSkyAtlasInteractiveReady = false;
            _isApplicationFramingSkyAtlasInteractiveReady = false;
            _isApplicationReviewFramingSkyAtlasInteractiveReady = false;
            _applicationPreviewRigExpanded = false;
            _applicationFramingOverlayFollowsPan = false;
            _applicationFramingPaSliderValue = 0;
            _applicationReviewCompareDialogVisible = false;
            _selectedApplicationReviewId = null;
            _selectedApplicationReviewApplication = null;
            _selectedApplicationReviewRigSnapshot = null;
            _shouldWarmCollaborationAfterRender = false;
            // When the service returns null, the editors are not synced and no deferred loads are
            // scheduled.
            if (_detail is not null)
            {
                // A non-null public description override takes precedence over the base
                // description.
                _ownerDescription = _detail.Target.PublicDescriptionOverride ?? _detail.Target.Description;
                _ownerVisibilityState = _detail.Target.VisibilityState;
                _ownerCollaborationMode = _detail.Target.CollaborationMode;
                _followSettingsExpanded = false;
                _collaborationSettingsExpanded = false;
                _planningPreviewExpanded = false;
                _commentsExpanded = true;
                _imagingPlanExpanded = false;
                _framingRigExpanded = false;
                _projectChatExpanded = false;
                _isPlanningPreviewHydrated = false;
                _hasResolvedPlanningContext = false;
                SyncCommentNavigationState();
                SyncCollaborationEditors();
                SyncReviewEditor();
                // The next OnAfterRenderAsync consumes these flags.
                _shouldBootstrapPlanningAfterRender = true;
                _shouldHydratePlanningPreviewAfterRender = true;
                _shouldWarmPlanningImagingAfterRender = ShouldWarmPlanningImagingAfterRender();
                _shouldWarmCollaborationAfterRender = ShouldWarmCollaborationWorkspaceAfterRender();
            }
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Loads the planning context without imaging possibilities. It waits 250 ms in the browser and
    /// 150 ms elsewhere.
    /// </summary>
    private async Task BootstrapPlanningAfterInitialRenderAsync()
    {
        await RunDeferredLoadAsync(
            OperatingSystem.IsBrowser() ? 250 : 150,
            () => EnsurePlanningContextAsync(loadImagingPossibilities: false));
    }

    /// <summary>
    /// After 75 ms it marks the planning preview as hydrated and re-renders. It skips this if the
    /// component was disposed or the detail was cleared in the meantime. It does not go through
    /// RunDeferredLoadAsync.
    /// </summary>
    private async Task HydratePlanningPreviewAfterInitialRenderAsync()
    {
        await Task.Delay(75);
        if (_isDisposed || _detail is null)
            return;

        _isPlanningPreviewHydrated = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Uses the longest delay: 900 ms in the browser and 250 ms elsewhere. After the delay it
    /// re-checks state and skips the load when the imaging possibilities are already loaded or
    /// loading.
    /// </summary>
    private async Task WarmPlanningImagingAfterInitialRenderAsync()
    {
        await RunDeferredLoadAsync(
            OperatingSystem.IsBrowser() ? 900 : 250,
            async () =>
            {
                if (_detail is null || _planningImagingPossibilities is not null || _isPlanningImagingLoading)
                    return;

                await EnsurePlanningContextAsync(loadImagingPossibilities: true);
            });
    }

    /// <summary>
    /// After the delay it re-evaluates ShouldWarmCollaborationWorkspaceAfterRender, because state
    /// can change while the task waits.
    /// </summary>
    private async Task WarmCollaborationAfterInitialRenderAsync()
    {
        await RunDeferredLoadAsync(
            OperatingSystem.IsBrowser() ? 150 : 100,
            async () =>
            {
                if (!ShouldWarmCollaborationWorkspaceAfterRender())
                    return;

                await EnsureCollaborationSectionLoadedAsync();
            });
    }

    /// <summary>
    /// A delay of zero or less runs the action immediately. The disposed check comes after the
    /// delay, and any exception from the action is discarded.
    /// </summary>
    private async Task RunDeferredLoadAsync(int delayMs, Func<Task> loadAction)
    {
        try
        {
            if (delayMs > 0)
                await Task.Delay(delayMs);

            if (_isDisposed)
                return;

            await loadAction();
        }
        catch (Exception)
        {
            // Deferred loads should never tear down the whole detail page on render.
        }
    }

    /// <summary>
    /// Marks the atlas ready and queues a refresh. The re-render lets OnAfterRenderAsync apply it.
    /// </summary>
    private async Task HandleFramingSkyAtlasInteractiveReadyAsync()
    {
        _isFramingSkyAtlasInteractiveReady = true;
        _pendingFramingAtlasRefresh = true;
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleApplicationFramingSkyAtlasInteractiveReadyAsync()
    {
        _isApplicationFramingSkyAtlasInteractiveReady = true;
        _pendingApplicationFramingAtlasRefresh = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Owners cannot upvote their own target. The target summary returned by the service replaces
    /// the local one, so counts come from the server.
    /// </summary>
    private async Task ToggleUpvoteAsync()
    {
        if (_detail?.Target.IsOwnedByCurrentUser == true)
            return;

        try
        {
            var toggled = await CommunityTargetService.ToggleUpvoteAsync(CommunityTargetId);
            if (_detail is not null)
                _detail.Target = toggled;
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    private async Task ToggleFollowAsync()
    {
        if (_detail is null || _detail.Target.IsOwnedByCurrentUser)
            return;

        try
        {
            // The comment and AstroBin-link notifications follow the new following state, so
            // unfollowing turns both off. The local followed flag is then taken from the service
            // response, not from the requested value.
            var nextIsFollowing = !_detail.Target.IsFollowedByCurrentUser;
            _detail.MyFollowSettings = await CommunityTargetService.UpsertMyFollowSettingsAsync(
                CommunityTargetId,
                new CommunityTargetFollowSettingsDto
                {
                    CommunityTargetId = CommunityTargetId,
                    IsFollowing = nextIsFollowing,
                    NotifyOnNewComments = nextIsFollowing,
                    NotifyOnNewAstroBinLinks = nextIsFollowing
                });
            _detail.Target.IsFollowedByCurrentUser = _detail.MyFollowSettings.IsFollowing;
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    /// <summary>
    /// Blank input is ignored. On success the draft and mention state are cleared and the whole
    /// detail reloads. On failure the draft is kept for a retry.
    /// </summary>
    private async Task AddCommentAsync()
    {
        if (string.IsNullOrWhiteSpace(_commentBody))
            return;

        try
        {
            await CommunityTargetService.AddCommentAsync(CommunityTargetId, new CommunityTargetCommentUpsertDto
            {
                Body = _commentBody
            });
            _commentBody = null;
            ClearMentionSuggestions();
            await LoadAsync();
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    /// <summary>
    /// Replies read their draft from _replyDrafts under the comment's id. The parent id comes from
    /// GetReplyTargetCommentId, not directly from comment.Id. On failure the draft is kept.
    /// </summary>
    private async Task AddReplyAsync(CommunityTargetCommentDto comment)
    {
        if (!_replyDrafts.TryGetValue(comment.Id, out var body) || string.IsNullOrWhiteSpace(body))
            return;

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.AddCommentAsync(CommunityTargetId, new CommunityTargetCommentUpsertDto
            {
                Body = body,
                ParentCommentId = GetReplyTargetCommentId(comment)
            });
            _replyDrafts.Remove(comment.Id);
            _activeReplyCommentId = null;
            ClearMentionSuggestions();
            await LoadAsync();
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    private async Task OnCommentInputAsync(ChangeEventArgs args)
    {
        _commentBody = args.Value?.ToString();
        await UpdateMentionSuggestionsAsync(_commentEditorRef, _commentBody, MentionTargetKind.Comment);
    }

    private async Task OnReplyInputAsync(Guid commentId, ChangeEventArgs args)
    {
        // A null input value is stored as an empty string, so the draft entry always exists after
        // typing.
        _replyDrafts[commentId] = args.Value?.ToString() ?? string.Empty;
        await UpdateMentionSuggestionsAsync(_activeReplyEditorRef, _replyDrafts[commentId], MentionTargetKind.Reply, commentId);
    }

    /// <summary>
    /// The JavaScript returns the mention query at the caret and its replace range. Queries shorter
    /// than two characters clear the suggestions. The search asks for at most 8 users.
    /// </summary>
    private async Task UpdateMentionSuggestionsAsync(ElementReference editorRef, string? value, MentionTargetKind targetKind, Guid? replyCommentId = null)
    {
        var context = await JSRuntime.InvokeAsync<MentionContextResult?>("getTextareaMentionContext", editorRef, value ?? string.Empty);
        if (context is null || string.IsNullOrWhiteSpace(context.Query) || context.Query.Length < 2)
        {
            ClearMentionSuggestions();
            return;
        }

        _mentionQuery = context.Query;
        _mentionTargetKind = targetKind;
        _mentionReplyCommentId = replyCommentId;
        _mentionReplaceStart = context.ReplaceStart;
        _mentionReplaceEnd = context.ReplaceEnd;

        // Responses can arrive out of order. For example, typing "an" and then "ann": if the "an"
        // search returns after _mentionQuery became "ann", its results are dropped.
        var expectedQuery = _mentionQuery;
        var results = await CommunityTargetService.SearchPublicCommunityUsersAsync(expectedQuery, 8);
        if (!string.Equals(expectedQuery, _mentionQuery, StringComparison.Ordinal))
            return;

        _mentionSuggestions = results.ToList();
        // An empty result clears the list and the range but keeps the query text.
        if (_mentionSuggestions.Count == 0)
            ClearMentionSuggestions(keepDraft: true);
    }

    private async Task ApplyMentionSuggestionAsync(CommunityPublicUserLookupDto suggestion)
    {
        if (_mentionReplaceStart < 0 || _mentionReplaceEnd < _mentionReplaceStart)
            return;

        var replacement = $"@{suggestion.UserName} ";
        var caretPosition = _mentionReplaceStart + replacement.Length;

        if (_mentionTargetKind == MentionTargetKind.Comment)
        {
            _commentBody = ReplaceMentionToken(_commentBody, replacement);
            _pendingMentionCursorElement = _commentEditorRef;
        }
        else if (_mentionTargetKind == MentionTargetKind.Reply && _mentionReplyCommentId.HasValue)
        {
            // A missing reply draft is treated as empty text by ReplaceMentionToken.
            _replyDrafts[_mentionReplyCommentId.Value] = ReplaceMentionToken(_replyDrafts.GetValueOrDefault(_mentionReplyCommentId.Value), replacement);
            _pendingMentionCursorElement = _activeReplyEditorRef;
        }
        else
        {
            return;
        }

        _pendingMentionCursorPosition = caretPosition;
        ClearMentionSuggestions();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns the text unchanged (empty for null) when the range is unset, reversed or past the
    /// end of the text, as happens if the text got shorter after the range was captured.
    /// </summary>
    private string ReplaceMentionToken(string? source, string replacement)
    {
        var text = source ?? string.Empty;
        if (_mentionReplaceStart < 0 || _mentionReplaceEnd < _mentionReplaceStart || _mentionReplaceEnd > text.Length)
            return text;

        return text[.._mentionReplaceStart] + replacement + text[_mentionReplaceEnd..];
    }

    /// <summary>
    /// The suggestions show only under the editor that requested them, matched by kind and reply
    /// comment id.
    /// </summary>
    private bool ShouldShowMentionSuggestions(MentionTargetKind targetKind, Guid? replyCommentId = null)
        => _mentionSuggestions.Count > 0
            && _mentionTargetKind == targetKind
            && _mentionReplyCommentId == replyCommentId;

    /// <summary>
    /// keepDraft preserves only the query. The kind, reply id and range are always reset, with -1
    /// marking no range.
    /// </summary>
    private void ClearMentionSuggestions(bool keepDraft = false)
    {
        _mentionSuggestions = [];
        _mentionQuery = keepDraft ? _mentionQuery : null;
        _mentionTargetKind = MentionTargetKind.None;
        _mentionReplyCommentId = null;
        _mentionReplaceStart = -1;
        _mentionReplaceEnd = -1;
    }

    /// <summary>
    /// Always reports with the content-concern reason. The success toast is shown before the
    /// reload, so a failing reload also shows an error toast.
    /// </summary>
    private async Task ReportCommentAsync(Guid commentId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.ReportCommentAsync(commentId, new CommunityTargetCommentReportCreateDto
            {
                Reason = CommunityTargetCommentReportReason.ContentConcern
            });
            _success = "Comment reported.";
            await LoadAsync();
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    /// <summary>
    /// Shows Report when the comment can be reported, otherwise a disabled Reported item if the
    /// current user already reported it. Delete appears only when CanEdit is true, so the menu can
    /// be empty.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetCommentActionMenuItems(CommunityTargetCommentDto comment)
    {
        if (comment.CanReport)
            yield return new AmDropdownItem { Id = "report", Text = "Report", IconCss = "e-icons e-flag" };
        else if (comment.IsReportedByCurrentUser)
            yield return new AmDropdownItem { Id = "reported", Text = "Reported", IconCss = "e-icons e-check", Disabled = true };

        if (comment.CanEdit)
            yield return new AmDropdownItem { Id = "delete", Text = "Delete", IconCss = "e-icons e-trash" };
    }

    /// <summary>
    /// Permissions are checked again before acting, and unknown item ids are ignored.
    /// </summary>
    private async Task HandleCommentActionSelected(CommunityTargetCommentDto comment, bool isReply, string itemId)
    {
        switch (itemId)
        {
            case "report":
                if (comment.CanReport)
                    await ReportCommentAsync(comment.Id);
                break;
            case "delete":
                if (comment.CanEdit)
                    PromptDeleteComment(comment.Id, isReply);
                break;
        }
    }

    /// <summary>
    /// Only stores the id and opens the confirmation dialog if its reference exists. The deletion
    /// happens in OnDeleteCommentDialogClose.
    /// </summary>
    private void PromptDeleteComment(Guid commentId, bool isReply)
    {
        _pendingDeleteCommentId = commentId;
        _deleteCommentConfirmText = isReply
            ? "Delete this reply?"
            : "Delete this comment?";
        _deleteCommentDialog?.Show();
    }

    /// <summary>
    /// The pending id is cleared on every path, so a later dialog close cannot delete the same
    /// comment again.
    /// </summary>
    private async Task OnDeleteCommentDialogClose(bool confirmed)
    {
        if (!confirmed || !_pendingDeleteCommentId.HasValue)
        {
            _pendingDeleteCommentId = null;
            return;
        }

        await HideCommentAsync(_pendingDeleteCommentId.Value);
        _pendingDeleteCommentId = null;
    }

    /// <summary>
    /// Hides the current user's comment through the service and then reloads the whole detail.
    /// </summary>
    private async Task HideCommentAsync(Guid commentId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.HideMyCommentAsync(commentId);
            await LoadAsync();
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    /// <summary>
    /// Requires a project, a loaded chat and a non-blank body. It refetches only the collaboration
    /// project and the chat, not the full detail, and resyncs the editors from the new project.
    /// </summary>
    private async Task SendProjectChatMessageAsync()
    {
        if (_detail?.CollaborationProject is null
            || _projectChat is null
            || string.IsNullOrWhiteSpace(_projectChatReplyBody))
            return;

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.SendCollaborationProjectChatMessageAsync(
                _detail.CollaborationProject.Id,
                new CommunityGroupChatSendDto
                {
                    Body = _projectChatReplyBody
                });

            _projectChatReplyBody = null;
            _detail.CollaborationProject = await CommunityTargetService.GetCollaborationProjectByCommunityTargetIdAsync(CommunityTargetId);
            SyncCollaborationEditors();
            SyncReviewEditor();
            await TryLoadProjectChatAsync();
            _success = "Project chat updated.";
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    private async Task AddAstroBinLinkAsync()
    {
        // Returns silently when the current user may not add links.
        if (!CanCurrentUserAddAstroBinLinks())
            return;

        // AstroBin and Link modes send only the URL typed there with no image URL; the other
        // modes send the reference and preview URLs.
        var referenceUrl = _imageWeblinkInputMode is ImageWeblinkInputMode.Link or ImageWeblinkInputMode.AstroBin
            ? _astroBinImageUrl
            : _imageReferenceUrl;
        var imageUrl = _imageWeblinkInputMode is ImageWeblinkInputMode.Link or ImageWeblinkInputMode.AstroBin
            ? null
            : _imagePreviewUrl;
        // A blank reference URL for the current mode is ignored without a message.
        if (string.IsNullOrWhiteSpace(referenceUrl))
            return;

        try
        {
            _error = null;
            _success = null;
            // Whether a link is being edited decides between update and create. The id comes from
            // _editingAstroBinLinkId.
            var isEditing = _editingAstroBinLinkId.HasValue;

            if (isEditing)
            {
                await CommunityTargetService.UpdateAstroBinLinkAsync(_editingAstroBinLinkId!.Value, new CommunityTargetAstroBinLinkUpdateDto
                {
                    ReferenceUrl = referenceUrl,
                    ImageUrl = imageUrl
                });
            }
            else
            {
                await CommunityTargetService.AddAstroBinLinkAsync(CommunityTargetId, new CommunityTargetAstroBinLinkCreateDto
                {
                    ReferenceUrl = referenceUrl,
                    ImageUrl = imageUrl
                });
            }

            // The editor is reset before the reload, and the success toast follows the reload.
            ResetAstroBinLinkEditor();
            await LoadAsync();
            _success = isEditing ? "Image link updated." : "Image link added.";
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
    }

    /// <summary>
    /// Switching modes clears both messages. Cloud preview data loads in the background only when
    /// the user can publish cloud previews.
    /// </summary>
    private void SetImageWeblinkInputMode(ImageWeblinkInputMode mode)
    {
        _imageWeblinkInputMode = mode;
        _error = null;
        _success = null;

        if (mode == ImageWeblinkInputMode.CloudPreview && CanCurrentUserPublishCloudPreview())
            _ = EnsureCloudIntegrationPreviewsLoadedAsync();
    }
}
