/*
 * Declares no properties, so an instance carries no fields of its own.
 */
namespace Shared.Model.DTO.Admin;

public class SendAdminUserNotificationRequestDto
{

}
