/*
 * One recently captured frame: capture time, exposure, filter, acceptance flag, and optional HFR
 * and star count.
 */
namespace Shared.Model.DTO.Client;

public class RecentCapturedImageDto
{
    public DateTime CapturedAtUtc { get; set; }
    public double ExposureTimeSeconds { get; set; }
    public string? Filter { get; set; }
    public double? HFR { get; set; }
    public bool IsAccepted { get; set; }
    public int? StarCount { get; set; }
}
