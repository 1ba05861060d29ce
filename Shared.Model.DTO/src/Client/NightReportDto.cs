/*
 * A summary of one night: session start and end, exposure counts, success rate, total duration,
 * integration time, and average HFR and guiding. The session times and both averages may be null.
 */
namespace Shared.Model.DTO.Client;

public class NightReportDto
{
    public double? AverageGuideRmsArcsec { get; set; }
    public double? AverageHfr { get; set; }
    public int FailedExposures { get; set; }
    public Guid Id { get; set; }
    public DateTime NightDate { get; set; }
    public DateTime? SessionEnd { get; set; }
    public DateTime? SessionStart { get; set; }
    public double SuccessRate { get; set; }
    public int SuccessfulExposures { get; set; }
    public double TotalDurationHours { get; set; }
    public int TotalExposures { get; set; }
    public double TotalIntegrationMinutes { get; set; }
}
