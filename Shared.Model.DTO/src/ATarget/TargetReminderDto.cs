/*
 * Describes one reminder for a user, optionally tied to a target list item, with an active flag
 * that starts true and an optional trigger time.
 */
using System;

namespace Shared.Model.DTO.ATarget
{
    public class TargetReminderDto
    {
        public Guid Id { get; set; }
        public Guid? TargetListItemId { get; set; }
        public Guid UserId { get; set; }
        public DateTime? TargetDate { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsTriggered { get; set; }
        public DateTime? TriggeredAt { get; set; }
        public string? CustomMessage { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
