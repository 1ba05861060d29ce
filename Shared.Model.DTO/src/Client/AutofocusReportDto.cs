/*
 * The outcome of one autofocus run along with its samples. FailureReason, Filter, FittingMethod
 * and RSquared are nullable, and DataPoints starts as an empty list.
 */
namespace Shared.Model.DTO.Client;

public class AutofocusReportDto
{
    public DateTime CompletedAt { get; set; }
    public List<AutofocusDataPointDto> DataPoints { get; set; } = new();
    public string? FailureReason { get; set; }
    public string? Filter { get; set; }
    public double FinalHfr { get; set; }
    public int FinalPosition { get; set; }
    public string? FittingMethod { get; set; }
    public double? RSquared { get; set; }
    public bool Success { get; set; }
    public double Temperature { get; set; }
}
