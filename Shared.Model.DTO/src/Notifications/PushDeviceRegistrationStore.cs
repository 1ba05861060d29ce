/*
 * Holds the fixed preference key string used for push device registrations.
 */
namespace Shared.Model.DTO.Notifications;

public static class PushDeviceRegistrationStore
{
    public const string PreferenceKey = "notifications.push-devices.v1";
}
