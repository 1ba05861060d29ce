/*
 * Payload for creating or editing a comment, with an optional parent id and a required body.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget;

public class CommunityTargetCommentUpsertDto
{
    public Guid? ParentCommentId { get; set; }

    /// <summary>
    /// Required rejects null, empty and whitespace-only text, so the empty default fails validation
    /// until Body is set.
    /// </summary>
    [Required]
    [MaxLength(4000)]
    public string Body { get; set; } = string.Empty;
}
