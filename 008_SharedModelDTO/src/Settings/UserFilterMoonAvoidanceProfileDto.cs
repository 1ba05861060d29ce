namespace Shared.Model.DTO.Settings;

public class UserFilterMoonAvoidanceProfileDto
{
    public MoonAvoidanceProfileDto? MoonAvoidanceProfile { get; set; }
}
