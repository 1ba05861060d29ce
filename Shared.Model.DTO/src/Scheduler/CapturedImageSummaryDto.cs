/*
 * Totals over captured images: accepted, rejected and total counts, integration minutes, quality
 * averages, best FWHM, first and last capture dates, and a per-filter breakdown. Eccentricity, HFD
 * and guiding RMS averages are not nullable, so a missing value reads as 0.
 */
namespace Shared.Model.DTO.Scheduler;

public class CapturedImageSummaryDto
{
    public int AcceptedImages { get; set; }
    public double AverageEccentricity { get; set; }
    public double? AverageFwhm { get; set; }
    public double AverageGuidingRmsArcsec { get; set; }
    public double AverageHfd { get; set; }
    public double? AverageSnr { get; set; }
    public int? AverageStarCount { get; set; }
    public double? BestFwhm { get; set; }
    public List<CapturedImageFilterStatsDto>? FilterStats { get; set; }
    public DateTime? FirstCaptureDate { get; set; }
    public DateTime? LastCaptureDate { get; set; }
    public int RejectedImages { get; set; }
    public int TotalImages { get; set; }
    public double TotalIntegrationMinutes { get; set; }
}
