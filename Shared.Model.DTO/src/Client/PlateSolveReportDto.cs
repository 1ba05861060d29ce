/*
 * Outcome of one plate solve: success flag, solved coordinates with formatted text, separations in
 * arcseconds, rotation, solve duration, failure reason, completion time and whether a sync
 * followed. Every measured value is nullable, unlike Success and WasSynced.
 */
namespace Shared.Model.DTO.Client;

public class PlateSolveReportDto
{
    public DateTime? CompletedAt { get; set; }
    public string? DecFormatted { get; set; }
    public double? DecSeparationArcsec { get; set; }
    public string? FailureReason { get; set; }
    public string? RaFormatted { get; set; }
    public double? RaSeparationArcsec { get; set; }
    public double? Rotation { get; set; }
    public double? SeparationArcsec { get; set; }
    public double? SolveDurationSeconds { get; set; }
    public double? SolvedDec { get; set; }
    public double? SolvedRa { get; set; }
    public bool Success { get; set; }
    public bool WasSynced { get; set; }
}
