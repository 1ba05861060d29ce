/*
 * Asks for one date's chart of a target at an observatory, sampled every IntervalMinutes.
 */
namespace Shared.Model.DTO.Astro;

public class ChartDataRequestDto
{
    public DateTime Date { get; set; }
    public bool IncludeDSOPoints { get; set; }
    public int IntervalMinutes { get; set; }
    public Guid ObservatoryId { get; set; }
    public Guid TargetId { get; set; }
}
