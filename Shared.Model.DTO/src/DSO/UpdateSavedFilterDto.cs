/*
 * Type for updating a saved filter; it declares no members.
 */
namespace Shared.Model.DTO.DSO;

public class UpdateSavedFilterDto
{

}
