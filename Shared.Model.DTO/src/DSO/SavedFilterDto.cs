/*
 * A saved search filter with its id and name; Filter is held as an untyped object.
 */
namespace Shared.Model.DTO.DSO;

public class SavedFilterDto
{
    public object? Filter { get; set; }
    public Guid Id { get; set; }
    public string? Name { get; set; }
}
