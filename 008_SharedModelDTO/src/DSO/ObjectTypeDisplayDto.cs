namespace Shared.Model.DTO.DSO;

public class ObjectTypeDisplayDto
{

}
