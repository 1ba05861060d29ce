/*
 * Declares an address type with no members; UserBaseDTO holds it as an optional Address.
 */
namespace Shared.Model.DTO.Users;

public class UserAddressDTO
{
}
