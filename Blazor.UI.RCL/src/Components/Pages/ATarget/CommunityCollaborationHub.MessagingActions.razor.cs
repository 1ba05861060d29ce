/*
 * Handles the messaging and collaboration actions of the community collaboration hub: archiving
 * private threads and toggling their read state, selecting and paging group chat rooms, sending
 * replies, reporting messages and reviews, sharing and joining invite links, and navigating to
 * target details, profiles and back. Handlers change shared component fields (the selected,
 * archived and forced-unread thread id sets, selection keys, reply drafts, scroll flags and
 * _error/_success) and then call SaveMessagePreferencesAsync, LoadAsync or PersistRouteStateAsync.
 * Opening a room goes through SelectGroupChatAsync, which fetches the first page and, when the
 * summary reported unread messages, marks the room read on the server and zeroes the local counts.
 * Where a handler wraps its calls in try/catch, a failure shows its exception message in _error.
 * The remaining members build dropdown items, Tailwind class strings and empty-state text for the
 * markup.
 */
using System.Net.Http;
using Blazor.Model.Enums;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.ATarget;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Inputs;
using System.Security.Claims;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityCollaborationHub : ApplicationComponentBase
{
    /// <summary>
    /// Archives every thread in the multi-selection. The set is copied to a list first because it
    /// is cleared below, and the count is still needed afterwards to choose between the singular
    /// and plural message.
    /// </summary>
    private async Task ArchiveSelectedThreadsAsync()
    {
        var threadIds = _selectedDirectMessageThreadIds.ToList();
        if (threadIds.Count == 0)
        {
            // With nothing selected, no preferences are saved and no message is set.
            return;
        }

        foreach (var threadId in threadIds)
        {
            _archivedDirectMessageThreadIds.Add(threadId);
            // An archived thread also loses its forced-unread flag, so an id never stays in both
            // sets through this path.
            _forcedUnreadDirectMessageThreadIds.Remove(threadId);
        }

        _selectedDirectMessageThreadIds.Clear();
        // Preferences are saved once, after the loop and the cleared selection, rather than once
        // per thread.
        await SaveMessagePreferencesAsync();
        // Turns on the archived listing, the same flag GetMessagesModeButtonClass and
        // GetMessagesEmptyStateMessage read.
        _showArchivedDirectMessages = true;
        _success = threadIds.Count == 1 ? "Chat deleted." : "Chats deleted.";
        // Both selection syncs run last, after the sets and the view flag already hold their new
        // values.
        SyncMessageSelection();
        await SyncGroupChatSelectionAsync();
    }

    /// <summary>
    /// Flips a private thread between read and unread. Marking read is a server call plus removal
    /// of the local forced-unread flag; marking unread makes no server call and only adds the id to
    /// _forcedUnreadDirectMessageThreadIds, so that state is stored only through
    /// SaveMessagePreferencesAsync.
    /// </summary>
    private async Task ToggleThreadReadStateAsync(CommunityDirectMessageThreadDto thread)
    {
        if (IsThreadUnread(thread))
        {
            await CommunityTargetService.MarkDirectMessageThreadReadAsync(thread.Id);
            _forcedUnreadDirectMessageThreadIds.Remove(thread.Id);
            _success = "Chat marked as read.";
        }
        else
        {
            _forcedUnreadDirectMessageThreadIds.Add(thread.Id);
            _success = "Chat marked as unread.";
        }

        await SaveMessagePreferencesAsync();
        // Both branches save preferences and then reload.
        await LoadAsync();
    }

    /// <summary>
    /// Single-thread form of ArchiveSelectedThreadsAsync, reached from the thread menu's "archive"
    /// item; it also drops the thread from the multi-selection.
    /// </summary>
    private async Task ArchiveThreadAsync(CommunityDirectMessageThreadDto thread)
    {
        _archivedDirectMessageThreadIds.Add(thread.Id);
        _forcedUnreadDirectMessageThreadIds.Remove(thread.Id);
        _selectedDirectMessageThreadIds.Remove(thread.Id);
        // The reply draft is one shared field, so it is cleared rather than left for whichever
        // thread is shown next.
        _directMessageReplyBody = null;
        await SaveMessagePreferencesAsync();
        _showArchivedDirectMessages = true;
        _success = "Chat deleted.";
        SyncMessageSelection();
        await SyncGroupChatSelectionAsync();
    }

    /// <summary>
    /// Opens an inbox item, which carries either a private thread or a group chat summary. The
    /// other kind's selection and draft are cleared first so only one conversation is open. If both
    /// are set, the thread wins because it is checked first; if neither is set, only the mobile
    /// flag and an empty key change.
    /// </summary>
    private async Task SelectMessageInboxItemAsync(MessageInboxItem item)
    {
        _showMobileMessageDetail = true;
        _selectedMessageInboxItemKey = GetMessageInboxItemKey(item);

        if (item.DirectMessageThread is not null)
        {
            _selectedGroupChatKey = null;
            _selectedGroupChat = null;
            _groupChatReplyBody = null;
            await SelectDirectMessageThreadAsync(item.DirectMessageThread.Id);
            return;
        }

        if (item.GroupChatSummary is not null)
        {
            _selectedDirectMessageThreadId = Guid.Empty;
            _directMessageReplyBody = null;
            await SelectGroupChatAsync(item.GroupChatSummary);
        }
    }

    /// <summary>
    /// Makes a room the open chat by fetching page 1 with GroupChatPageSize messages. A circle room
    /// with a CircleId uses the circle endpoint; otherwise a CollaborationProjectId picks the
    /// project endpoint; a summary with neither leaves _selectedGroupChat null.
    /// </summary>
    private async Task SelectGroupChatAsync(CommunityGroupChatSummaryDto chatSummary)
    {
        _showMobileMessageDetail = true;
        _selectedGroupChatKey = GetGroupChatKey(chatSummary);
        _selectedMessageInboxItemKey = GetGroupChatKey(chatSummary);
        // The unread count is read before any service call, because MarkSelectedGroupChatReadAsync
        // later sets it to zero on this same summary object.
        _shouldScrollGroupChatToUnread = chatSummary.UnreadCount > 0;
        var hadUnreadMessages = chatSummary.UnreadCount > 0;

        try
        {
            _error = null;
            _selectedGroupChat = chatSummary.Kind == CommunityGroupChatKind.Circle && chatSummary.CircleId.HasValue
                ? await CommunityTargetService.GetCircleChatAsync(chatSummary.CircleId.Value, 1, GroupChatPageSize)
                : chatSummary.CollaborationProjectId.HasValue
                    ? await CommunityTargetService.GetCollaborationProjectChatAsync(chatSummary.CollaborationProjectId.Value, 1, GroupChatPageSize)
                    : null;

            // Marking read needs the loaded chat, since the last-read time is taken from its
            // messages.
            if (hadUnreadMessages && _selectedGroupChat is not null)
            {
                await MarkSelectedGroupChatReadAsync(chatSummary, _selectedGroupChat);
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }

        // Runs outside the try, so the selection keys are persisted even when loading or marking
        // failed.
        await PersistRouteStateAsync();
    }

    /// <summary>
    /// Marks a room read on the server, then mirrors that on both the loaded chat and its summary
    /// so list and detail agree without another load. When the summary has neither a usable circle
    /// id nor a project id, it returns before changing anything.
    /// </summary>
    private async Task MarkSelectedGroupChatReadAsync(CommunityGroupChatSummaryDto chatSummary, CommunityGroupChatDto chat)
    {
        if (chatSummary.Kind == CommunityGroupChatKind.Circle && chatSummary.CircleId.HasValue)
        {
            await CommunityTargetService.MarkCircleChatReadAsync(chatSummary.CircleId.Value);
        }
        else if (chatSummary.CollaborationProjectId.HasValue)
        {
            await CommunityTargetService.MarkCollaborationProjectChatReadAsync(chatSummary.CollaborationProjectId.Value);
        }
        else
        {
            return;
        }

        // Last-read time is the newest loaded message's CreatedAt; with no messages the chat's
        // previous value is kept. Example: messages created at t1 and a later t2 give t2.
        DateTime? lastReadAt = chat.Messages.Count > 0
            ? chat.Messages.Max(m => m.CreatedAt)
            : chat.CurrentUserLastReadAt;

        chat.UnreadCount = 0;
        chat.CurrentUserLastReadAt = lastReadAt;
        chatSummary.UnreadCount = 0;
        chatSummary.CurrentUserLastReadAt = lastReadAt;
        SetGroupChatUnreadCount(chatSummary, 0);
        // Nothing is unread any more, so the pending scroll to unread messages is dropped.
        _shouldScrollGroupChatToUnread = false;
    }

    /// <summary>
    /// Changing the inbox scope resets every selection, draft, mobile-detail and scroll flag, so
    /// nothing from the previous scope stays open, then syncs selection and persists the route.
    /// </summary>
    private async Task SetMessageInboxScopeAsync(MessageInboxScope scope)
    {
        _messageInboxScope = scope;
        _selectedMessageInboxItemKey = null;
        _selectedDirectMessageThreadId = Guid.Empty;
        _selectedGroupChatKey = null;
        _selectedGroupChat = null;
        _showMobileMessageDetail = false;
        _directMessageReplyBody = null;
        _groupChatReplyBody = null;
        _shouldScrollDirectMessagesToBottom = false;
        _shouldScrollGroupChatToUnread = false;
        // SyncMessageSelection is told not to handle the group chat, which is synced by the
        // awaited call that follows.
        SyncMessageSelection(syncGroupChat: false);
        await SyncGroupChatSelectionAsync();
        await PersistRouteStateAsync();
    }

    /// <summary>
    /// Sends the draft to the open room, then reloads and reopens that room. No open room or a
    /// blank or whitespace-only draft does nothing.
    /// </summary>
    private async Task ReplyInSelectedGroupChatAsync()
    {
        if (_selectedGroupChat is null || string.IsNullOrWhiteSpace(_groupChatReplyBody))
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            if (_selectedGroupChat.Kind == CommunityGroupChatKind.Circle
                && _selectedGroupChat.CircleId.HasValue)
            {
                await CommunityTargetService.SendCircleChatMessageAsync(
                    _selectedGroupChat.CircleId.Value,
                    new CommunityGroupChatSendDto { Body = _groupChatReplyBody });
            }
            else if (_selectedGroupChat.CollaborationProjectId.HasValue)
            {
                await CommunityTargetService.SendCollaborationProjectChatMessageAsync(
                    _selectedGroupChat.CollaborationProjectId.Value,
                    new CommunityGroupChatSendDto { Body = _groupChatReplyBody });
            }

            _groupChatReplyBody = null;
            // The key is captured before LoadAsync so the room can be found again in the reloaded
            // lists; the lookup tries filtered, then ordered, then archived chats, taking the
            // first match.
            var selectedKey = _selectedGroupChatKey;
            await LoadAsync();
            var updatedChat = FilteredGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == selectedKey)
                              ?? OrderedGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == selectedKey)
                              ?? ArchivedGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == selectedKey);

            if (updatedChat is not null)
            {
                // Cleared before reselecting; SelectGroupChatAsync sets it again only if the
                // refreshed summary still reports unread messages.
                _shouldScrollGroupChatToUnread = false;
                await SelectGroupChatAsync(updatedChat);
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Loads the next older page of the open room. Does nothing when no room is open or the room
    /// reports no older messages.
    /// </summary>
    private async Task LoadOlderSelectedGroupChatMessagesAsync()
    {
        if (_selectedGroupChat is null || !_selectedGroupChat.HasOlderMessages)
        {
            return;
        }

        try
        {
            _error = null;
            // Example: with page 1 open, page 2 is requested using the open chat's own PageSize.
            var pageNumber = _selectedGroupChat.PageNumber + 1;
            CommunityGroupChatDto? olderChat =
                _selectedGroupChat.Kind == CommunityGroupChatKind.Circle && _selectedGroupChat.CircleId.HasValue
                    ? await CommunityTargetService.GetCircleChatAsync(_selectedGroupChat.CircleId.Value, pageNumber, _selectedGroupChat.PageSize)
                    : _selectedGroupChat.CollaborationProjectId.HasValue
                        ? await CommunityTargetService.GetCollaborationProjectChatAsync(_selectedGroupChat.CollaborationProjectId.Value, pageNumber, _selectedGroupChat.PageSize)
                        : null;

            if (olderChat is null)
            {
                return;
            }

            // The currently shown messages are appended after the fetched older page, and the
            // fetched DTO replaces the open chat, so its PageNumber and HasOlderMessages drive the
            // next call.
            olderChat.Messages.AddRange(_selectedGroupChat.Messages);
            _selectedGroupChat = olderChat;
            _shouldScrollGroupChatToUnread = false;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Builds a public share link for a circle invite. The code is escaped into the path, and the
    /// whole path is escaped again as the route value: a code "ab c" becomes "ab%20c" in the path
    /// and "ab%2520c" in the final link. A null code leaves the path ending in "/invite/".
    /// </summary>
    private string GetInviteLink(CommunityTargetCollaborationCircleDto circle)
    {
        var path = "/targets/community/collaboration/invite/" + Uri.EscapeDataString(circle.InviteCode ?? string.Empty);
        return AstroManagerLinkService.ToPublicShareUrl("/open?route=" + Uri.EscapeDataString(path));
    }

    /// <summary>
    /// Navigates in-app to the target's detail page; a workspace parameter is added only when the
    /// collaboration workspace is requested.
    /// </summary>
    private void OpenCommunityTargetFromHub(Guid communityTargetId, bool openCollaborationWorkspace = false)
    {
        NavigationManager.NavigateTo(
            GetCommunityTargetDetailUrl(communityTargetId, openCollaborationWorkspace ? "collaboration" : null),
            forceLoad: false);
    }

    /// <summary>
    /// Shows the target in a dialog instead of navigating. The workspace is "collaboration" or
    /// "details", and a blank title falls back to "Community Target".
    /// </summary>
    private void OpenCommunityTargetDialogFromHub(
        Guid communityTargetId,
        string? title,
        bool openCollaborationWorkspace = false)
    {
        _communityTargetDetailDialogTargetId = communityTargetId;
        _communityTargetDetailDialogWorkspace = openCollaborationWorkspace ? "collaboration" : "details";
        _communityTargetDetailDialogTitle = string.IsNullOrWhiteSpace(title) ? "Community Target" : title;
        _communityTargetDetailDialogVisible = true;
    }

    /// <summary>
    /// Hides the dialog and puts its fields back to the values shown here, finishing synchronously
    /// with a completed task.
    /// </summary>
    private Task CloseCommunityTargetDetailDialogAsync()
    {
        _communityTargetDetailDialogVisible = false;
        _communityTargetDetailDialogTargetId = null;
        _communityTargetDetailDialogWorkspace = "collaboration";
        _communityTargetDetailDialogTitle = "Community Target";
        return Task.CompletedTask;
    }

    /// <summary>
    /// The detail URL carries the hub's current relative URI as returnUrl and a fixed
    /// "Collaboration Hub" label. Example: workspace "collaboration" appends
    /// "&amp;workspace=collaboration"; null or blank appends nothing.
    /// </summary>
    private string GetCommunityTargetDetailUrl(Guid communityTargetId, string? workspace = null)
    {
        var currentUri = GetCurrentRelativeUri();
        var returnLabel = "Collaboration Hub";

        var detailUrl = $"/targets/community/{communityTargetId}?returnUrl={Uri.EscapeDataString(currentUri)}&returnLabel={Uri.EscapeDataString(returnLabel)}";
        var workspaceSuffix = string.IsNullOrWhiteSpace(workspace)
            ? string.Empty
            : "&workspace=" + Uri.EscapeDataString(workspace);
        return detailUrl + workspaceSuffix;
    }

    /// <summary>
    /// Path, query and fragment of the current address, without scheme or host, so it can be passed
    /// along as a local returnUrl.
    /// </summary>
    private string GetCurrentRelativeUri()
    {
        var currentUri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        return currentUri.PathAndQuery + currentUri.Fragment;
    }

    private void NavigateBack()
    {
        if (!string.IsNullOrWhiteSpace(ReturnUrl))
        {
            // ReturnUrl arrives escaped and is unescaped before navigating; without it, or when it
            // is not a local path, the hub returns to the community page.
            var returnUrl = Uri.UnescapeDataString(ReturnUrl);
            if (AstroManagerLinkParser.IsLocalPath(returnUrl))
            {
                NavigationManager.NavigateTo(returnUrl, forceLoad: false);
                return;
            }
        }

        NavigationManager.NavigateTo("/targets/community", forceLoad: false);
    }

    /// <summary>
    /// Unescaped like ReturnUrl in NavigateBack; a blank label gives "Back".
    /// </summary>
    private string GetBackLabel()
    {
        return string.IsNullOrWhiteSpace(ReturnLabel)
            ? "Back"
            : Uri.UnescapeDataString(ReturnLabel);
    }

    /// <summary>
    /// Calls the JavaScript function shareContent with a title, text and the invite URL, then reads
    /// its JSON result. Missing properties default to false for success and cancelled and to null
    /// for method and error.
    /// </summary>
    private async Task ShareInviteLinkAsync(CommunityTargetCollaborationCircleDto circle)
    {
        var inviteLink = GetInviteLink(circle);
        try
        {
            var result = await JSRuntime.InvokeAsync<JsonElement>(
                "shareContent",
                new
                {
                    title = $"Join {circle.Name}",
                    text = $"Join the collaboration group \"{circle.Name}\" in AstroManager.",
                    url = inviteLink
                });

            // GetBoolean throws when the property is not a JSON boolean, and that ends in the
            // catch below.
            var succeeded = result.TryGetProperty("success", out var successElement) && successElement.GetBoolean();
            var cancelled = result.TryGetProperty("cancelled", out var cancelledElement) && cancelledElement.GetBoolean();
            var method = result.TryGetProperty("method", out var methodElement)
                ? methodElement.GetString()
                : null;
            var errorMessage = result.TryGetProperty("error", out var errorElement)
                ? errorElement.GetString()
                : null;

            // A cancel is not treated as an error: _error is cleared and no message is set. Any
            // other failure is thrown and caught below, so the returned error text, or the
            // default, ends up in _error.
            if (!succeeded)
            {
                if (cancelled)
                {
                    _error = null;
                    return;
                }

                throw new InvalidOperationException(string.IsNullOrWhiteSpace(errorMessage)
                    ? "Unable to share invite link."
                    : errorMessage);
            }

            _error = null;
            // A method of "clipboard" or "execCommand" (case-insensitive) gives the copied
            // message; any other value, including null, gives the ready-to-share message.
            _success = string.Equals(method, "clipboard", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(method, "execCommand", StringComparison.OrdinalIgnoreCase)
                ? "Invite link copied to clipboard."
                : "Invite link ready to share.";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Joins a circle by invite code, puts the returned circle's name into the success message,
    /// then reloads. A failure in the join or the reload lands in _error.
    /// </summary>
    private async Task JoinViaInviteLinkAsync(string inviteCode)
    {
        try
        {
            _error = null;
            _success = null;
            var joined = await CommunityTargetService.JoinCollaborationCircleByInviteCodeAsync(inviteCode);
            _success = $"You joined the collaboration group \"{joined.Name}\".";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// The user name is escaped into the path, and the same returnUrl/returnLabel pair as the
    /// detail link is added so the profile page can lead back here.
    /// </summary>
    private void OpenUserProfile(string userName)
    {
        var currentUri = GetCurrentRelativeUri();
        var returnLabel = "Collaboration Hub";
        NavigationManager.NavigateTo(
            $"/targets/community/users/{Uri.EscapeDataString(userName)}?returnUrl={Uri.EscapeDataString(currentUri)}&returnLabel={Uri.EscapeDataString(returnLabel)}",
            forceLoad: false);
    }

    /// <summary>
    /// Menu for a private thread. The ids "toggle-read" and "archive" must match the cases in
    /// HandleThreadActionSelected; the read item's text and icon follow hasUnread.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetThreadActionMenuItems(bool hasUnread)
    {
        yield return new AmDropdownItem
        {
            Id = "toggle-read",
            Text = hasUnread ? "Mark read" : "Mark unread",
            IconCss = hasUnread ? "e-icons e-eye" : "e-icons e-eye-slash"
        };

        yield return new AmDropdownItem
        {
            Id = "archive",
            Text = "Delete",
            IconCss = "e-icons e-trash"
        };
    }

    /// <summary>
    /// Rooms get only the read toggle; HandleGroupChatActionSelected ignores any other id.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetGroupChatActionMenuItems(bool hasUnread)
    {
        yield return new AmDropdownItem
        {
            Id = "toggle-read",
            Text = hasUnread ? "Mark read" : "Mark unread",
            IconCss = hasUnread ? "e-icons e-eye" : "e-icons e-eye-slash"
        };
    }

    /// <summary>
    /// Yields at most one item: "report" when the message can be reported, else a disabled
    /// "Reported" item if the current user already reported it, else nothing.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetDirectMessageActionMenuItems(CommunityDirectMessageDto message)
    {
        if (message.CanReport)
        {
            yield return new AmDropdownItem
            {
                Id = "report",
                Text = "Report",
                IconCss = "e-icons e-flag"
            };
        }
        else if (message.IsReportedByCurrentUser)
        {
            yield return new AmDropdownItem
            {
                Id = "reported",
                Text = "Reported",
                IconCss = "e-icons e-check",
                Disabled = true
            };
        }
    }

    /// <summary>
    /// Any other id falls through the switch and does nothing.
    /// </summary>
    private async Task HandleThreadActionSelected(CommunityDirectMessageThreadDto thread, string itemId)
    {
        switch (itemId)
        {
            case "toggle-read":
                await ToggleThreadReadStateAsync(thread);
                break;
            case "archive":
                await ArchiveThreadAsync(thread);
                break;
        }
    }

    private async Task HandleDirectMessageActionSelected(CommunityDirectMessageDto message, string itemId)
    {
        // CanReport is checked again here, so the disabled "reported" item or a message that can
        // no longer be reported sends nothing. Reports always use the reason Other.
        if (itemId != "report" || !message.CanReport)
        {
            return;
        }

        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.ReportDirectMessageAsync(
                message.Id,
                new CommunityDirectMessageReportCreateDto
                {
                    Reason = CommunityDirectMessageReportReason.Other
                });

            _success = "Message reported.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Reports a collaboration review, always with reason Other, then reloads.
    /// </summary>
    private async Task ReportCollaborationReviewAsync(Guid reviewId)
    {
        try
        {
            _error = null;
            _success = null;
            await CommunityTargetService.ReportCollaborationReviewAsync(
                reviewId,
                new CommunityTargetCollaborationReviewReportCreateDto
                {
                    Reason = CommunityTargetCollaborationReviewReportReason.Other
                });

            _success = "Review reported.";
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task HandleGroupChatActionSelected(CommunityGroupChatSummaryDto chatSummary, string itemId)
    {
        if (itemId != "toggle-read")
        {
            return;
        }

        await ToggleGroupChatReadStateAsync(chatSummary);
    }

    /// <summary>
    /// Unlike private threads, both directions are server calls here. The direction comes from the
    /// summary: UnreadCount above zero marks read, zero marks unread.
    /// </summary>
    private async Task ToggleGroupChatReadStateAsync(CommunityGroupChatSummaryDto chatSummary)
    {
        try
        {
            _error = null;
            _success = null;

            var markRead = chatSummary.UnreadCount > 0;
            if (markRead)
            {
                if (chatSummary.Kind == CommunityGroupChatKind.Circle && chatSummary.CircleId.HasValue)
                {
                    await CommunityTargetService.MarkCircleChatReadAsync(chatSummary.CircleId.Value);
                }
                else if (chatSummary.CollaborationProjectId.HasValue)
                {
                    await CommunityTargetService.MarkCollaborationProjectChatReadAsync(chatSummary.CollaborationProjectId.Value);
                }

                _success = "Chat marked as read.";
            }
            else
            {
                if (chatSummary.Kind == CommunityGroupChatKind.Circle && chatSummary.CircleId.HasValue)
                {
                    await CommunityTargetService.MarkCircleChatUnreadAsync(chatSummary.CircleId.Value);
                }
                else if (chatSummary.CollaborationProjectId.HasValue)
                {
                    await CommunityTargetService.MarkCollaborationProjectChatUnreadAsync(chatSummary.CollaborationProjectId.Value);
                }

                _success = "Chat marked as unread.";
            }

            // Falls back to the toggled summary's key when no room is open, so marking read from the
            // list opens that room afterwards.
            var selectedKey = _selectedGroupChatKey ?? GetGroupChatKey(chatSummary);
            await LoadAsync();
            var updatedChat = FilteredGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == selectedKey)
                ?? OrderedGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == selectedKey)
                ?? ArchivedGroupChats.FirstOrDefault(c => GetGroupChatKey(c) == selectedKey);

            // After marking read, the room is reopened; after marking unread it is not, because
            // SelectGroupChatAsync would mark a room with unread messages read again.
            if (updatedChat is not null && markRead)
            {
                // Only a room just marked read is reselected, because SelectGroupChatAsync marks
                // any room with unread messages as read.
                await SelectGroupChatAsync(updatedChat);
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Prefers the target name, then the project title, and otherwise returns an empty string.
    /// </summary>
    private static string GetThreadContextLabel(CommunityDirectMessageThreadDto thread)
    {
        if (!string.IsNullOrWhiteSpace(thread.CommunityTargetName))
        {
            return thread.CommunityTargetName;
        }

        return string.IsNullOrWhiteSpace(thread.CollaborationProjectTitle)
            ? string.Empty
            : thread.CollaborationProjectTitle;
    }

    /// <summary>
    /// Selection is checked first, so a selected thread that is also unread gets the selected
    /// style.
    /// </summary>
    private static string GetThreadCardClass(bool isSelected, bool hasUnread)
    {
        if (isSelected)
        {
            return "rounded-[26px] border border-sky-300/80 bg-[linear-gradient(135deg,rgba(240,249,255,0.95),rgba(224,242,254,0.88))] p-3 shadow-[0_18px_35px_-26px_rgba(14,165,233,0.5)] dark:border-sky-800 dark:bg-[linear-gradient(135deg,rgba(12,74,110,0.26),rgba(8,47,73,0.18))]";
        }

        if (hasUnread)
        {
            return "rounded-[26px] border border-slate-200 bg-[linear-gradient(135deg,rgba(255,255,255,0.98),rgba(240,249,255,0.96))] p-3 shadow-[0_18px_36px_-26px_rgba(14,165,233,0.35)] ring-1 ring-sky-200/80 dark:border-slate-800 dark:bg-[linear-gradient(135deg,rgba(15,23,42,0.96),rgba(2,132,199,0.08))] dark:ring-sky-900/60";
        }

        return "rounded-[26px] border border-slate-200/90 bg-white/88 p-3 shadow-[0_16px_34px_-28px_rgba(15,23,42,0.35)] transition hover:-translate-y-0.5 hover:border-slate-300 hover:bg-white dark:border-slate-800 dark:bg-slate-950/82 dark:hover:border-slate-700 dark:hover:bg-slate-900/95";
    }

    /// <summary>
    /// The bubble style depends only on whether the current user sent the message.
    /// </summary>
    private static string GetMessageBubbleClass(CommunityDirectMessageDto message)
    {
        if (!message.IsSentByCurrentUser)
        {
            return "rounded-[26px] border border-white/70 bg-[linear-gradient(180deg,rgba(255,255,255,0.96),rgba(241,245,249,0.92))] px-4 py-3 text-sm text-slate-800 shadow-[0_18px_34px_-26px_rgba(15,23,42,0.22)] dark:border-slate-700 dark:bg-[linear-gradient(180deg,rgba(30,41,59,0.95),rgba(15,23,42,0.92))] dark:text-slate-100";
        }

        return "rounded-[26px] bg-[linear-gradient(135deg,#0ea5e9,#0284c7)] px-4 py-3 text-sm text-white shadow-[0_18px_36px_-24px_rgba(2,132,199,0.75)]";
    }

    /// <summary>
    /// A mode button is active when its kind matches the archived flag: the archive button while
    /// archived chats are shown, the other button otherwise.
    /// </summary>
    private string GetMessagesModeButtonClass(bool isArchiveButton)
    {
        var isActive = _showArchivedDirectMessages == isArchiveButton;
        return isActive
            ? "rounded-full border border-slate-300 bg-white px-3 py-1.5 text-sm font-semibold text-slate-900 shadow-sm dark:border-slate-700 dark:bg-slate-900 dark:text-white"
            : "rounded-full border border-transparent px-3 py-1.5 text-sm font-semibold text-slate-600 hover:border-slate-200 hover:bg-white/70 dark:text-slate-300 dark:hover:border-slate-800 dark:hover:bg-slate-900/70";
    }

    /// <summary>
    /// Inbox and detail panes swap below the Tailwind xl breakpoint: when mobile detail is shown
    /// the inbox gets "hidden xl:block", otherwise the detail pane does, so at xl both are visible.
    /// </summary>
    private string GetMessageInboxPaneClass()
    {
        var rowClasses = "border-b border-slate-200/80 px-3 py-4 dark:border-slate-800/80 sm:p-4 xl:border-b-0 xl:border-r";
        return ShouldShowMobileMessageDetail
            ? $"{rowClasses} hidden xl:block"
            : rowClasses;
    }

    private string GetMessageDetailPaneClass()
    {
        var rowClasses = "min-w-0 px-2 py-3 sm:p-4";
        return ShouldShowMobileMessageDetail
            ? rowClasses
            : $"{rowClasses} hidden xl:block";
    }

    /// <summary>
    /// Going back to the inbox on small screens only flips the flag; the current selection stays.
    /// </summary>
    private void ShowMobileMessageInbox()
    {
        _showMobileMessageDetail = false;
    }

    private string GetUnreadFilterButtonClass()
    {
        return _showUnreadOnly
            ? "rounded-full border border-amber-300 bg-amber-50 px-3 py-1.5 text-sm font-semibold text-amber-800 dark:border-amber-900 dark:bg-amber-950/30 dark:text-amber-200"
            : "rounded-full border border-transparent px-3 py-1.5 text-sm font-semibold text-slate-600 hover:border-slate-200 hover:bg-white/70 dark:text-slate-300 dark:hover:border-slate-800 dark:hover:bg-slate-900/70";
    }

    private string GetMessageInboxScopeButtonClass(MessageInboxScope scope)
    {
        return _messageInboxScope == scope
            ? "rounded-full border border-sky-300 bg-sky-50 px-3 py-1.5 text-sm font-semibold text-sky-800 dark:border-sky-900 dark:bg-sky-950/30 dark:text-sky-200"
            : "rounded-full border border-transparent px-3 py-1.5 text-sm font-semibold text-slate-600 hover:border-slate-200 hover:bg-white/70 dark:text-slate-300 dark:hover:border-slate-800 dark:hover:bg-slate-900/70";
    }

    /// <summary>
    /// The archived view takes precedence over unread-only, and the default arm covers any other
    /// scope value. For project rooms without paid access, the message points to the paid plan.
    /// </summary>
    private string GetMessagesEmptyStateMessage()
    {
        if (_showArchivedDirectMessages)
        {
            return _messageInboxScope switch
            {
                MessageInboxScope.PrivateMessages => "No archived private chats yet.",
                MessageInboxScope.Groups => "No archived group rooms yet.",
                MessageInboxScope.Projects => "No archived project rooms yet.",
                _ => "Nothing has moved to archive yet."
            };
        }

        if (_showUnreadOnly)
        {
            return _messageInboxScope switch
            {
                MessageInboxScope.PrivateMessages => "No unread private chats right now.",
                MessageInboxScope.Groups => "No unread group rooms right now.",
                MessageInboxScope.Projects => "No unread project rooms right now.",
                _ => "No unread conversations right now."
            };
        }

        return _messageInboxScope switch
        {
            MessageInboxScope.PrivateMessages => "No private chats yet. Start one with a username.",
            MessageInboxScope.Groups => "No group rooms yet. Join or create a group first.",
            MessageInboxScope.Projects => HasPaidAccess
                ? "No project rooms yet. They appear after you join an active collaboration project."
                : "Project rooms are part of the paid plan.",
            _ => "No conversations yet. Start one with a username or join a group."
        };
    }

    /// <summary>
    /// Keys are "dm:" plus the thread id for private threads, the group chat key for rooms, and an
    /// empty string when the item holds neither.
    /// </summary>
    private static string GetMessageInboxItemKey(MessageInboxItem item)
    {
        if (item.DirectMessageThread is not null)
        {
            return $"dm:{item.DirectMessageThread.Id}";
        }

        return item.GroupChatSummary is null
            ? string.Empty
            : GetGroupChatKey(item.GroupChatSummary);
    }

    /// <summary>
    /// Threads use IsThreadUnread; rooms count as unread when UnreadCount is above zero, and an
    /// item with neither counts as read.
    /// </summary>
    private bool IsMessageInboxItemUnread(MessageInboxItem item)
    {
        return item.DirectMessageThread is not null
            ? IsThreadUnread(item.DirectMessageThread)
            : (item.GroupChatSummary?.UnreadCount ?? 0) > 0;
    }
}
