/*
 * Carries a user's Guid id, names, email, main role and optional address; Roles starts as an empty
 * list rather than null.
 */
namespace Shared.Model.DTO.Users;

public class UserBaseDTO
{
    public UserAddressDTO? Address { get; set; }
    public string? DisplayName { get; set; }
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? MainRole { get; set; }
    public List<RoleDTO> Roles { get; set; } = new();
    public Guid UserId { get; set; }
}
