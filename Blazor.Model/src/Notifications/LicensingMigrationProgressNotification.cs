/*
 * Carries a progress update: an optional phase name and a count of successes.
 */
namespace Blazor.Model.Notifications;

public class LicensingMigrationProgressNotification
{
    public string? Phase { get; set; }
    public int Succeeded { get; set; }
}
