/*
 * Defines the request and response shapes for direct messages between two users. Requests can open
 * a thread, send, report or moderate a message. Responses cover a thread with its messages, a
 * single message, and a moderation item with the reports against it. Nesting is the only link
 * between the types: a thread holds a list of message DTOs, and a moderation item holds a list of
 * report DTOs. The DataAnnotations attributes apply only when a validator that honors them runs on
 * the request.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget;

public class CommunityDirectMessageThreadCreateDto
{
    /// <summary>
    /// No attribute requires either recipient field, so a request that sends neither the id nor the
    /// name still passes attribute validation.
    /// </summary>
    public Guid? RecipientUserId { get; set; }

    /// <summary>
    /// MaxLength counts string characters and lets null through, so an omitted name passes.
    /// </summary>
    [MaxLength(120)]
    public string? RecipientUserName { get; set; }
    public Guid? CommunityTargetId { get; set; }
    public Guid? CollaborationProjectId { get; set; }
    /// <summary>
    /// An omitted flag binds as false.
    /// </summary>
    public bool ForceNewThread { get; set; }

    /// <summary>
    /// Required rejects null, empty and whitespace-only strings, so the empty-string initializer
    /// fails validation unless text is sent; MaxLength then caps the text at 4000 characters.
    /// </summary>
    [Required]
    [MaxLength(4000)]
    public string MessageBody { get; set; } = string.Empty;
}

public class CommunityDirectMessageReportCreateDto
{
    /// <summary>
    /// A request that omits the reason keeps Other from the initializer.
    /// </summary>
    public CommunityDirectMessageReportReason Reason { get; set; } = CommunityDirectMessageReportReason.Other;

    /// <summary>
    /// Nothing bounds the length of Details, and it may be null.
    /// </summary>
    public string? Details { get; set; }
}

public class CommunityDirectMessageModerationDto
{
    public CommunityDirectMessageStatus Status { get; set; }

    public string? ResolutionNote { get; set; }
}

public class CommunityDirectMessageSendDto
{
    [Required]
    [MaxLength(4000)]
    public string Body { get; set; } = string.Empty;
}

public class CommunityDirectMessageThreadDto
{
    public Guid Id { get; set; }
    public Guid OtherUserId { get; set; }
    public string? OtherUserName { get; set; }
    public string? OtherUserDisplayName { get; set; }
    public string? OtherUserProfileImageUrl { get; set; }
    public Guid? CommunityTargetId { get; set; }
    public string? CommunityTargetName { get; set; }
    public Guid? CollaborationProjectId { get; set; }
    public string? CollaborationProjectTitle { get; set; }
    public bool IsBlocked { get; set; }
    public int UnreadCount { get; set; }
    public string? LastMessagePreview { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime LastMessageAt { get; set; }
    /// <summary>
    /// Starts as an empty list, so a thread built without messages has a non-null Messages unless a
    /// caller sets it to null.
    /// </summary>
    public List<CommunityDirectMessageDto> Messages { get; set; } = [];
}

public class CommunityDirectMessageDto
{
    public Guid Id { get; set; }
    public Guid ThreadId { get; set; }
    public Guid SenderUserId { get; set; }
    public string? SenderUserName { get; set; }
    public string? SenderDisplayName { get; set; }
    public string? SenderProfileImageUrl { get; set; }
    public string Body { get; set; } = string.Empty;
    public CommunityDirectMessageStatus Status { get; set; }
    public bool IsSentByCurrentUser { get; set; }
    public bool CanReport { get; set; }
    public bool IsReportedByCurrentUser { get; set; }
    public int ReportCount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ReadAt { get; set; }
}

/// <summary>
/// Puts the sender and the other participant on one row, along with the optional target and project
/// context, and nests the reports in Reports, which starts empty.
/// </summary>
public class CommunityDirectMessageModerationItemDto
{
    public Guid Id { get; set; }
    public Guid ThreadId { get; set; }
    public Guid SenderUserId { get; set; }
    public string? SenderUserName { get; set; }
    public string? SenderDisplayName { get; set; }
    public string? SenderProfileImageUrl { get; set; }
    public Guid OtherUserId { get; set; }
    public string? OtherUserName { get; set; }
    public string? OtherUserDisplayName { get; set; }
    public string? OtherUserProfileImageUrl { get; set; }
    public Guid? CommunityTargetId { get; set; }
    public string? CommunityTargetName { get; set; }
    public Guid? CollaborationProjectId { get; set; }
    public string? CollaborationProjectTitle { get; set; }
    public string Body { get; set; } = string.Empty;
    public CommunityDirectMessageStatus Status { get; set; }
    public int ReportCount { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Nullable, unlike CreatedAt, so it can stay unset.
    /// </summary>
    public DateTime? LatestReportedAt { get; set; }
    public List<CommunityDirectMessageReportAdminDto> Reports { get; set; } = [];
}

public class CommunityDirectMessageReportAdminDto
{
    public Guid Id { get; set; }
    public Guid ReportedByUserId { get; set; }
    public string? ReportedByUserName { get; set; }
    public string? ReportedByDisplayName { get; set; }
    public CommunityDirectMessageReportReason Reason { get; set; }
    public string? Details { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// The review fields are all nullable, so a report that no one has reviewed can leave
    /// ReviewedByUserId, ReviewedAt and ResolutionNote empty.
    /// </summary>
    public Guid? ReviewedByUserId { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ResolutionNote { get; set; }
}
