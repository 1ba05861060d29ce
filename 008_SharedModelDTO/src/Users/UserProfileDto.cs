namespace Shared.Model.DTO.Users;

public class UserProfileDto
{
    public string? Bio { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string UserName { get; set; } = string.Empty;
}
