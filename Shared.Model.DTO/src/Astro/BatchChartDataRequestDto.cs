/*
 * Asks for chart points for one sky position from StartTime to EndTime, spaced by TimeStep; Id and
 * Observatory may be null.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Astro;

public class BatchChartDataRequestDto
{
    public double Declination { get; set; }
    public DateTime EndTime { get; set; }
    public Guid? Id { get; set; }
    public ObservatoryDto? Observatory { get; set; }
    public double RightAscension { get; set; }
    public DateTime StartTime { get; set; }
    public TimeSpan TimeStep { get; set; }
}
