/*
 * A user's named safety policy grouping runtime safety rules, with a default flag, timestamps and
 * an option to always stop on nights without targets.
 */
namespace Shared.Model.DTO.Settings;

public class RuntimeStopSafetyPolicyDto
{
    public bool AlwaysStopWhenNoTargetsForNight { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public bool IsDefault { get; set; }
    public string? Name { get; set; }
    public List<RuntimeSafetyRuleDto> Rules { get; set; } = new();
    public DateTime? UpdatedAt { get; set; }
    public Guid UserId { get; set; }
}
