/*
 * Captured-image totals for one filter: image and accepted counts, integration minutes and average
 * FWHM.
 */
namespace Shared.Model.DTO.Scheduler;

public class CapturedImageFilterStatsDto
{
    public int AcceptedCount { get; set; }
    public double? AverageFwhm { get; set; }
    public string? Filter { get; set; }
    public int ImageCount { get; set; }
    public double IntegrationMinutes { get; set; }
}
