namespace Shared.Model.DTO.Users;

public class UserBaseDTO
{
    public string? Address { get; set; }
    public string? DisplayName { get; set; }
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? MainRole { get; set; }
    public string? Roles { get; set; }
    public Guid UserId { get; set; }
}
