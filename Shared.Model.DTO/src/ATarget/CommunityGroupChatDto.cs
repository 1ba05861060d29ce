/*
 * Describes group chats tied to a circle, a collaboration project or a community target. A compact
 * summary form serves lists, and a detailed form adds paging and the loaded messages; separate
 * types cover one message and a send request. The detailed DTO repeats every summary field and
 * adds HasOlderMessages, PageNumber, PageSize and Messages. The two classes share no base type, so
 * a field added to one does not appear in the other.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget;

public class CommunityGroupChatSummaryDto
{
    public CommunityGroupChatKind Kind { get; set; }
    /// <summary>
    /// ChatId and each context id are nullable, so any of them can be absent on a given chat.
    /// </summary>
    public Guid? ChatId { get; set; }
    public Guid? CircleId { get; set; }
    public string? CircleName { get; set; }
    public Guid? CollaborationProjectId { get; set; }
    public string? CollaborationProjectTitle { get; set; }
    public Guid? CommunityTargetId { get; set; }
    public string? CommunityTargetName { get; set; }
    public string? OwnerDisplayName { get; set; }
    public bool CanPost { get; set; }
    public int MessageCount { get; set; }
    public int UnreadCount { get; set; }
    public DateTime? CurrentUserLastReadAt { get; set; }
    public string? LastMessagePreview { get; set; }
    public DateTime? LastMessageAt { get; set; }
    public bool IsArchived { get; set; }
    public DateTime? ArchivedAt { get; set; }
    public string? ArchiveReason { get; set; }
}

public class CommunityGroupChatDto
{
    public CommunityGroupChatKind Kind { get; set; }
    public Guid? ChatId { get; set; }
    public Guid? CircleId { get; set; }
    public string? CircleName { get; set; }
    public Guid? CollaborationProjectId { get; set; }
    public string? CollaborationProjectTitle { get; set; }
    public Guid? CommunityTargetId { get; set; }
    public string? CommunityTargetName { get; set; }
    public string? OwnerDisplayName { get; set; }
    public bool CanPost { get; set; }
    public int MessageCount { get; set; }
    public int UnreadCount { get; set; }
    public DateTime? CurrentUserLastReadAt { get; set; }
    public string? LastMessagePreview { get; set; }
    public DateTime? LastMessageAt { get; set; }
    public bool HasOlderMessages { get; set; }
    public bool IsArchived { get; set; }
    public DateTime? ArchivedAt { get; set; }
    public string? ArchiveReason { get; set; }
    /// <summary>
    /// Paging defaults to page 1 with a page size of 25 when not set, and no attribute bounds
    /// either value.
    /// </summary>
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 25;
    public List<CommunityGroupChatMessageDto> Messages { get; set; } = [];
}

public class CommunityGroupChatMessageDto
{
    public Guid Id { get; set; }
    public Guid SenderUserId { get; set; }
    public string? SenderDisplayName { get; set; }
    public bool IsSentByCurrentUser { get; set; }
    public string Body { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

public class CommunityGroupChatSendDto
{
    /// <summary>
    /// Unlike the direct-message send body, this Body has no Required or MaxLength attribute, so
    /// attribute validation accepts an empty string or a string of any length.
    /// </summary>
    public string Body { get; set; } = string.Empty;
}
