/*
 * Holds the view state of a Blazor page component reachable at three routes, one carrying an
 * invite code. The fields cover loaded hub data, status messages, the selected thread, group chat
 * and inbox item, draft text, dialog and panel visibility flags, element references and pending
 * scroll requests.
 */
using System;
using System.Net.Http.Json;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
  [Route("/targets/community/collaboration")]
  [Route("/targets/community/collaboration/invite/{InviteCode}")]

  [Route("/messages")]
  public partial class CommunityCollaborationHub : ApplicationComponentBase
  {
    private CommunityTargetCollaborationHubDto? _hub;
    private string? _errorMessage;
    private string? _successMessage;
    private string? _handledInviteCode;
    /// <summary>
    /// Not nullable, so until assigned it holds Guid.Empty rather than null, unlike the nullable
    /// ids elsewhere.
    /// </summary>
    private Guid _selectedDirectMessageThreadId;
    private string? _selectedGroupChatKey;
    private string? _selectedMessageInboxItemKey;
    /// <summary>
    /// These composer fields start as empty strings, not null, so they can be read before any
    /// input.
    /// </summary>
    private string _newMessageRecipientUserName = string.Empty;
    private string _newMessageRecipientDisplayName = string.Empty;
    private string _newMessageBody = string.Empty;
    private string _directMessageReplyBody = string.Empty;
    private string _groupChatReplyBody = string.Empty;
    private CommunityGroupChatDto? _selectedGroupChat;
    /// <summary>
    /// The inbox starts on the All scope and the workspace starts on the Messages tab.
    /// </summary>
    private MessageInboxScope _messageInboxScope = MessageInboxScope.All;
    private CollaborationWorkspaceTab _activeWorkspaceTab = CollaborationWorkspaceTab.Messages;
    private bool _showMobileMessageDetail;
    private bool _showCreateGroup;
    private bool _showEditCircleDialog;
    private Guid? _editingCircleId;
    private bool _isCreateGroupDialogOpen;
    private bool _isEditGroupDialogOpen;
    private bool _showNewChatComposer;
    private bool _showUnreadOnly;
    private bool _showArchivedDirectMessages;
    private bool _communityTargetDetailDialogVisible;
    private Guid? _communityTargetDetailDialogTargetId;
    private bool _showDeleteCircleConfirmDialog;
    private bool _isDeleteCircleConfirmDialogOpen;
    private Guid? _pendingDeleteCircleId;
    /// <summary>
    /// Blazor fills these references only after the elements render, so they cannot be used before
    /// the first render.
    /// </summary>
    private ElementReference _createGroupDialogRef;
    private ElementReference _editGroupDialogRef;
    private ElementReference _deleteCircleConfirmDialogRef;
    private ElementReference _directMessageScrollContainer;
    private ElementReference _groupChatScrollContainer;
    private bool _shouldScrollDirectMessagesToBottom;
    private bool _shouldScrollGroupChatToUnread;
    /// <summary>
    /// These two constants are the storage key names for archived and forced-unread thread ids.
    /// </summary>
    private const string ArchivedMessagesPreferenceKey = "community-messages.archived-thread-ids";
    private const string ForcedUnreadMessagesPreferenceKey = "community-messages.forced-unread-thread-ids";
    private const int GroupChatPageSize = 25;

  }
}
