/*
 * Binds the page's route and query parameters, loads the collaboration hub snapshot and derives
 * the view state the markup reads. OnInitializedAsync loads once through LoadAsync.
 * OnParametersSetAsync runs ApplyRouteMode and ApplyRouteStateFromQuery on every parameter change,
 * re-syncs message selection when a hub is loaded and the Messages tab is active, and joins
 * through an invite code once per distinct code. OnAfterRenderAsync does the JS interop that needs
 * rendered element references, such as scrolling and opening dialogs, each driven by a flag so it
 * fires once per request. The list properties rebuild from _hub and the filter fields on every
 * read, with no caching.
 */
using System.Text.Json;
using Blazor.Services;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityCollaborationHub : ApplicationComponentBase
{
    [Parameter]
    public string InviteCode { get; set; }

    [SupplyParameterFromQuery]
    public Guid? ThreadId { get; set; }

    [SupplyParameterFromQuery(Name = "returnUrl")]
    public string ReturnUrl { get; set; }

    [SupplyParameterFromQuery(Name = "returnLabel")]
    public string ReturnLabel { get; set; }

    [SupplyParameterFromQuery(Name = "tab")]
    public string RequestedTab { get; set; }

    [SupplyParameterFromQuery(Name = "scope")]
    public string RequestedScope { get; set; }

    [SupplyParameterFromQuery(Name = "item")]
    public string RequestedItemKey { get; set; }

    [SupplyParameterFromQuery(Name = "archived")]
    public bool? RequestedArchived { get; set; }

    [SupplyParameterFromQuery(Name = "unread")]
    public bool? RequestedUnreadOnly { get; set; }

    private bool IsMessagesRoute => GetCurrentRoute().Equals("messages", StringComparison.OrdinalIgnoreCase);
    private bool HasReturnDestination => !string.IsNullOrWhiteSpace(ReturnUrl);
    private bool HasPaidAccess => SubscriptionFeatureAccess.HasPaidAccess(SessionData.CurrentUserSubscription);
    /// <summary>
    /// Only a non-blank value raises an error toast, so assigning null or whitespace clears the
    /// stored message silently, which is how LoadAsync resets it before loading.
    /// </summary>
    private string _error
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            if (!string.IsNullOrWhiteSpace(value))
            {
                NotificationService.ShowToast(EToastType.Error, value, "Messages", 5000);
            }
        }
    }

    private string _success
    {
        get => _successMessage;
        set
        {
            _successMessage = value;
            if (!string.IsNullOrWhiteSpace(value))
            {
                NotificationService.ShowToast(EToastType.Success, value, "Messages", 5000);
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        ApplyRouteMode();
        ApplyRouteStateFromQuery();
        // Selection sync is skipped while _hub is null, for example after a failed load, because
        // the selection helpers read from the hub lists.
        if (_hub is not null && _activeWorkspaceTab == CollaborationWorkspaceTab.Messages)
        {
            SyncMessageSelection(true);
            QueueDirectMessageScrollToBottom();
            await SyncGroupChatSelectionAsync();
        }

        // The join runs only for a non-blank code that differs, ignoring case, from the last
        // handled one. Recording the code after the call keeps later parameter sets with the same
        // code from joining again.
        if (!string.IsNullOrWhiteSpace(InviteCode) &&
            !string.Equals(_handledInviteCode, InviteCode, StringComparison.OrdinalIgnoreCase))
        {
            await JoinViaInviteLinkAsync(InviteCode);
            _handledInviteCode = InviteCode;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before awaiting the interop call, so the scroll is consumed once per
        // request. The element reference is only valid after a render, which is why this runs
        // here.
        if (_shouldScrollDirectMessagesToBottom && SelectedDirectMessageThread is not null)
        {
            _shouldScrollDirectMessagesToBottom = false;
            await JSRuntime.InvokeVoidAsync("communityMessagesScrollToBottom", _directMessageScrollContainer);
        }

        if (_shouldScrollGroupChatToUnread && _selectedGroupChat is not null)
        {
            _shouldScrollGroupChatToUnread = false;
            // Asks the script to scroll the group chat container to its first child carrying the
            // unread anchor attribute.
            await JSRuntime.InvokeVoidAsync("communityMessagesScrollChildIntoView", _groupChatScrollContainer, "[data-group-chat-unread-anchor='true']");
        }

        // The _show fields request a dialog, and the _is…Open fields record that showDialog was
        // already invoked, so later renders do not call it again.
        if (_showCreateGroup && !_isCreateGroupDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("showDialog", _createGroupDialogRef);
            _isCreateGroupDialogOpen = true;
        }

        if (_showEditCircleDialog && !_isEditGroupDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("showDialog", _editGroupDialogRef);
            _isEditGroupDialogOpen = true;
        }

        if (_showDeleteCircleConfirmDialog && !_isDeleteCircleConfirmDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("showDialog", _deleteCircleConfirmDialogRef);
            _isDeleteCircleConfirmDialogOpen = true;
        }
    }

    private async Task LoadAsync()
    {
        try
        {
            // Preferences load before the hub fetch, and editor and selection sync run only after
            // _hub is assigned. Any exception's message goes to _error, which raises a toast, and
            // the finally block always clears _isLoading.
            _isLoading = true;
            _error = null;
            await LoadMessagePreferencesAsync();
            _hub = await CommunityTargetService.GetMyCollaborationHubAsync();
            SyncEditors();
            SyncMessageSelection(true);
            QueueDirectMessageScrollToBottom();
            await SyncGroupChatSelectionAsync();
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
    /// Rebuilds the per-circle invite inputs and suggestion lists keyed by circle id, so entries
    /// for circles no longer in the hub disappear and every current circle starts empty.
    /// </summary>
    private void SyncEditors()
    {
        if (_hub is null)
        {
            return;
        }

        _circleInviteUserNames.Clear();
        _circleInviteUserSuggestions.Clear();
        foreach (var circle in AllGroups)
        {
            _circleInviteUserNames[circle.Id] = null;
            _circleInviteUserSuggestions[circle.Id] = [];
        }

        SyncExpandedGroups();
    }

    /// <summary>
    /// Removes expanded ids whose group no longer exists. When there are zero or one groups, every
    /// group is expanded automatically. With more groups, the user's expanded set is kept as is and
    /// new groups start collapsed.
    /// </summary>
    private void SyncExpandedGroups()
    {
        var groupIds = AllGroups.Select(circle => circle.Id).ToHashSet();
        _expandedGroupIds.RemoveWhere(id => !groupIds.Contains(id));
        if (AllGroups.Count <= 1)
        {
            foreach (var groupId in groupIds)
            {
                _expandedGroupIds.Add(groupId);
            }

            return;
        }
    }

    private bool IsGroupExpanded(Guid circleId)
    {
        return _expandedGroupIds.Contains(circleId);
    }

    private void ToggleGroupExpanded(Guid circleId)
    {
        // HashSet.Add returns false when the id is already present, which signals that this toggle
        // should collapse the group instead.
        if (!_expandedGroupIds.Add(circleId))
        {
            _expandedGroupIds.Remove(circleId);
        }
    }

    /// <summary>
    /// Guid.Empty means no selection. The result is also null when the stored id no longer matches
    /// any thread.
    /// </summary>
    private CommunityDirectMessageThreadDto? SelectedDirectMessageThread =>
        _selectedDirectMessageThreadId == Guid.Empty
            ? null
            : AllDirectMessageThreads.FirstOrDefault(t => t.Id == _selectedDirectMessageThreadId);

    private bool IsSelectedDirectMessageThreadArchived =>
        SelectedDirectMessageThread is not null && _archivedDirectMessageThreadIds.Contains(SelectedDirectMessageThread.Id);

    /// <summary>
    /// Owned circles are concatenated first, so when a circle appears in both lists the owned copy
    /// survives the dedup by Id. Owned circles then sort before member circles, each group ordered
    /// by name.
    /// </summary>
    private List<CommunityTargetCollaborationCircleDto> AllGroups =>
        (_hub?.OwnedCircles ?? [])
        .Concat(_hub?.MemberCircles ?? [])
        .GroupBy(c => c.Id)
        .Select(g => g.First())
        .OrderByDescending(c => c.IsOwnedByCurrentUser)
        .ThenBy(c => c.Name)
        .ToList();

    /// <summary>
    /// Descending on a bool puts unread threads (true) first, newest LastMessageAt first within
    /// each group.
    /// </summary>
    private List<CommunityDirectMessageThreadDto> AllDirectMessageThreads =>
        (_hub?.DirectMessageThreads ?? Enumerable.Empty<CommunityDirectMessageThreadDto>())
        .OrderByDescending(IsThreadUnread)
        .ThenByDescending(t => t.LastMessageAt)
        .ToList();

    private static string GetProjectContributorLabel(CommunityTargetCollaborationProjectOverviewContributionDto contributor)
    {
        // Prefers DisplayName, then UserName, then "Unknown". For example, a blank display name
        // with user name "sam" yields "sam".
        return string.IsNullOrWhiteSpace(contributor.DisplayName)
            ? (string.IsNullOrWhiteSpace(contributor.UserName) ? "Unknown" : contributor.UserName)
            : contributor.DisplayName;
    }

    private static string GetOverviewProjectCardClass(CommunityTargetCollaborationProjectListItemDto project)
    {
        // Precedence is unread chat, then owner with pending applications, then the default. An
        // owned project with 2 unread chats and 3 pending applications gets the sky style.
        if (project.UnreadProjectChatCount > 0)
        {
            return "rounded-2xl border p-4 transition dark:bg-slate-900/40 border-sky-200 bg-sky-50/50 shadow-sm dark:border-sky-900/60";
        }

        if (project.IsOwnedByCurrentUser && project.PendingApplicationCount > 0)
        {
            return "rounded-2xl border p-4 transition dark:bg-slate-900/40 border-amber-200 bg-amber-50/40 shadow-sm dark:border-amber-900/60";
        }

        return "rounded-2xl border p-4 transition dark:bg-slate-900/40 border-slate-200 bg-slate-50/60 dark:border-slate-800";
    }

    /// <summary>
    /// In the archived view, threads always come from the full list. Otherwise, only the All and
    /// PrivateMessages scopes include threads at all. The first Where keeps archived threads in the
    /// archived view and non-archived threads otherwise.
    /// </summary>
    private List<CommunityDirectMessageThreadDto> VisibleDirectMessageThreads =>
        (_showArchivedDirectMessages || _messageInboxScope == MessageInboxScope.All || _messageInboxScope == MessageInboxScope.PrivateMessages ? AllDirectMessageThreads : [])
        .Where(t => _showArchivedDirectMessages == _archivedDirectMessageThreadIds.Contains(t.Id))
        .Where(t => !_showUnreadOnly || IsThreadUnread(t))
        .ToList();

    /// <summary>
    /// Merges direct threads and filtered group chats into one inbox, ordered unread first, then by
    /// latest activity, then by label.
    /// </summary>
    private List<MessageInboxItem> VisibleMessageInboxItems =>
        VisibleDirectMessageThreads
            .Select(thread => new MessageInboxItem { DirectMessageThread = thread })
            .Concat(FilteredGroupChats.Select(chat => new MessageInboxItem { GroupChatSummary = chat }))
            .OrderByDescending(IsMessageInboxItemUnread)
            .ThenByDescending(GetMessageInboxItemLastActivity)
            .ThenBy(GetMessageInboxItemPrimaryLabel)
            .ToList();

    /// <summary>
    /// Falls back to the first visible item when the stored key is empty or stale, so a non-empty
    /// inbox always has a selected item.
    /// </summary>
    private MessageInboxItem? SelectedMessageInboxItem =>
        VisibleMessageInboxItems.FirstOrDefault(item => string.Equals(GetMessageInboxItemKey(item), _selectedMessageInboxItemKey, StringComparison.Ordinal))
        ?? VisibleMessageInboxItems.FirstOrDefault();

    private bool ShouldShowMobileMessageDetail =>
        _activeWorkspaceTab == CollaborationWorkspaceTab.Messages && _showMobileMessageDetail && VisibleMessageInboxItems.Count > 0;

    /// <summary>
    /// True when any of the three selection markers is set while the Messages tab is active.
    /// </summary>
    private bool HasPendingMessageSelection =>
        _activeWorkspaceTab == CollaborationWorkspaceTab.Messages &&
        (!string.IsNullOrWhiteSpace(_selectedMessageInboxItemKey) ||
         _selectedDirectMessageThreadId != Guid.Empty ||
         !string.IsNullOrWhiteSpace(_selectedGroupChatKey));

    private IReadOnlyCollection<Guid> SelectedDirectMessageThreadIds => _selectedDirectMessageThreadIds;

    private bool CanCreateGroup => !string.IsNullOrWhiteSpace(_newCircle.Name?.Trim());

    private bool CanSaveEditedGroup => _editingCircleId.HasValue && !string.IsNullOrWhiteSpace(_editingCircle.Name?.Trim());

    /// <summary>
    /// Both the normalized recipient and the trimmed body must be non-blank.
    /// </summary>
    private bool CanStartNewChat =>
        !string.IsNullOrWhiteSpace(NormalizeRecipientUserName(_newMessageRecipientUserName)) &&
        !string.IsNullOrWhiteSpace(_newMessageBody?.Trim());

    private bool ShouldStartFreshDirectMessageThread(string? recipientUserName)
    {
        // True when an archived thread with this user exists, matched ignoring case, that is tied
        // to neither a target nor a project.
        return AllDirectMessageThreads.Any(thread =>
            _archivedDirectMessageThreadIds.Contains(thread.Id) &&
            string.Equals(thread.OtherUserName, recipientUserName, StringComparison.OrdinalIgnoreCase) &&
            thread.CommunityTargetId is null &&
            thread.CollaborationProjectId is null);
    }

    /// <summary>
    /// The explicit Count check keeps an empty list from reporting as fully selected, since All is
    /// true on an empty sequence.
    /// </summary>
    private bool AreAllVisibleThreadsSelected =>
        VisibleDirectMessageThreads.Count > 0 && VisibleDirectMessageThreads.All(t => _selectedDirectMessageThreadIds.Contains(t.Id));

    private int TotalUnreadMessageCount => AllDirectMessageThreads.Count(IsThreadUnread);
    private int TotalUnreadCommunicationCount => TotalUnreadMessageCount + TotalUnreadGroupChatCount;

    /// <summary>
    /// Example: 1 pending invite, an owned project with 2 pending applications and 3 unread project
    /// chats across projects gives 6. A null hub gives 0.
    /// </summary>
    private int CollaborationAttentionCount =>
        (_hub?.PendingInvites.Count ?? 0)
        + (_hub?.RelevantProjects.Where(p => p.IsOwnedByCurrentUser).Sum(p => p.PendingApplicationCount) ?? 0)
        + (_hub?.RelevantProjects.Sum(p => p.UnreadProjectChatCount) ?? 0);

    private List<CommunityGroupChatSummaryDto> OrderedGroupChats =>
        (_hub?.CircleChats ?? [])
        .Concat(_hub?.ProjectChats ?? [])
        .OrderByDescending(c => c.UnreadCount > 0)
        .ThenByDescending(c => c.LastMessageAt ?? DateTime.MinValue)
        .ThenBy(c => GetGroupChatPrimaryLabel(c))
        .ToList();

    private List<CommunityGroupChatSummaryDto> ArchivedGroupChats =>
        (_hub?.ArchivedCircleChats ?? [])
        .Concat(_hub?.ArchivedProjectChats ?? [])
        .OrderByDescending(c => c.UnreadCount > 0)
        .ThenByDescending(c => c.ArchivedAt ?? c.LastMessageAt ?? DateTime.MinValue)
        .ThenBy(c => GetGroupChatPrimaryLabel(c))
        .ToList();

    private List<CommunityGroupChatSummaryDto> FilteredGroupChats =>
        (_showArchivedDirectMessages ? ArchivedGroupChats : OrderedGroupChats)
        .Where(c => _messageInboxScope switch
        {
            MessageInboxScope.PrivateMessages => false,
            MessageInboxScope.Groups => c.Kind == CommunityGroupChatKind.Circle,
            MessageInboxScope.Projects => c.Kind == CommunityGroupChatKind.Project,
            _ => true
        })
        .Where(c => !_showUnreadOnly || c.UnreadCount > 0)
        .ToList();
}
