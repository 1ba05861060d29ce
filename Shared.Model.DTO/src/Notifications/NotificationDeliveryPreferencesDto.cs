/*
 * Holds delivery choices as a global push switch plus per-type channel settings, with type keys
 * matched case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace Shared.Model.DTO.Notifications
{
    public class NotificationDeliveryPreferencesDto
    {
        public bool MasterPushEnabled { get; set; } = true;
        public Dictionary<string, NotificationDeliveryChannelPreferenceDto> Types { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
