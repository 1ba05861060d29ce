namespace Shared.Model.DTO.Admin;

public class ErrorLogDto
{
    public int Id { get; set; }
}
