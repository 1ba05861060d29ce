using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityCollaborationHub : ApplicationComponentBase
{
    private const int UserSuggestionMinimumLength = 2;

    private int TotalUnreadGroupChatCount =>
        OrderedGroupChats.Concat(ArchivedGroupChats).Count(c => c.UnreadCount > 0);

    /// <summary>
    /// First path segment of the current address, without query, e.g. "messages" or "targets".
    /// </summary>
    private string GetCurrentRoute()
    {
        var relative = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
        var path = relative.Split('?', '#')[0].Trim('/');
        var slash = path.IndexOf('/');
        return slash < 0 ? path : path[..slash];
    }

    private void ApplyRouteMode()
    {
        if (IsMessagesRoute)
        {
            _activeWorkspaceTab = CollaborationWorkspaceTab.Messages;
        }
    }

    private void ApplyRouteStateFromQuery()
    {
        if (TryParseWorkspaceTab(RequestedTab, out var tab))
        {
            _activeWorkspaceTab = tab;
        }

        if (TryParseMessageInboxScope(RequestedScope, out var scope))
        {
            _messageInboxScope = scope;
        }

        if (RequestedArchived.HasValue)
        {
            _showArchivedDirectMessages = RequestedArchived.Value;
        }

        if (RequestedUnreadOnly.HasValue)
        {
            _showUnreadOnly = RequestedUnreadOnly.Value;
        }

        if (!string.IsNullOrWhiteSpace(RequestedItemKey))
        {
            _selectedMessageInboxItemKey = RequestedItemKey;
            if (RequestedItemKey.StartsWith("dm:", StringComparison.Ordinal)
                && Guid.TryParse(RequestedItemKey[3..], out var requestedThreadId))
            {
                _selectedDirectMessageThreadId = requestedThreadId;
                _selectedGroupChatKey = null;
            }
            else
            {
                _selectedDirectMessageThreadId = Guid.Empty;
                _selectedGroupChatKey = RequestedItemKey;
            }
        }

        if (ThreadId.HasValue && ThreadId.Value != Guid.Empty)
        {
            _activeWorkspaceTab = CollaborationWorkspaceTab.Messages;
            _selectedDirectMessageThreadId = ThreadId.Value;
            _selectedMessageInboxItemKey = $"dm:{ThreadId.Value}";
            _selectedGroupChatKey = null;
        }
    }

    private async Task LoadMessagePreferencesAsync()
    {
        var archived = await PreferenceService.GetPreferenceAsync<List<Guid>>(ArchivedMessagesPreferenceKey, []);
        var forcedUnread = await PreferenceService.GetPreferenceAsync<List<Guid>>(ForcedUnreadMessagesPreferenceKey, []);
        _archivedDirectMessageThreadIds.Clear();
        _archivedDirectMessageThreadIds.UnionWith(archived ?? []);
        _forcedUnreadDirectMessageThreadIds.Clear();
        _forcedUnreadDirectMessageThreadIds.UnionWith(forcedUnread ?? []);
    }

    private async Task SaveMessagePreferencesAsync()
    {
        await PreferenceService.SetPreferenceAsync(ArchivedMessagesPreferenceKey, _archivedDirectMessageThreadIds.ToList());
        await PreferenceService.SetPreferenceAsync(ForcedUnreadMessagesPreferenceKey, _forcedUnreadDirectMessageThreadIds.ToList());
    }

    /// <summary>
    /// A thread is unread when the server counts unread messages or the user marked it unread.
    /// </summary>
    private bool IsThreadUnread(CommunityDirectMessageThreadDto thread)
        => thread.UnreadCount > 0 || _forcedUnreadDirectMessageThreadIds.Contains(thread.Id);

    /// <summary>
    /// Brings the selection keys in line with what the inbox shows. A selected private thread that
    /// still exists is kept when preserveSelectedThread is set (an address or a just-sent message
    /// may point at it); otherwise the selected item, or the first visible one, wins.
    /// </summary>
    private void SyncMessageSelection(bool preserveSelectedThread = false, bool syncGroupChat = true)
    {
        if (preserveSelectedThread
            && _selectedDirectMessageThreadId != Guid.Empty
            && AllDirectMessageThreads.Any(t => t.Id == _selectedDirectMessageThreadId))
        {
            _selectedMessageInboxItemKey = $"dm:{_selectedDirectMessageThreadId}";
            _selectedGroupChatKey = null;
            if (syncGroupChat)
            {
                _selectedGroupChat = null;
            }

            return;
        }

        var item = SelectedMessageInboxItem;
        if (item is null)
        {
            _selectedMessageInboxItemKey = null;
            _selectedDirectMessageThreadId = Guid.Empty;
            _selectedGroupChatKey = null;
            if (syncGroupChat)
            {
                _selectedGroupChat = null;
            }

            return;
        }

        _selectedMessageInboxItemKey = GetMessageInboxItemKey(item);
        if (item.DirectMessageThread is not null)
        {
            _selectedDirectMessageThreadId = item.DirectMessageThread.Id;
            _selectedGroupChatKey = null;
            if (syncGroupChat)
            {
                _selectedGroupChat = null;
            }
        }
        else if (item.GroupChatSummary is not null)
        {
            _selectedDirectMessageThreadId = Guid.Empty;
            _selectedGroupChatKey = GetGroupChatKey(item.GroupChatSummary);
            if (syncGroupChat && _selectedGroupChat is not null && GetGroupChatKey(_selectedGroupChat) != _selectedGroupChatKey)
            {
                _selectedGroupChat = null;
            }
        }
    }

    private void QueueDirectMessageScrollToBottom()
    {
        if (SelectedDirectMessageThread is not null)
        {
            _shouldScrollDirectMessagesToBottom = true;
        }
    }

    /// <summary>
    /// Loads the group room the selection key names, unless that room is already loaded. The
    /// mobile detail state is kept as it was, since this follows a selection rather than a click.
    /// </summary>
    private async Task SyncGroupChatSelectionAsync()
    {
        if (string.IsNullOrWhiteSpace(_selectedGroupChatKey))
        {
            _selectedGroupChat = null;
            return;
        }

        if (_selectedGroupChat is not null && GetGroupChatKey(_selectedGroupChat) == _selectedGroupChatKey)
        {
            return;
        }

        var summary = FilteredGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == _selectedGroupChatKey)
                      ?? OrderedGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == _selectedGroupChatKey)
                      ?? ArchivedGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == _selectedGroupChatKey);
        if (summary is null)
        {
            _selectedGroupChat = null;
            return;
        }

        var showDetail = _showMobileMessageDetail;
        await SelectGroupChatAsync(summary);
        _showMobileMessageDetail = showDetail;
    }

    private async Task SelectDirectMessageThreadAsync(Guid threadId)
    {
        _showMobileMessageDetail = true;
        _selectedDirectMessageThreadId = threadId;
        _selectedMessageInboxItemKey = $"dm:{threadId}";
        _directMessageReplyBody = null;
        QueueDirectMessageScrollToBottom();

        var thread = AllDirectMessageThreads.FirstOrDefault(t => t.Id == threadId);
        if (thread is not null && IsThreadUnread(thread))
        {
            try
            {
                if (thread.UnreadCount > 0)
                {
                    await CommunityTargetService.MarkDirectMessageThreadReadAsync(threadId);
                    thread.UnreadCount = 0;
                }

                if (_forcedUnreadDirectMessageThreadIds.Remove(threadId))
                {
                    await SaveMessagePreferencesAsync();
                }
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        await PersistRouteStateAsync();
    }

    private async Task ReplyInThreadAsync(Guid threadId)
    {
        if (string.IsNullOrWhiteSpace(_directMessageReplyBody))
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.SendDirectMessageAsync(threadId, new CommunityDirectMessageSendDto
            {
                Body = _directMessageReplyBody.Trim()
            });
            _directMessageReplyBody = null;
            _selectedDirectMessageThreadId = threadId;
            await LoadAsync();
            _selectedDirectMessageThreadId = threadId;
            SyncMessageSelection(true);
            QueueDirectMessageScrollToBottom();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private static string NormalizeRecipientUserName(string? value)
        => (value ?? string.Empty).Trim().TrimStart('@').Trim();

    private void OpenNewChatComposer()
    {
        _activeWorkspaceTab = CollaborationWorkspaceTab.Messages;
        _showNewChatComposer = true;
    }

    private void CloseNewChatComposer()
    {
        _showNewChatComposer = false;
        _newMessageRecipientUserName = string.Empty;
        _newMessageRecipientDisplayName = string.Empty;
        _newMessageBody = string.Empty;
        _newMessageRecipientSuggestions = [];
    }

    private void PrefillDirectMessageRecipient(string? userName, string? displayName)
    {
        _newMessageRecipientUserName = userName ?? string.Empty;
        _newMessageRecipientDisplayName = displayName ?? string.Empty;
        _newMessageRecipientSuggestions = [];
        OpenNewChatComposer();
    }

    private async Task OnNewMessageRecipientInputAsync(ChangeEventArgs args)
    {
        _newMessageRecipientUserName = args.Value?.ToString() ?? string.Empty;
        _newMessageRecipientDisplayName = string.Empty;
        _newMessageRecipientSuggestions = await SearchUsersAsync(_newMessageRecipientUserName);
    }

    private void ApplyRecipientSuggestion(CommunityPublicUserLookupDto suggestion)
    {
        _newMessageRecipientUserName = suggestion.UserName;
        _newMessageRecipientDisplayName = suggestion.PublicLabel;
        _newMessageRecipientSuggestions = [];
    }

    /// <summary>
    /// Starts a private chat with the first message. When an archived general chat with the same
    /// recipient exists, a fresh thread is asked for instead of reviving the archived one.
    /// </summary>
    private async Task StartConversationAsync()
    {
        if (!CanStartNewChat)
        {
            return;
        }

        var recipient = NormalizeRecipientUserName(_newMessageRecipientUserName);
        try
        {
            _error = null;
            _success = null;
            var thread = await CommunityTargetService.CreateDirectMessageThreadAsync(new CommunityDirectMessageThreadCreateDto
            {
                RecipientUserName = recipient,
                MessageBody = _newMessageBody.Trim(),
                ForceNewThread = ShouldStartFreshDirectMessageThread(recipient)
            });

            CloseNewChatComposer();
            _showArchivedDirectMessages = false;
            if (thread is not null)
            {
                if (_archivedDirectMessageThreadIds.Remove(thread.Id))
                {
                    await SaveMessagePreferencesAsync();
                }

                _selectedDirectMessageThreadId = thread.Id;
            }

            _success = "Chat started.";
            await LoadAsync();
            SyncMessageSelection(true);
            QueueDirectMessageScrollToBottom();
            await PersistRouteStateAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task SetArchiveModeAsync(bool showArchived)
    {
        _showArchivedDirectMessages = showArchived;
        _selectedDirectMessageThreadIds.Clear();
        SyncMessageSelection(syncGroupChat: false);
        await SyncGroupChatSelectionAsync();
        await PersistRouteStateAsync();
    }

    private async Task ToggleUnreadOnlyAsync()
    {
        _showUnreadOnly = !_showUnreadOnly;
        SyncMessageSelection(syncGroupChat: false);
        await SyncGroupChatSelectionAsync();
        await PersistRouteStateAsync();
    }

    private void ToggleSelectAllVisibleThreads()
    {
        if (AreAllVisibleThreadsSelected)
        {
            foreach (var thread in VisibleDirectMessageThreads)
            {
                _selectedDirectMessageThreadIds.Remove(thread.Id);
            }

            return;
        }

        foreach (var thread in VisibleDirectMessageThreads)
        {
            _selectedDirectMessageThreadIds.Add(thread.Id);
        }
    }

    private void ToggleDirectMessageThreadSelection(Guid threadId)
    {
        if (!_selectedDirectMessageThreadIds.Add(threadId))
        {
            _selectedDirectMessageThreadIds.Remove(threadId);
        }
    }

    private async Task MarkSelectedThreadsReadAsync()
    {
        var threadIds = _selectedDirectMessageThreadIds.ToList();
        if (threadIds.Count == 0)
        {
            return;
        }

        try
        {
            foreach (var thread in AllDirectMessageThreads.Where(t => threadIds.Contains(t.Id)))
            {
                if (thread.UnreadCount > 0)
                {
                    await CommunityTargetService.MarkDirectMessageThreadReadAsync(thread.Id);
                }

                _forcedUnreadDirectMessageThreadIds.Remove(thread.Id);
            }

            _selectedDirectMessageThreadIds.Clear();
            await SaveMessagePreferencesAsync();
            _success = threadIds.Count == 1 ? "Chat marked as read." : "Chats marked as read.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task MarkSelectedThreadsUnreadAsync()
    {
        var threadIds = _selectedDirectMessageThreadIds.ToList();
        if (threadIds.Count == 0)
        {
            return;
        }

        foreach (var threadId in threadIds)
        {
            _forcedUnreadDirectMessageThreadIds.Add(threadId);
        }

        _selectedDirectMessageThreadIds.Clear();
        await SaveMessagePreferencesAsync();
        _success = threadIds.Count == 1 ? "Chat marked as unread." : "Chats marked as unread.";
    }

    private async Task SelectWorkspaceTabAsync(CollaborationWorkspaceTab tab)
    {
        _activeWorkspaceTab = tab;
        if (tab == CollaborationWorkspaceTab.Messages)
        {
            SyncMessageSelection(true);
            QueueDirectMessageScrollToBottom();
            await SyncGroupChatSelectionAsync();
        }

        await PersistRouteStateAsync();
    }

    private string GetWorkspaceTabClass(CollaborationWorkspaceTab tab)
    {
        return _activeWorkspaceTab == tab
            ? "inline-flex items-center gap-2 rounded-full border border-sky-300 bg-sky-50 px-3 py-1.5 text-sm font-semibold text-sky-800 dark:border-sky-900 dark:bg-sky-950/30 dark:text-sky-200"
            : "inline-flex items-center gap-2 rounded-full border border-transparent px-3 py-1.5 text-sm font-semibold text-slate-600 hover:border-slate-200 hover:bg-white/70 dark:text-slate-300 dark:hover:border-slate-800 dark:hover:bg-slate-900/70";
    }

    private async Task RespondToInviteAsync(Guid circleId, CommunityTargetCollaborationCircleMembershipStatus status)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.RespondToCollaborationCircleInviteAsync(circleId, new CommunityTargetCollaborationCircleDecisionDto
            {
                Status = status
            });
            _success = status == CommunityTargetCollaborationCircleMembershipStatus.Declined ? "Invite declined." : "Invite accepted.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private void OpenCreateGroupDialog()
    {
        _newCircle = new CommunityTargetCollaborationCircleUpsertDto();
        _showCreateGroup = true;
        _isCreateGroupDialogOpen = false;
    }

    private async Task CloseCreateGroupDialog()
    {
        if (_isCreateGroupDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("closeDialog", _createGroupDialogRef);
        }

        _showCreateGroup = false;
        _isCreateGroupDialogOpen = false;
    }

    private async Task CreateCircleAsync()
    {
        if (!CanCreateGroup)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            var circle = await CommunityTargetService.CreateCollaborationCircleAsync(new CommunityTargetCollaborationCircleUpsertDto
            {
                Name = _newCircle.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(_newCircle.Description) ? null : _newCircle.Description.Trim()
            });
            await CloseCreateGroupDialog();
            _success = "Group created.";
            await LoadAsync();
            if (circle is not null)
            {
                _expandedGroupIds.Add(circle.Id);
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private void OpenEditCircleDialog(CommunityTargetCollaborationCircleDto circle)
    {
        _editingCircleId = circle.Id;
        _editingCircle = new CommunityTargetCollaborationCircleUpsertDto
        {
            Name = circle.Name,
            Description = circle.Description
        };
        _showEditCircleDialog = true;
        _isEditGroupDialogOpen = false;
    }

    private async Task CloseEditCircleDialog()
    {
        if (_isEditGroupDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("closeDialog", _editGroupDialogRef);
        }

        _showEditCircleDialog = false;
        _isEditGroupDialogOpen = false;
        _editingCircleId = null;
    }

    private async Task SaveCircleAsync()
    {
        if (!CanSaveEditedGroup || !_editingCircleId.HasValue)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.UpdateCollaborationCircleAsync(_editingCircleId.Value, new CommunityTargetCollaborationCircleUpsertDto
            {
                Name = _editingCircle.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(_editingCircle.Description) ? null : _editingCircle.Description.Trim()
            });
            await CloseEditCircleDialog();
            _success = "Group updated.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Deleting from the edit dialog asks for confirmation first; the group is only deleted by
    /// HandleDeleteCircleConfirmAsync(true).
    /// </summary>
    private async Task DeleteCircleAsync()
    {
        if (!_editingCircleId.HasValue)
        {
            return;
        }

        var circleId = _editingCircleId.Value;
        var name = AllGroups.FirstOrDefault(c => c.Id == circleId)?.Name ?? _editingCircle.Name;
        await CloseEditCircleDialog();
        _pendingDeleteCircleId = circleId;
        _deleteCircleConfirmMessage = $"Delete the group \"{name}\"? Its members and group chat are removed.";
        _showDeleteCircleConfirmDialog = true;
        _isDeleteCircleConfirmDialogOpen = false;
    }

    private async Task HandleDeleteCircleConfirmAsync(bool confirmed)
    {
        if (_isDeleteCircleConfirmDialogOpen)
        {
            await JSRuntime.InvokeVoidAsync("closeDialog", _deleteCircleConfirmDialogRef);
        }

        _showDeleteCircleConfirmDialog = false;
        _isDeleteCircleConfirmDialogOpen = false;
        var circleId = _pendingDeleteCircleId;
        _pendingDeleteCircleId = null;
        _deleteCircleConfirmMessage = string.Empty;
        if (!confirmed || !circleId.HasValue)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.DeleteCollaborationCircleAsync(circleId.Value);
            _success = "Group deleted.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task RemoveMemberAsync(Guid circleId, Guid userId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.RemoveUserFromCollaborationCircleAsync(circleId, userId);
            _success = "Member removed.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task UpdateMemberRoleAsync(Guid circleId, Guid userId, CommunityTargetCollaborationCircleRole role)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.UpdateCollaborationCircleMemberRoleAsync(circleId, userId, new CommunityTargetCollaborationCircleMemberRoleUpdateDto
            {
                Role = role
            });
            _success = "Member role updated.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private string? GetInviteUserName(Guid circleId)
        => _circleInviteUserNames.GetValueOrDefault(circleId);

    private List<CommunityPublicUserLookupDto> GetCircleInviteSuggestions(Guid circleId)
        => _circleInviteUserSuggestions.GetValueOrDefault(circleId) ?? [];

    private async Task OnCircleInviteInputAsync(Guid circleId, ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        _circleInviteUserNames[circleId] = value;
        _circleInviteUserSuggestions[circleId] = await SearchUsersAsync(value);
    }

    private void ApplyCircleInviteSuggestion(Guid circleId, CommunityPublicUserLookupDto suggestion)
    {
        _circleInviteUserNames[circleId] = suggestion.UserName;
        _circleInviteUserSuggestions[circleId] = [];
    }

    private async Task InviteToCircleAsync(Guid circleId)
    {
        var userName = NormalizeRecipientUserName(GetInviteUserName(circleId));
        if (string.IsNullOrWhiteSpace(userName))
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.InviteUserToCollaborationCircleAsync(circleId, new CommunityTargetCollaborationCircleInviteDto
            {
                UserName = userName
            });
            _success = $"Invite sent to @{userName}.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private static string GetCommunityUserAvatarText(CommunityPublicUserLookupDto user)
        => GetDirectMessageAvatarText(user.PublicLabel, user.UserName);

    private async Task AddTrustedCollaboratorByUserAsync(Guid collaboratorUserId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.AddTrustedCollaboratorByUserAsync(collaboratorUserId);
            _success = "Added to trusted collaborators.";
            await LoadAsync();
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
            _success = "Removed from trusted collaborators.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Public user lookup for the recipient and invite fields; shorter input gives no suggestions.
    /// </summary>
    private async Task<List<CommunityPublicUserLookupDto>> SearchUsersAsync(string? input)
    {
        var query = NormalizeRecipientUserName(input);
        if (query.Length < UserSuggestionMinimumLength)
        {
            return [];
        }

        try
        {
            return (await CommunityTargetService.SearchPublicCommunityUsersAsync(query)).ToList();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            return [];
        }
    }
}
