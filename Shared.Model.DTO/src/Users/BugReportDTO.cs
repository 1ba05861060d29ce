/*
 * Defines the shapes bug reports take between client and server: the full stored record, the
 * validated create request, the resolve request and the resolve result. The create request holds
 * only the reporter's text fields. Id, timestamps, resolution state and user data appear only on
 * the full record. Data annotations on the request types drive model validation, so the length
 * limits are enforced from here.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.Users
{
    /// <summary>
    /// Bug report response DTO
    /// </summary>
    public class BugReportDto
    {
        public Guid Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsResolved { get; set; }
        public DateTime? ResolvedAt { get; set; }
        public Guid? ResolvedByUserId { get; set; }
        /// <summary>
        /// Nullable, so a report can exist without a linked user; UserEmail is likewise optional.
        /// </summary>
        public Guid? UserId { get; set; }
        public string? UserEmail { get; set; }
        public string Title { get; set; } = string.Empty;
        public string StepsToReproduce { get; set; } = string.Empty;
        public string? ExpectedBehavior { get; set; }
        public string? ActualBehavior { get; set; }
        public string? Notes { get; set; }
        public string? PageUrl { get; set; }
        public string? AppVersion { get; set; }
        public string? UserAgent { get; set; }
    }

    /// <summary>
    /// Bug report request DTO (for creating new reports)
    /// </summary>
    public class CreateBugReportDto
    {
        /// <summary>
        /// Required rejects null and, by default, empty or whitespace-only strings, so the
        /// empty-string default fails validation if the client leaves this unset.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Title { get; set; } = string.Empty;

        [Required]
        [MaxLength(4000)]
        public string StepsToReproduce { get; set; } = string.Empty;

        /// <summary>
        /// ExpectedBehavior allows 2000 characters, half the limit of ActualBehavior and Notes.
        /// </summary>
        [MaxLength(2000)]
        public string? ExpectedBehavior { get; set; }

        [MaxLength(4000)]
        public string? ActualBehavior { get; set; }

        [MaxLength(4000)]
        public string? Notes { get; set; }

        [MaxLength(500)]
        public string? PageUrl { get; set; }

        [MaxLength(50)]
        public string? AppVersion { get; set; }

        [MaxLength(500)]
        public string? UserAgent { get; set; }
    }

    /// <summary>
    /// Request to resolve a bug report with optional email and notification
    /// </summary>
    public class ResolveBugReportRequestDto
    {
        /// <summary>
        /// Required on a non-nullable bool always passes, since an absent value binds as false;
        /// both flags therefore default to off.
        /// </summary>
        [Required]
        public bool SendEmail { get; set; }

        [Required]
        public bool SendInAppNotification { get; set; }
    }

    /// <summary>
    /// Result of resolving a bug report
    /// </summary>
    public class ResolveBugReportResultDto
    {
        /// <summary>
        /// Starts as an empty BugReportDto rather than null.
        /// </summary>
        public BugReportDto BugReport { get; set; } = new BugReportDto();
        public bool EmailSent { get; set; }
        public bool NotificationSent { get; set; }
        public string? WarningMessage { get; set; }
    }
}
