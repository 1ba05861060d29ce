/*
 * Describes a registered push device; its fields mirror RegisterPushDeviceRequestDto, with an
 * added last-seen time.
 */
namespace Shared.Model.DTO.Notifications
{
    using System;
    using System.ComponentModel.DataAnnotations;
    public class PushDeviceRegistrationDto
    {
        [Required]
        [MaxLength(200)]
        public string DeviceId { get; set; } = string.Empty;

        [Required]
        [MaxLength(50)]
        public string Platform { get; set; } = string.Empty;

        [Required]
        [MaxLength(4096)]
        public string PushToken { get; set; } = string.Empty;

        [MaxLength(200)]
        public string? DeviceName { get; set; }

        [MaxLength(50)]
        public string? AppVersion { get; set; }

        public bool NotificationsEnabled { get; set; } = true;
        /// <summary>
        /// The default is the UTC time at construction, so an instance deserialized without this
        /// field takes the time it was created.
        /// </summary>
        public DateTime LastSeenUtc { get; set; } = DateTime.UtcNow;
    }
}
