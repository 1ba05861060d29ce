namespace Shared.Model.DTO.Client;

public class NightReportDto
{
    public Guid? Id { get; set; }
    public DateTime? NightDate { get; set; }
}
