/*
 * Request body for registering a push device; the Required and MaxLength attributes bound each
 * field when validation runs.
 */
namespace Shared.Model.DTO.Notifications
{
    using System.ComponentModel.DataAnnotations;
    public class RegisterPushDeviceRequestDto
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

        /// <summary>
        /// Defaults to true, so a request that omits it registers the device with notifications
        /// enabled.
        /// </summary>
        public bool NotificationsEnabled { get; set; } = true;
    }
}
