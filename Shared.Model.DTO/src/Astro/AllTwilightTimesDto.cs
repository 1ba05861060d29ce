/*
 * Declares no properties, so an instance carries no data of its own.
 */
namespace Shared.Model.DTO.Astro;

public class AllTwilightTimesDto
{

}
