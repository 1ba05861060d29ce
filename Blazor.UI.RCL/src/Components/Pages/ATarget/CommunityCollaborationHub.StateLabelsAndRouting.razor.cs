/*
 * Supplies the collaboration hub component with display helpers and route-state handling. Static
 * helpers turn message inbox items, group chats, circle members and project settings into labels,
 * avatar text, Tailwind CSS class strings and culture-aware local timestamps.
 * PersistRouteStateAsync writes the active tab, inbox scope, filters and selection into the query
 * string. It relies on the TryParse and QueryValue pairs for tabs and scopes, which convert the
 * same words in both directions. SetGroupChatUnreadCount and the unread-divider helpers read and
 * change the shared _hub chat lists, matching chats by the key that GetGroupChatKey builds.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Services;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using System.Globalization;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityCollaborationHub : ApplicationComponentBase {
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    [Inject]
    private SessionData SessionData { get; set; } = default!;
    [Inject]
    private IAstroManagerLinkService AstroManagerLinkService { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    [Inject]
    private INotificationEventService NotificationService { get; set; } = default!;
    [Inject]
    private UserPreferenceService PreferenceService { get; set; } = default!;
    [Inject]
    private ICommunityTargetApiService CommunityTargetService { get; set; } = default!;

    /// <summary>
    /// Holds either a direct message thread or a group chat summary. Every helper below checks
    /// DirectMessageThread first, so if both are set the item is treated as a private message. If
    /// neither is set, the labels come out empty and the last activity is DateTime.MinValue.
    /// </summary>
    private sealed class MessageInboxItem {
        public CommunityDirectMessageThreadDto? DirectMessageThread { get; init; }
        public CommunityGroupChatSummaryDto? GroupChatSummary { get; init; }
    }

    /// <summary>
    /// Overview is the default tab: it is never written to the URL and is what unknown tab values
    /// parse to.
    /// </summary>
    private enum CollaborationWorkspaceTab {
        Overview,
        Messages,
        Groups,
        Network
    }

    /// <summary>
    /// All is the default scope: it is left out of the query string and is what unknown scope
    /// values parse to.
    /// </summary>
    private enum MessageInboxScope {
        All,
        PrivateMessages,
        Groups,
        Projects
    }

    /// <summary>
    /// Starts true so that PersistRouteStateAsync writes nothing to the URL until loading has
    /// finished and this flag is cleared.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Thread ids are kept in sets, so adding the same id twice has no effect.
    /// </summary>
    private readonly HashSet<Guid> _archivedDirectMessageThreadIds = [];
    private readonly HashSet<Guid> _forcedUnreadDirectMessageThreadIds = [];
    private readonly HashSet<Guid> _selectedDirectMessageThreadIds = [];
    private readonly HashSet<Guid> _expandedGroupIds = [];
    private CommunityTargetCollaborationCircleUpsertDto _newCircle = new();
    private CommunityTargetCollaborationCircleUpsertDto _editingCircle = new();
    /// <summary>
    /// Both invite maps are keyed by Guid, so each key has at most one pending user name and one
    /// suggestion list.
    /// </summary>
    private readonly Dictionary<Guid, string?> _circleInviteUserNames = [];
    private readonly Dictionary<Guid, List<CommunityPublicUserLookupDto>> _circleInviteUserSuggestions = [];
    private string _communityTargetDetailDialogTitle = "Community Target";
    private string _communityTargetDetailDialogWorkspace = "collaboration";
    private List<CommunityPublicUserLookupDto> _newMessageRecipientSuggestions = [];
    private string _deleteCircleConfirmMessage = string.Empty;

    /// <summary>
    /// Uses the direct message time first, then the group chat time. DateTime.MinValue stands in
    /// for no activity, so such items order before any real time.
    /// </summary>
    private static DateTime GetMessageInboxItemLastActivity(MessageInboxItem item) {
        return item.DirectMessageThread?.LastMessageAt ?? item.GroupChatSummary?.LastMessageAt ?? DateTime.MinValue;
    }

    /// <summary>
    /// For a private thread the fallback chain is display name, then user name, then "Unknown".
    /// </summary>
    private static string GetMessageInboxItemPrimaryLabel(MessageInboxItem item) {
        if (item.DirectMessageThread is not null) {
            return item.DirectMessageThread.OtherUserDisplayName ?? item.DirectMessageThread.OtherUserName ?? "Unknown";
        }

        return item.GroupChatSummary is null
            ? string.Empty
            : GetGroupChatPrimaryLabel(item.GroupChatSummary);
    }

    private static string GetMessageInboxItemSecondaryLabel(MessageInboxItem item) {
        if (item.DirectMessageThread is not null) {
            return string.Empty;
        }

        return item.GroupChatSummary is null
            ? string.Empty
            : GetGroupChatSecondaryLabel(item.GroupChatSummary);
    }

    private static string GetMessageInboxItemPreview(MessageInboxItem item) {
        return item.DirectMessageThread?.LastMessagePreview
            ?? item.GroupChatSummary?.LastMessagePreview
            ?? string.Empty;
    }

    /// <summary>
    /// Every item that is neither a private thread nor a circle chat, including one with no summary
    /// at all, is labelled as a project. GetProjectChatBadgeLabel ignores its argument and always
    /// returns "Project".
    /// </summary>
    private static string GetMessageInboxItemTypeLabel(MessageInboxItem item) {
        if (item.DirectMessageThread is not null) {
            return "Private";
        }

        return item.GroupChatSummary?.Kind == CommunityGroupChatKind.Circle
            ? "Group"
            : GetProjectChatBadgeLabel(item.GroupChatSummary?.CommunityTargetName);
    }

    private static string GetMessageInboxItemTypeBadgeClass(MessageInboxItem item) {
        if (item.DirectMessageThread is not null) {
            return "rounded-full bg-white/90 px-2.5 py-1 text-[11px] font-medium text-slate-600 shadow-sm dark:bg-slate-900 dark:text-slate-300";
        }

        return item.GroupChatSummary?.Kind == CommunityGroupChatKind.Circle
            ? "am-primary-soft-badge rounded-full border px-2.5 py-1 text-[11px] font-medium"
            : "rounded-full bg-teal-50 px-2.5 py-1 text-[11px] font-medium text-teal-700 dark:bg-teal-950/40 dark:text-teal-300";
    }

    private static string GetMessageInboxItemAvatarText(MessageInboxItem item) {
        if (item.DirectMessageThread is not null) {
            return GetDirectMessageAvatarText(item.DirectMessageThread.OtherUserDisplayName, item.DirectMessageThread.OtherUserName);
        }

        // Group chats get fixed initials instead of a name: "GR" for circles and "PR" for
        // everything else.
        return item.GroupChatSummary?.Kind == CommunityGroupChatKind.Circle ? "GR" : "PR";
    }

    private static string GetMessageInboxItemAvatarClass(MessageInboxItem item) {
        if (item.DirectMessageThread is not null) {
            return "flex h-12 w-12 items-center justify-center rounded-2xl bg-slate-200 text-sm font-semibold text-slate-700 dark:bg-slate-800 dark:text-slate-100";
        }

        return item.GroupChatSummary?.Kind == CommunityGroupChatKind.Circle
            ? "flex h-12 w-12 items-center justify-center rounded-2xl bg-sky-100 text-sm font-semibold text-sky-700 dark:bg-sky-950/40 dark:text-sky-300"
            : "flex h-12 w-12 items-center justify-center rounded-2xl bg-teal-100 text-sm font-semibold text-teal-700 dark:bg-teal-950/40 dark:text-teal-300";
    }

    /// <summary>
    /// Does nothing while _hub is null. Otherwise it finds chats in both CircleChats and
    /// ProjectChats by key, not by reference, so every copy of the chat held there gets the new
    /// count. For example, a circle summary with CircleId X matches any chat whose key is
    /// "circle:X".
    /// </summary>
    private void SetGroupChatUnreadCount(CommunityGroupChatSummaryDto chatSummary, int unreadCount) {
        if (_hub is null) {
            return;
        }

        var selectedKey = GetGroupChatKey(chatSummary);
        foreach (var chat in _hub.CircleChats
            .Concat(_hub.ProjectChats)
            .Where(chat => GetGroupChatKey(chat) == selectedKey)) {
            chat.UnreadCount = unreadCount;
        }
    }

    /// <summary>
    /// Takes the first letters of the first two words, or else the first two characters. For
    /// example, "Jane Doe" gives "JD", "andromeda" gives "AN", "x" gives "X", and a blank display
    /// name with a blank user name gives "?". Only spaces split words, so a tab inside a name does
    /// not start a new word.
    /// </summary>
    private static string GetDirectMessageAvatarText(string? displayName, string? userName) {
        var source = !string.IsNullOrWhiteSpace(displayName) ? displayName : userName;
        if (string.IsNullOrWhiteSpace(source)) {
            return "?";
        }

        var parts = source.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length >= 2) {
            return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
        }

        return source.Length >= 2 ? source[..2].ToUpperInvariant() : source.ToUpperInvariant();
    }

    /// <summary>
    /// Compares against the local clock. A time from today shows only the short time, a time from
    /// yesterday shows "Yesterday" plus the short time, and anything older uses the "g" pattern
    /// (short date and short time). ToLocalTime leaves Local values as they are and treats Utc and
    /// Unspecified values as UTC.
    /// </summary>
    private static string FormatThreadTimestamp(DateTime value) {
        var localValue = value.ToLocalTime();
        var today = DateTime.Now;
        if (localValue.Date == today.Date) {
            return localValue.ToString("t", CultureInfo.CurrentCulture);
        }

        if (localValue.Date == today.Date.AddDays(-1)) {
            return $"Yesterday {localValue.ToString("t", CultureInfo.CurrentCulture)}";
        }

        return localValue.ToString("g", CultureInfo.CurrentCulture);
    }

    private static string FormatMessageTimestamp(DateTime value) => FormatDateTime(value, includeDate: false);

    /// <summary>
    /// With includeDate true the long "f" pattern is used; otherwise the "g" pattern, which still
    /// shows a short date with the time.
    /// </summary>
    private static string FormatDateTime(DateTime value, bool includeDate) {
        var localValue = value.ToLocalTime();
        return includeDate
            ? localValue.ToString("f", CultureInfo.CurrentCulture)
            : localValue.ToString("g", CultureInfo.CurrentCulture);
    }

    private static string FormatLocalizedDate(DateTime value) =>
        value.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);

    private static string FormatLocalizedDateTime(DateTime value) =>
        value.ToLocalTime().ToString("f", CultureInfo.CurrentCulture);

    /// <summary>
    /// Hours take priority, then minutes, then rounded seconds. For example, 5400 gives "1h 30m",
    /// 150 gives "2m" and 45.6 gives "46s". Zero or negative input gives "0h". Math.Round rounds
    /// half to even, so 0.5 seconds gives "0s".
    /// </summary>
    private static string FormatExposureTotal(double totalSeconds) {
        if (totalSeconds <= 0) {
            return "0h";
        }

        var value = TimeSpan.FromSeconds(totalSeconds);
        if (value.TotalHours >= 1) {
            return $"{(int)value.TotalHours}h {value.Minutes}m";
        }

        if (value.TotalMinutes >= 1) {
            return $"{(int)value.TotalMinutes}m";
        }

        return $"{Math.Round(totalSeconds):0}s";
    }

    /// <summary>
    /// Prefers the community target name over the project title. Returns null when both are blank,
    /// so the caller can leave the label out.
    /// </summary>
    private static string? GetReviewProjectLabel(CommunityTargetCollaborationReviewDto review) {
        var projectName = !string.IsNullOrWhiteSpace(review.CommunityTargetName)
            ? review.CommunityTargetName
            : review.CollaborationProjectTitle;

        return !string.IsNullOrWhiteSpace(projectName)
            ? $"Collab Project: {projectName}"
            : null;
    }

    /// <summary>
    /// Keys look like "circle:{CircleId}" or "project:{CollaborationProjectId}". Both overloads
    /// must keep the same format, so that a key built from a summary and one built from a full chat
    /// compare equal for the same chat. Every kind other than Circle is keyed as a project.
    /// </summary>
    private static string GetGroupChatKey(CommunityGroupChatSummaryDto summary) =>
        summary.Kind == CommunityGroupChatKind.Circle
            ? $"circle:{summary.CircleId}"
            : $"project:{summary.CollaborationProjectId}";

    private static string GetGroupChatKey(CommunityGroupChatDto chat) =>
        chat.Kind == CommunityGroupChatKind.Circle
            ? $"circle:{chat.CircleId}"
            : $"project:{chat.CollaborationProjectId}";

    private static string GetGroupChatPrimaryLabel(CommunityGroupChatSummaryDto summary) =>
        summary.Kind == CommunityGroupChatKind.Circle
            ? summary.CircleName ?? "Group chat"
            : summary.CollaborationProjectTitle ?? summary.CommunityTargetName ?? "Project chat";

    private static string GetGroupChatPrimaryLabel(CommunityGroupChatDto chat) =>
        chat.Kind == CommunityGroupChatKind.Circle
            ? chat.CircleName ?? "Group chat"
            : chat.CollaborationProjectTitle ?? chat.CommunityTargetName ?? "Project chat";

    /// <summary>
    /// For both kinds, the archived date appears only when IsArchived is true and ArchivedAt has a
    /// value. Otherwise the result is empty.
    /// </summary>
    private static string GetGroupChatSecondaryLabel(CommunityGroupChatSummaryDto summary) {
        if (summary.Kind != CommunityGroupChatKind.Circle) {
            return summary.IsArchived && summary.ArchivedAt.HasValue
                ? $"Archived {summary.ArchivedAt.Value.ToLocalTime().ToString("d", CultureInfo.CurrentCulture)}"
                : string.Empty;
        }

        return summary.IsArchived && summary.ArchivedAt.HasValue
            ? $"Archived {summary.ArchivedAt.Value.ToLocalTime().ToString("d", CultureInfo.CurrentCulture)}"
            : string.Empty;
    }

    private static string GetProjectChatBadgeLabel(string? communityTargetName) =>
        "Project";

    /// <summary>
    /// Messages from the current user get the solid blue gradient bubble. Everyone else's messages
    /// get the light bubble with a dark-mode variant.
    /// </summary>
    private static string GetMessageBubbleClass(CommunityGroupChatMessageDto message) {
        if (!message.IsSentByCurrentUser) {
            return "max-w-[85%] rounded-[26px] border border-white/70 bg-[linear-gradient(180deg,rgba(255,255,255,0.96),rgba(241,245,249,0.92))] px-4 py-3 text-sm text-slate-800 shadow-[0_18px_34px_-26px_rgba(15,23,42,0.22)] dark:border-slate-700 dark:bg-[linear-gradient(180deg,rgba(30,41,59,0.95),rgba(15,23,42,0.92))] dark:text-slate-100";
        }

        return "max-w-[85%] rounded-[26px] bg-[linear-gradient(135deg,#0ea5e9,#0284c7)] px-4 py-3 text-sm text-white shadow-[0_18px_36px_-24px_rgba(2,132,199,0.75)]";
    }

    /// <summary>
    /// Each value is added only when it differs from its default, so a plain Overview view maps to
    /// the bare base path plus any return parameters. The Messages tab alone adds scope, archived,
    /// unread, item and threadId. For example, Messages with scope Groups and unread-only adds
    /// tab=messages, scope=groups and unread=true. Navigation is skipped when the path and query
    /// already match exactly. When it does navigate, it uses replace so browser history does not
    /// grow with every change.
    /// </summary>
    private async Task PersistRouteStateAsync() {
        if (_isLoading) {
            return;
        }

        var basePath = "/targets/community/collaboration";
        var query = new Dictionary<string, object?>();

        if (!string.IsNullOrWhiteSpace(ReturnUrl)) {
            query["returnUrl"] = ReturnUrl;
        }

        if (!string.IsNullOrWhiteSpace(ReturnLabel)) {
            query["returnLabel"] = ReturnLabel;
        }

        if (_activeWorkspaceTab != CollaborationWorkspaceTab.Overview) {
            query["tab"] = GetWorkspaceTabQueryValue(_activeWorkspaceTab);
        }

        if (_activeWorkspaceTab == CollaborationWorkspaceTab.Messages) {
            if (_messageInboxScope != MessageInboxScope.All) {
                query["scope"] = GetMessageInboxScopeQueryValue(_messageInboxScope);
            }

            if (_showArchivedDirectMessages) {
                query["archived"] = true;
            }

            if (_showUnreadOnly) {
                query["unread"] = true;
            }

            var itemKey = GetSelectedRouteItemKey();
            if (!string.IsNullOrWhiteSpace(itemKey)) {
                query["item"] = itemKey;
            }

            if (_selectedDirectMessageThreadId != Guid.Empty) {
                query["threadId"] = _selectedDirectMessageThreadId;
            }
        }

        var targetUri = NavigationManager.GetUriWithQueryParameters(basePath, query);
        var currentUri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var desiredUri = NavigationManager.ToAbsoluteUri(targetUri);
        if (currentUri.PathAndQuery.Equals(desiredUri.PathAndQuery, StringComparison.Ordinal)) {
            return;
        }

        NavigationManager.NavigateTo(targetUri, replace: true);
        await Task.CompletedTask;
    }

    /// <summary>
    /// A selected direct message thread wins and is encoded as "dm:{id}". Otherwise the group chat
    /// key is used, then the inbox item key. The result is null when nothing is selected.
    /// </summary>
    private string? GetSelectedRouteItemKey() {
        if (_selectedDirectMessageThreadId != Guid.Empty) {
            return $"dm:{_selectedDirectMessageThreadId}";
        }

        return _selectedGroupChatKey ?? _selectedMessageInboxItemKey;
    }

    /// <summary>
    /// Matching ignores surrounding spaces and letter case, so " Messages " parses. Null or unknown
    /// text sets Overview and returns false, so the caller can tell a fallback from an explicit
    /// "overview".
    /// </summary>
    private static bool TryParseWorkspaceTab(string? value, out CollaborationWorkspaceTab tab) {
        switch (value?.Trim().ToLowerInvariant()) {
            case "messages":
                tab = CollaborationWorkspaceTab.Messages;
                return true;
            case "groups":
                tab = CollaborationWorkspaceTab.Groups;
                return true;
            case "network":
                tab = CollaborationWorkspaceTab.Network;
                return true;
            case "overview":
                tab = CollaborationWorkspaceTab.Overview;
                return true;
            default:
                tab = CollaborationWorkspaceTab.Overview;
                return false;
        }
    }

    private static string GetWorkspaceTabQueryValue(CollaborationWorkspaceTab tab) => tab switch {
        CollaborationWorkspaceTab.Messages => "messages",
        CollaborationWorkspaceTab.Groups => "groups",
        CollaborationWorkspaceTab.Network => "network",
        _ => "overview"
    };

    /// <summary>
    /// The URL word "private" maps to PrivateMessages. This mirrors GetMessageInboxScopeQueryValue,
    /// so scopes round-trip through the query string. Null or unknown text sets All and returns
    /// false.
    /// </summary>
    private static bool TryParseMessageInboxScope(string? value, out MessageInboxScope scope) {
        switch (value?.Trim().ToLowerInvariant()) {
            case "private":
                scope = MessageInboxScope.PrivateMessages;
                return true;
            case "groups":
                scope = MessageInboxScope.Groups;
                return true;
            case "projects":
                scope = MessageInboxScope.Projects;
                return true;
            case "all":
                scope = MessageInboxScope.All;
                return true;
            default:
                scope = MessageInboxScope.All;
                return false;
        }
    }

    private static string GetMessageInboxScopeQueryValue(MessageInboxScope scope) => scope switch {
        MessageInboxScope.PrivateMessages => "private",
        MessageInboxScope.Groups => "groups",
        MessageInboxScope.Projects => "projects",
        _ => "all"
    };

    /// <summary>
    /// The divider goes only above the first unread message, and only while the chat reports a
    /// positive UnreadCount.
    /// </summary>
    private static bool ShouldRenderGroupChatUnreadDivider(CommunityGroupChatDto chat, CommunityGroupChatMessageDto message) {
        if (chat.UnreadCount <= 0) {
            return false;
        }

        var firstUnreadMessage = GetFirstUnreadGroupChatMessage(chat);
        return firstUnreadMessage is not null && firstUnreadMessage.Id == message.Id;
    }

    /// <summary>
    /// With no last-read time, the first message in list order not sent by the current user counts
    /// as unread. Otherwise it is the first such message created strictly after that time. The
    /// user's own messages never count.
    /// </summary>
    private static CommunityGroupChatMessageDto? GetFirstUnreadGroupChatMessage(CommunityGroupChatDto chat) {
        if (chat.Messages.Count == 0) {
            return null;
        }

        if (!chat.CurrentUserLastReadAt.HasValue) {
            return chat.Messages.FirstOrDefault(m => !m.IsSentByCurrentUser);
        }

        return chat.Messages
            .FirstOrDefault(m => !m.IsSentByCurrentUser && m.CreatedAt > chat.CurrentUserLastReadAt.Value);
    }

    /// <summary>
    /// Owners are also shown as "Admin". Only the badge class below tells an owner apart from an
    /// admin.
    /// </summary>
    private static string GetGroupMemberRoleLabel(CommunityTargetCollaborationCircleMemberDto member) {
        if (member.IsOwner) {
            return "Admin";
        }

        return member.IsAdmin ? "Admin" : "Member";
    }

    private static string GetGroupMemberRoleBadgeClass(CommunityTargetCollaborationCircleMemberDto member) {
        if (member.IsOwner) {
            return "am-primary-soft-badge rounded-full border px-2.5 py-1 text-xs font-medium";
        }

        if (member.IsAdmin) {
            return "rounded-full bg-violet-50 px-2.5 py-1 text-xs font-medium text-violet-700 dark:bg-violet-950/40 dark:text-violet-300";
        }

        return "rounded-full bg-gray-100 px-2.5 py-1 text-xs font-medium text-gray-700 dark:bg-gray-800 dark:text-gray-200";
    }

    /// <summary>
    /// Completed is shown the same as Closed. Statuses other than Open, Closed and Completed fall
    /// back to the enum name.
    /// </summary>
    private static string GetProjectStatusLabel(CommunityTargetCollaborationProjectStatus status) {
        var effectiveStatus = status == CommunityTargetCollaborationProjectStatus.Completed
            ? CommunityTargetCollaborationProjectStatus.Closed
            : status;

        return effectiveStatus switch {
            CommunityTargetCollaborationProjectStatus.Open => "Open",
            CommunityTargetCollaborationProjectStatus.Closed => "Closed",
            _ => status.ToString()
        };
    }

    /// <summary>
    /// Visibility values not listed here are shown by their enum name.
    /// </summary>
    private static string GetProjectVisibilityLabel(CommunityTargetCollaborationProjectVisibility visibility) => visibility switch {
        CommunityTargetCollaborationProjectVisibility.Public => "Public",
        CommunityTargetCollaborationProjectVisibility.TeamOnly => "Team only",
        CommunityTargetCollaborationProjectVisibility.InviteOnly => "Invite only",
        _ => visibility.ToString()
    };

    /// <summary>
    /// Targeting modes not listed here are shown by their enum name.
    /// </summary>
    private static string GetProjectTargetingLabel(CommunityTargetCollaborationTargetingMode targetingMode) => targetingMode switch {
        CommunityTargetCollaborationTargetingMode.Anyone => "Anyone",
        CommunityTargetCollaborationTargetingMode.Groups => "Selected groups",
        CommunityTargetCollaborationTargetingMode.TrustedOnly => "Trusted only",
        CommunityTargetCollaborationTargetingMode.ExplicitInvites => "Explicit invites",
        _ => targetingMode.ToString()
    };
}
