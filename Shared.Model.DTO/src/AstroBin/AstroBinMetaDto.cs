/*
 * Declares no properties, so instances carry no data of their own.
 */
namespace Shared.Model.DTO.AstroBin;

public class AstroBinMetaDto
{

}
