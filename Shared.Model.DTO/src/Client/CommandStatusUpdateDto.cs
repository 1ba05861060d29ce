/*
 * Declares no properties, so instances carry no data of their own.
 */
namespace Shared.Model.DTO.Client;

public class CommandStatusUpdateDto
{

}
