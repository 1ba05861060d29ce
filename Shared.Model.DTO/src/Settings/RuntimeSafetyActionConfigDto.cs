/*
 * Settings for one runtime safety action: the action itself, the wait and retry timing, an
 * optional component to reconnect, and optional email or notification details.
 */
namespace Shared.Model.DTO.Settings;

public class RuntimeSafetyActionConfigDto
{
    public SchedulerViolationAction Action { get; set; }
    public string? CoolerDeltaC { get; set; }
    public RuntimeSafetyEmailActionConfigDto? Email { get; set; }
    public RuntimeSafetyNotificationActionConfigDto? Notification { get; set; }
    public string? ReconnectComponent { get; set; }
    public int RetryCheckIntervalMinutes { get; set; }
    public bool RetryWhenRuleClears { get; set; }
    public int WaitMinutes { get; set; }
}
