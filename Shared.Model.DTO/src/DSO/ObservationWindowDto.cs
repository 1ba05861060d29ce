namespace Shared.Model.DTO.DSO;

/// <summary>
/// A window of observatory-local time in which targets are checked, with an optional minimum
/// altitude that replaces the observatory's.
/// </summary>
public class ObservationWindowDto
{
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public double? MinAltitudeOverride { get; set; }
    public double? MinAltitude { get; set; }

    public ObservationWindowDto DeepCopy() => new()
    {
        StartTime = StartTime,
        EndTime = EndTime,
        MinAltitudeOverride = MinAltitudeOverride,
        MinAltitude = MinAltitude
    };
}
