/*
 * One filter's share of a preview session: its UTC span, minutes, exposure count and its own
 * altitude samples.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.Scheduler;

public class SchedulerPreviewFilterBreakdownDto
{
    public List<AltitudeDataPoint> AltitudeData { get; set; } = new();
    public DateTime EndTimeUtc { get; set; }
    public int Exposures { get; set; }
    public string FilterName { get; set; } = string.Empty;
    public double Minutes { get; set; }
    public DateTime StartTimeUtc { get; set; }
}
