/*
 * Metadata type for a deep sky object; it declares no members.
 */
namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectMetadataDto
{

}
