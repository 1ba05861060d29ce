/*
 * Per-type delivery switches; both channels are on unless set otherwise.
 */
namespace Shared.Model.DTO.Notifications
{
    public class NotificationDeliveryChannelPreferenceDto
    {
        public bool InApp { get; set; } = true;
        public bool Push { get; set; } = true;
    }
}
