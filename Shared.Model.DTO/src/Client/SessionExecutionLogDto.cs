/*
 * Record of one imaging session run: start and nullable completion times, exposures planned and
 * taken, failed exposures, success rate, average guide RMS and temperature, run state, status and
 * any error message.
 */
namespace Shared.Model.DTO.Client;

public class SessionExecutionLogDto
{
    public double? AverageGuideRms { get; set; }
    public double? AverageTemperature { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? ErrorMessage { get; set; }
    public double ExposuresPlanned { get; set; }
    public int ExposuresTaken { get; set; }
    public int? FailedExposures { get; set; }
    public bool IsRunning { get; set; }
    public DateTime StartedAt { get; set; }
    public ESessionExecutionStatus Status { get; set; }
    public double SuccessRate { get; set; }
}
