/*
 * Count of records that a bulk update changed.
 */
namespace Shared.Model.DTO.DSO;

public class UpdateResultDto
{
    public int UpdatedCount { get; set; }
}
