/*
 * Email action settings: subject and body templates plus any extra recipients.
 */
namespace Shared.Model.DTO.Settings;

public class RuntimeSafetyEmailActionConfigDto
{
    public List<string> AdditionalRecipients { get; set; } = new();
    public string? BodyTemplate { get; set; }
    public string? SubjectTemplate { get; set; }
}
