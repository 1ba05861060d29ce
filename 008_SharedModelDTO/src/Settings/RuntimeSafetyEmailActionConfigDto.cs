namespace Shared.Model.DTO.Settings;

public class RuntimeSafetyEmailActionConfigDto
{
    public string? AdditionalRecipients { get; set; }
    public string? BodyTemplate { get; set; }
    public string? SubjectTemplate { get; set; }
}
