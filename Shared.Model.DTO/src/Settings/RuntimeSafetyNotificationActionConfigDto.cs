/*
 * Notification action settings: title and content templates, both empty by default.
 */
namespace Shared.Model.DTO.Settings;

public class RuntimeSafetyNotificationActionConfigDto
{
    public string ContentTemplate { get; set; } = string.Empty;
    public string TitleTemplate { get; set; } = string.Empty;
}
