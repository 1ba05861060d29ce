/*
 * Carries one user notification: title, content, optional category, icon and link, read state and
 * owning user. Annotations cap text lengths for validation, and CreationDate defaults to the UTC
 * time the object is constructed.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.Users
{
    public class NotificationDto
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Title and Content have no default, so Required fails validation when they are left null.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Title { get; set; }

        [Required]
        [MaxLength(1000)]
        public string Content { get; set; }

        public DateTime CreationDate { get; set; } = DateTime.UtcNow;

        [MaxLength(50)]
        public string? Category { get; set; }

        [MaxLength(50)]
        public string? Icon { get; set; }

        [MaxLength(1000)]
        public string? LinkUrl { get; set; }

        [MaxLength(100)]
        public string? LinkText { get; set; }

        public bool Read { get; set; }

        public Guid UserId { get; set; }

        public bool IsEvent { get; set; }
    }
}
