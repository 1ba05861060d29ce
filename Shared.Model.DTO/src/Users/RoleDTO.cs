/*
 * Carries a role's id, nullable name and the IsAboType flag.
 */
namespace Shared.Model.DTO.Users
{
    public class RoleDTO
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public bool IsAboType { get; set; }
    }
}
